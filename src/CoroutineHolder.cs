/*
 * Lazily creates and keeps one scene object on which other code can start coroutines.
 */
using UnityEngine;

public class CoroutineHolder : MonoBehaviour  {
	static CoroutineHolder _instance; 
	
	public static CoroutineHolder instance{
		get{
			if(_instance == null){
				// AddComponent runs Awake at once, so the new holder stores itself in _instance
				// before it is returned.
				return new GameObject("@CoroutineHolder").AddComponent<CoroutineHolder>();
			}
			return _instance;
		}
	}

	void Awake(){
		_instance = this; 
	}
}
