/*
 * Gives the object a random z rotation from 0 to 360 whenever it is enabled.
 */
using UnityEngine;

public class RandomRotation2D : MonoBehaviour {
	void OnEnable () {
		transform.eulerAngles = new Vector3(transform.eulerAngles.x,transform.eulerAngles.y,Random.Range(0f,360f));
	}
}
