/*
 * Base for components that register with Exit's shared instance while enabled and implement
 * ToResolve.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MibeMex.Tools
{
	public abstract class IBackButtonRegister : MonoBehaviour
	{
		private void OnEnable()
		{
			Exit.Instance.Add(this);
		}

		private void OnDisable()
		{
			if(gameObject != null)	Exit.Instance.UnRegister(this);
		}

		public abstract void ToResolve();
	}
}
