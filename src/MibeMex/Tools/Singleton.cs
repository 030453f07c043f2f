using UnityEngine;

namespace MibeMex.Tools
{
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
		private static T _instance;
		private static object _lock = new object();
		private static bool appQuit = false;
		public static T Instance
		{
			get
			{
				// Once the application quits, this returns null, so no new object gets created
				// while the game shuts down.
				if (appQuit)
		        {
		            return null;
		        }
				lock(_lock)
				{
					if (!_instance)
					{
						_instance = (T) FindObjectOfType(typeof (T));
						// When duplicates exist, only a log entry is written and the first one
						// found is kept.
						if (FindObjectsOfType(typeof (T)).Length > 1) {
							Debug.Log ("Something went wrong, multiple iteration of [SINGLETON]" + typeof(T).ToString());
						}
						else if (!_instance)
						{
							// With no instance in the scene, one is created on a new object that
							// survives scene loads.
							GameObject singleton = new GameObject();
							_instance = singleton.AddComponent<T>();
							singleton.name = "[SINGLETON]" + typeof(T).ToString();
		                    
							DontDestroyOnLoad(singleton);
						}
					}
				}
				return _instance;
			}
		}
		/// <summary>
		/// A destroyed singleton is found again, or made anew, on the next call.
		/// </summary>
		private void OnDestroy()
		{
		    _instance = null;
		}

		private void OnApplicationQuit()
		{
		    appQuit = true;
		}
	}
}
