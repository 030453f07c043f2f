using System.Collections.Generic;
using UnityEngine;

namespace MibeMex.Tools
{
	/// <summary>
	/// The back-button handler: back resolves the last panel registered, or quits with none.
	/// </summary>
	public class Exit : Singleton<Exit>
	{
		private List<IBackButtonRegister> registered = new List<IBackButtonRegister>();

		public void Add(IBackButtonRegister toAdd)
		{
			registered.Remove(toAdd);
			registered.Add(toAdd);
		}

		public void UnRegister(IBackButtonRegister toRemove)
		{
			registered.Remove(toRemove);
		}

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape) || Input.GetButtonDown("Cancel"))
			{
				if (registered.Count > 0)
					registered[registered.Count - 1].ToResolve();
				else
					Application.Quit();
			}
		}
	}
}
