/*
 * Plays bounce-style rotation, scale and translation effects on this transform, then returns it to
 * the pose captured in Awake. Each effect is a coroutine started on CoroutineHolder and kept in
 * one slot per movement kind. Starting an effect stops the previous one of its kind, while
 * different kinds run together. Awake must run first, because it creates the slots and the rest
 * pose.
 */
using UnityEngine;
using System.Collections;

public class TouchCovfefe : MonoBehaviour {
	[System.Serializable]
	public enum EMovement : int{
		rotation = 0,
		scale =1,
		translation = 2

	}

	[System.Serializable]
	public struct Data{
		public EMovement movement;
		public Vector2 valueMax;
		public float valueMaxF;
		public float time;
		public int movementQt;
	}




	float _initialOrientation;
	Vector3 _initialPosition;
	Vector3 _initialScale;
	WaitForEndOfFrame wait;
	Coroutine[] _coroutines;


	public Data[] effects;
	public bool startOnAwake;

	void Awake(){

		_initialOrientation = transform.eulerAngles.z;
		_initialScale = transform.localScale;
		_initialPosition = transform.localPosition;
		// This holds one slot per EMovement value, indexed by its int value from 0 to 2.
		_coroutines = new Coroutine[3];
		wait = new WaitForEndOfFrame();

		if(startOnAwake)
		foreach(var effect in effects){
			StartCase(effect);
		}
	}



	public void OnEnable(){
		ClampEnd();
	}

	/// <summary>
	/// Ends the running effects and snaps back to the pose captured in Awake.
	/// </summary>
	public void Stop(){
		foreach(var co in _coroutines){
			if(co != null) CoroutineHolder.instance.StopCoroutine(co);
		}
		ClampEnd();
	}

	void ClampEnd(){
		transform.rotation = Quaternion.Euler(0,0,_initialOrientation);
		transform.localScale = _initialScale;
		transform.localPosition = _initialPosition;
	}

	public void StartCase(int caseID){
		StartCase(effects[caseID]);
	}

	public void StartCase(Data data){
		int movementId = (int)data.movement;

		if(_coroutines[movementId] != null){
			CoroutineHolder.instance.StopCoroutine(_coroutines[movementId]);
		}
		_coroutines[movementId] = CoroutineHolder.instance.StartCoroutine(LocalUpdate(data));
	}

	IEnumerator LocalUpdate(Data data){
		float time = 0 ;
		// Time advances before each update and the loop runs at least once. It ends after the
		// first frame past data.time, and that frame restores the rest pose: with data.time 0.5
		// and 0.2-second frames, the times are 0.2, 0.4 and then 0.6, which resets.
		do{
			time += Time.deltaTime;
			switch(data.movement){
				case EMovement.rotation:
				UpdateRotation(data,time);
				break;
				case EMovement.scale:
				UpdateScale(data,time);
				break;
				case EMovement.translation:
				UpdatePosition(data,time);
				break;
			}
			yield return wait;
		}while(time <= data.time);
	}

	void UpdateRotation(Data data, float time){
		if(data.time < time){
			transform.rotation = Quaternion.Euler(0,0,_initialOrientation);
		}else{
			float percent = time/data.time;
			float bounceEffect = Bounce(_initialOrientation,data.valueMaxF ,percent,data.movementQt);
			transform.rotation = Quaternion.Euler(0,0,bounceEffect);

		}
	}

	void UpdateScale(Data data, float time){
		if(data.time < time){
			transform.localScale = _initialScale;
		}else{
			float percent = time/data.time;
			transform.localScale = new Vector3(
				FullControle(_initialScale.x,data.valueMax.x ,percent,data.movementQt),
				FullControle(_initialScale.y,data.valueMax.y ,percent,data.movementQt),
				_initialScale.z
			);
		}
	}

	void UpdatePosition(Data data, float time){
		if(data.time < time){
			transform.localPosition = _initialPosition;
		}else{
			float percent = time/data.time;
			// valueMax converts to a Vector3 with z 0, so local z moves between 0 and its rest
			// value.
			transform.localPosition = Bounce(_initialPosition,data.valueMax ,percent,data.movementQt);
		}
	}

	float Bounce(float from, float to, float time, float mouvements){
		// The value starts at to and settles toward from by 2.7^(-t/0.2), oscillating with
		// cos(10·m·t²); at t 1 the remaining amplitude is about 0.007.
		return from + (to - from)*( Mathf.Pow(2.7f,-time/0.2f)*Mathf.Cos(10f*mouvements*time*time) );
	}

	Vector3 Bounce(Vector3 from, Vector3 to, float time, float mouvements){
		return new Vector3(
			Bounce(from.x,to.x,time,mouvements),
			Bounce(from.y,to.y,time,mouvements),
			Bounce(from.z,to.z,time,mouvements)
		);
	}

	float FullControle(float from, float to, float time,float movements){
		float smooth = Mathf.Sin(time*2*Mathf.PI*movements);
		float fromTo = to - from;
		// Oscillates through movements full sine cycles around from, with an amplitude shrinking
		// to zero at t 1: with 1 movement at t 0.25 the result is from + 0.75·(to − from).
		return from + smooth *(-fromTo*time+fromTo);
	}

	Vector3 FullControle(Vector3 from, Vector3 to, float time, float mouvements){
		return new Vector3(
			FullControle(from.x,to.x,time,mouvements),
			FullControle(from.y,to.y,time,mouvements),
			FullControle(from.z,to.z,time,mouvements)
		);
	}
}
