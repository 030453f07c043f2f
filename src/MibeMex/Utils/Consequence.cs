using UnityEngine;

namespace MibeMex.Utils{
	/*
		Use Raw to trigger different consequence.
		If you forget to set valuable parameters then nothing will be trigger.
		ex: if _type is AnimatorToPlay and _animation is null then nothing will be played
	*/
	[System.Serializable]
	public struct Consequence{
		[System.Serializable]
		public enum Etype{
			AnimatorTrigger,
			AnimatorToPlay,
			AnimatorBoolean,
			GameobjectToEnable,
			GameobjectToDisable,
		};
		/// <summary>
		/// Only the fields used by _type matter. The three animator types need _animator set, and
		/// _name is the parameter or state name.
		/// </summary>
		[SerializeField] Etype _type; //Parameter Type to activate
		[SerializeField] GameObject[] _gameObjects; // GameObjects array to setActive Array[GameObject]
		[SerializeField] string _name; // Trigger/Animation State
		[SerializeField] Animator _animator; // Your animator
		[SerializeField] bool _boolValue;
		
		/* Resolve to invoke the previous setting*/
		public void Resolve(){
			switch (_type)
			{
				case Etype.AnimatorTrigger:
				ResolveAnimationTrigger();
				break;

				case Etype.AnimatorToPlay:
				ResolveAnimationToPlay();
				break;

				case Etype.AnimatorBoolean:
				ResolveAnimationBoolean();
				break;

				case Etype.GameobjectToEnable:
				ResolveGameObjectsEnable();
				break;

				case Etype.GameobjectToDisable:
				ResolveGameObjectsDisable();
				break;
			}
		}

		/// <summary>
		/// _animator must be assigned, or these calls throw.
		/// </summary>
		void ResolveAnimationTrigger(){
			_animator.SetTrigger(_name);
		}

		void ResolveAnimationToPlay(){
			_animator.Play(_name);
		}

		void ResolveAnimationBoolean()
		{
			_animator.SetBool(_name, _boolValue); //We set _boolValue to the boolean named _name
		}

		void ResolveGameObjectsEnable(){
			// Null entries are skipped, but the array itself must not be null, or foreach throws.
			foreach (GameObject go in _gameObjects)
			{
				if (go != null)
					go.SetActive(true);
			}
		}

		void ResolveGameObjectsDisable(){
			foreach (GameObject go in _gameObjects)
			{
				if (go != null)
					go.SetActive(false);
			}
		}
	};
}
