/*
 * Switches the scene to its victory state. End forwards to the Victory registered in OnEnable, and
 * does nothing once OnDisable has cleared it. SetVictory enables and disables the listed objects,
 * skipping null entries, and sets the sky colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MibeMex.Kumo{
	public class Victory : MonoBehaviour {
		static Victory instance;
		public GameObject[] toEnable;
		public GameObject[] toDisable;

		public static void End(){
			if(instance != null)
			{
				instance.SetVictory();
			}
		}
		
		[ContextMenu("Force Victory")]
		public void SetVictory(){
			foreach (var item in toEnable)
			{
				if(item != null)
					item.SetActive(true);
			}

			foreach (var item in toDisable)
			{
				if(item != null)
					item.SetActive(false);
			}

			CameraPosition.UpdateStrikeSkyColor(1);
			// The same sky colour call is repeated at the end of each of the next two frames.
			StartCoroutine(ForceSky());
		}

		IEnumerator ForceSky(){
			yield return new WaitForEndOfFrame();
			CameraPosition.UpdateStrikeSkyColor(1);
			yield return new WaitForEndOfFrame();
			CameraPosition.UpdateStrikeSkyColor(1);
		}

		void OnEnable(){
			instance = this; 
		}
		void OnDisable(){
			instance = null; 
		}
	}
}
