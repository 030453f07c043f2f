using System;
using UnityEngine;
using UnityEngine.UI;

namespace MibeMex.Tools
{
	/// <summary>
	/// The scene's parental gate: a product of two numbers from 2 to 9, which a small child can't
	/// answer, guards an action.
	/// </summary>
	public class ParentalCheckManager : MonoBehaviour
	{
		private static ParentalCheckManager instance;

		public GameObject panel;
		public Text question;
		public InputField answer;

		private int expected;
		private Action<bool> callback;

		/// <summary>
		/// The scene's manager, null when it has none.
		/// </summary>
		public static ParentalCheckManager Instance
		{
			get
			{
				if (!instance)
					instance = FindObjectOfType<ParentalCheckManager>();
				return instance;
			}
		}

		public void NewControl(Action<bool> onResult)
		{
			int a = UnityEngine.Random.Range(2, 10);
			int b = UnityEngine.Random.Range(2, 10);
			expected = a * b;
			callback = onResult;
			question.text = a + " x " + b + " = ?";
			answer.text = string.Empty;
			panel.SetActive(true);
		}

		/// <summary>
		/// Called by the panel's validate button: hides the panel and calls back with the result.
		/// </summary>
		public void Validate()
		{
			int given;
			bool pass = int.TryParse(answer.text, out given) && given == expected;
			panel.SetActive(false);
			Action<bool> toCall = callback;
			callback = null;
			if (toCall != null)
				toCall(pass);
		}
	}
}
