/*
 * Draws an IMGUI readout of whether the device supports touch, touch pressure and multi-touch.
 * When touch is supported, it also lists the touch count and each touch's finger id, phase,
 * pressure and tap count.
 */
using UnityEngine;

public class TouchDebug : MonoBehaviour
{
	
	void OnGUI()
	{

		GUILayout.Label("Global Settings");
		GUILayout.Label(string.Format("Touch Supported ?    {0}",	Input.touchSupported)); 
		GUILayout.Label(string.Format("Pressure Supported ? {0}",	Input.touchPressureSupported)); 
		GUILayout.Label(string.Format("Multi Touch ?        {0}",	Input.multiTouchEnabled));
		
		if (Input.touchSupported)
		{
			GUILayout.Label(" ");	
			GUILayout.Label("Current Use");	
			GUILayout.Label(string.Format("{0} touch",Input.touchCount));	
			for(int i = 0 ;i < Input.touchCount;i++){
				Touch t = Input.GetTouch(i);
				GUILayout.Label( string.Format("#{0} at {1} pressure: {2} tap:{3}",t.fingerId,t.phase,t.pressure,t.tapCount));
			}
		}
	}
}
