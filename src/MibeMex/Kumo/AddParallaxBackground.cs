/*
 * Registers its GameObject as a background with CameraPosition and then removes this component,
 * optionally after waiting timeBeforeAdd seconds.
 */
using UnityEngine;

namespace MibeMex.Kumo
{
	public class AddParallaxBackground : MonoBehaviour 
	{
		public bool delayParalaxe;
		public float timeBeforeAdd = 10;
		
		void Awake () 
		{
			if(delayParalaxe)
			{
				StartCoroutine(Play());
				return;
			}
			
			CameraPosition.AddBackground (gameObject);
			Destroy(this);
		}
		System.Collections.IEnumerator Play()
		{
			yield return new WaitForSeconds(timeBeforeAdd);
			// Cleared so that the second Awake call takes the immediate path instead of starting
			// another wait.
			delayParalaxe = false;
			Awake();
		}
	}
}
