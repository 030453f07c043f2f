/*
 * Drives an Animator from in-game stimuli and reacts when its layer-0 state changes. Start adds
 * relay components to the colliders below this object, and these pass particle hits, strikes, wind
 * and fire into counters and Animator parameters. The coroutine started in OnEnable polls every
 * frame until the state hash changes. It then resolves the covfefe entry for that transition,
 * resets the per-state counters and parameters, and calls the win-state callbacks registered
 * through LinkCheckAnimation. parametersUseCases gates each parameter by its ELookingFor position,
 * and the component disables itself unless there are at least six flags.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MibeMex.Utils;

namespace MibeMex.Kumo
{
    public class AnimatorLinker : GarbeRix
	{
		/// <summary>
		/// The order matters, because each member's int value indexes parametersUseCases and
		/// ANIMATOR_NAMES and is the bound of PlayCovfefe's counting loop.
		/// </summary>
		public enum ELookingFor { time, water, snow, wind, strike, fire }
		
		public static string[] ANIMATOR_NAMES = new string[]{"time","water","snow","wind","lightning","fire"};
		
		const string ANIMATOR_TIME = "time";
		const string ANIMATOR_WATER = "water";
		const string ANIMATOR_STRIKE = "lightning";
		const string ANIMATOR_SNOW = "snow";
		const string ANIMATOR_WIND = "wind";
        const string ANIMATOR_FIRE = "fire";

        const string LAYER_FIRE = "Fire";

        const string AUDIOCLIP_WATER_RECEIVE_PATH = "FX/Mouth Pop";
        const string AUDIOCLIP_SNOW_RECEIVE_PATH = "FX/Mouth Pop";

        static AudioClip AUDIOCLIP_WATER_RECEIVE;
        static AudioClip AUDIOCLIP_SNOW_RECEIVE;

        /// <summary>
        /// Replaced by the index of the "Fire" layer in InitializeStaticResources; colliders on
        /// that layer get a fire relay instead of a particle relay.
        /// </summary>
        static int receiveFireLayer = 1;


        static bool _globalInitialized = false;
		public Animator animator;
		
		/// <summary>
		/// Holds one entry per animator state, keyed by shortNameHash; PlayCovfefe uses an entry
		/// with hash -1 as its fallback.
		/// </summary>
		[SerializeField]
		public List<MyAnimatorState> myAnimator;
		
		[Serializable]
		public struct ConditionData
		{
			public ELookingFor lookingFor;
			public float data;
			public int hashNameTo;
			
			public ConditionData(ELookingFor lookingFor, float data, int hash)
			{
				this.lookingFor = lookingFor;
				this.data = data;
				this.hashNameTo = hash;
			}
		}
		[Serializable]
		public class MyAnimatorState
		{
			public int shortNameHash;
			public List<ConditionData> conditions;
			public MyAnimatorState(int hash)
			{
				this.shortNameHash = hash;
				this.conditions = new List<ConditionData>();
			}
		}
		[SerializeField]
		public bool[] parametersUseCases;
		[Serializable]
		public class AnimationChange
		{
			public GameObject target;
			public TouchCovfefe.Data[] datas;
            public AudioClip audioClip;
			[NonSerialized]
			public TouchCovfefe targetRuntime;
			
			/// <summary>
			/// Does nothing until SetTarget has found or added the TouchCovfefe. After that it
			/// plays the optional sound at the target and starts each case in datas in order.
			/// </summary>
			public void Resolve()
			{
				if(targetRuntime != null)
				{
                    if(audioClip != null)
                    {
                        GlobalSoundEmmiter.PlaySound(audioClip, target.transform.position);
                    }
                    foreach (TouchCovfefe.Data data in datas)
					{
						targetRuntime.StartCase (data);
					}
				}
			}
			
			/// <summary>
			/// Adds a TouchCovfefe when the target has none, so that any non-null target ends up
			/// with a runtime component.
			/// </summary>
			public void SetTarget()
			{
				if(target != null)
				{
					targetRuntime = target.GetComponent<TouchCovfefe>();
					if(targetRuntime == null)
					{
						targetRuntime = target.AddComponent<TouchCovfefe>();
					}
				}
			}
		}
		
		/// <summary>
		/// PlayCovfefe picks an entry by counting the enabled parametersUseCases flags that come
		/// before the condition's type.
		/// </summary>
		[SerializeField]
		public AnimationChange[] covfefe;
		public AnimationChange onReceiveWater;
		
		[NonSerialized]
		public float fireRaduis;

		float pitchMin = 0.6f;
		float pitchMax = 2;
		
		/// <summary>
		/// _water and _snow count hits since the last state change; collisions set the _receive
		/// flags and the coroutine's per-frame poll clears them.
		/// </summary>
		int _water;
		bool _receiveWater;
		int _snow;
		bool _receiveSnow;
		float _time;
		bool _trackingTime;
		/// <summary>
		/// The index in myAnimator of the current state, or -1 when the state has no entry.
		/// </summary>
		int _currentAnimatorStateID;
		Coroutine _coroutine;

		/// <summary>
		/// One registration from LinkCheckAnimation: the state hashes that count as a win, the
		/// callback, and whether the latest state change landed on one of them.
		/// </summary>
		private class WinState
		{
			public int[] animationsHashedToWin;
			public Action callBackWinState;
			public bool isInWinState;

			public WinState(int[] animationsWin, Action callBack)
			{
				animationsHashedToWin = animationsWin;
				callBackWinState = callBack;
				isInWinState = false;
			}
		}

		Dictionary<int, WinState> _winStates;
		
		static Predicate<MyAnimatorState> be;

		void Awake()
		{
			if(!_globalInitialized)
			{
				InitializeStaticResources();
			}
			foreach(AnimationChange change in covfefe)
			{
				change.SetTarget();
			}
            onReceiveWater.SetTarget();
            // Checked here because LinkCheckAnimation may have created the dictionary already if
            // it was called before Awake.
            if (_winStates == null)
			{
				_winStates = new Dictionary<int, WinState>();
			}
		}
		
		void Start()
		{
            transform.RecusiveAction(
				(obj) =>
				{
					// A child that carries its own AnimatorLinker gets no relay from this
					// instance, and the root transform never gets one.
					if(obj != transform && obj.GetComponent<AnimatorLinker>() != null)
					{
						return false;
					}
					Collider2D collider = obj.GetComponent<Collider2D>();
					if(collider != null && obj != transform)
					{
						// Fire-layer colliders get a RemoteCollider wired to ReceiveFire; every
						// other collider gets a RemoteParticleCollider that forwards strikes,
						// particles and wind.
						if(obj.gameObject.layer != receiveFireLayer)
						{
							RemoteParticleCollider col = obj.gameObject.AddComponent<RemoteParticleCollider>();
							col.toNotifyStrike = ReceiveStrike;
							col.toNotifyParticle = OnParticleCollision;
							col.toNotifyWind = ReceiveWind;
						}
						else
						{
							RemoteCollider col = obj.gameObject.AddComponent<RemoteCollider>();
							col.NotifyFire = ReceiveFire;
						}
					}
					
					
					return true;
				});
			
		}
		protected override void OnEnable()
		{
            base.OnEnable();
            // The helpers read parametersUseCases up to index 5, so with fewer than six flags or
            // names the component disables itself before any coroutine starts.
            if(parametersUseCases == null || ANIMATOR_NAMES == null || parametersUseCases.Length < ANIMATOR_NAMES.Length || ANIMATOR_NAMES.Length < 6)
            {
                enabled = false;
                return;
            }
            animator.enabled = true;
            _coroutine = StartCoroutine(SuperAnimator());
        }

        /// <summary>
        /// Turns the Animator off only when a coroutine was started, so a component disabled by the
        /// check in OnEnable leaves its Animator untouched.
        /// </summary>
        protected void OnDisable()
        {
            if (_coroutine != null)
            {
                animator.enabled = false;
                StopCoroutine(_coroutine);
                _coroutine = null;
            }
        }

        void InitializeStaticResources()
        {
            AUDIOCLIP_WATER_RECEIVE = Resources.Load<AudioClip>(AUDIOCLIP_WATER_RECEIVE_PATH);
            AUDIOCLIP_SNOW_RECEIVE = Resources.Load<AudioClip>(AUDIOCLIP_SNOW_RECEIVE_PATH);
			_globalInitialized = true;
			// NameToLayer returns -1 when no "Fire" layer exists; no collider layer then matches,
			// so every collider gets a particle relay.
			receiveFireLayer = LayerMask.NameToLayer(LAYER_FIRE);
        }

		/// <summary>
		/// The WaitUntil predicate runs once per frame and does the per-frame work: it advances
		/// tracked time, handles pending water and snow hits, and reports whether the layer-0 state
		/// hash has changed.
		/// </summary>
		IEnumerator SuperAnimator()
		{
			// On the first loop pass the two hashes are equal, so PlayCovfefe returns early unless
			// the hash is 0, while OnChangeAnimation still sets up tracking for the starting
			// state.
			int lastAnimationName = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
			int currentAnimationName = lastAnimationName;
			WaitUntil wait = new WaitUntil(() =>
				{
					if(_trackingTime)
					{
						_time += Time.deltaTime;
						UpdateAnimatorTime();
					}
					if(_receiveWater)
					{
						PlayAudioTransition(ELookingFor.water, _water);
						_receiveWater = false;
						// The hit count reaches the Animator, and onReceiveWater is resolved, only
						// when the current state lists a water condition.
						if (myAnimator != null && _currentAnimatorStateID >= 0 && _currentAnimatorStateID < myAnimator.Count)
						{
							foreach (ConditionData condition in myAnimator [_currentAnimatorStateID].conditions)
							{
								if (condition.lookingFor == ELookingFor.water)
								{
									UpdateAnimatorWater (true);
									break;
								}
							}
						}
					}
					if(_receiveSnow)
					{
						PlayAudioTransition(ELookingFor.snow, _snow);
						_receiveSnow = false;
                        Debug.Log(_currentAnimatorStateID);
                        if (myAnimator != null && _currentAnimatorStateID >= 0 && _currentAnimatorStateID < myAnimator.Count)
						{
							foreach (ConditionData condition in myAnimator [_currentAnimatorStateID].conditions)
							{
								if (condition.lookingFor == ELookingFor.snow)
								{
									UpdateAnimatorSnow (true);
									break;
								}
							}
						}
					}
					
					currentAnimationName = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
					return lastAnimationName != currentAnimationName;
				});
			
			while(enabled)
			{
				// Runs before OnChangeAnimation, which resets the counters and
				// _currentAnimatorStateID for the new state.
				PlayCovfefe(lastAnimationName, currentAnimationName);
				
				
				OnChangeAnimation(currentAnimationName);
				
				
				lastAnimationName = currentAnimationName;
				yield return wait;
			}
		}

        /// <summary>
        /// The pitch rises with progress toward the first matching condition's threshold. With data
        /// 4 and quantity 2 the ratio is 0.5, giving 0.6 + 0.5 × 1.4 = 1.3; Lerp clamps ratios
        /// above 1 to pitchMax.
        /// </summary>
        void PlayAudioTransition(ELookingFor lookingFor, float quantity)
        {
			if(myAnimator != null && _currentAnimatorStateID >= 0 && _currentAnimatorStateID < myAnimator.Count && myAnimator[_currentAnimatorStateID] != null)
			{
				foreach (ConditionData conditionData in myAnimator[_currentAnimatorStateID].conditions)
				{
					if(conditionData.lookingFor == lookingFor)
					{
	                    float pitch = Mathf.Lerp(pitchMin, pitchMax, quantity / conditionData.data);
						AudioClip clip = lookingFor == ELookingFor.water ? AUDIOCLIP_WATER_RECEIVE : AUDIOCLIP_SNOW_RECEIVE;
						if(clip != null)
	                        GlobalSoundEmmiter.PlaySound(clip,
	                                                     transform.position,
	                                                     pitch);
						return;
					}
				}
			}
        }
		
        /// <summary>
        /// Wired to each child's RemoteParticleCollider in Start. It only counts the hit and sets a
        /// flag, and the coroutine's next poll updates the Animator.
        /// </summary>
        void OnParticleCollision(GameObject other)
		{
            if (other.CompareTag(ANIMATOR_WATER))
			{
				_water++;
				_receiveWater = true;
			}
			else if (other.CompareTag(ANIMATOR_SNOW))
			{
				_snow++;
				_receiveSnow = true;
			}
		}
		
		/// <summary>
		/// Finds the previous state's entry (or the -1 fallback), then its condition that targets
		/// the new state, and resolves the covfefe entry for that condition's type.
		/// </summary>
		void PlayCovfefe(int nameHashLast, int nameHashCurrent)
		{
			if(nameHashLast == nameHashCurrent && nameHashCurrent != 0)
			{
				return;
			}
			int indexCurrent = myAnimator.FindIndex(v => v.shortNameHash == nameHashLast);
			if(indexCurrent < 0)
			{
				indexCurrent = myAnimator.FindIndex(v => v.shortNameHash == -1);
			}
			if(indexCurrent < 0)
			{
				Debug.LogError("Can't play covfefe on "+gameObject.name);
				return;
			}
			
			int indexTo = myAnimator[indexCurrent].conditions.FindIndex(v => v.hashNameTo == nameHashCurrent);
			if(indexTo < 0)
			{
				return;
			}
			int enumValue = (int)myAnimator[indexCurrent].conditions[indexTo].lookingFor;
			
			// Turns the enum position into a covfefe index by counting enabled flags below it.
			// With only time and snow enabled, a snow condition (value 2) counts one flag and
			// resolves covfefe[1].
			int i = 0;
			for (int j = 0; j < enumValue; j++)
			{
				if(parametersUseCases[j]) ++i;
			}
			covfefe[i].Resolve();
		}
		/// <summary>
		/// Zeroes the counters and the enabled Animator parameters, resets the strike and fire
		/// triggers, then looks up the new state's entry and starts time tracking if that state has
		/// a time condition.
		/// </summary>
		void OnChangeAnimation(int nameHashCurrent)
		{
			_water = 0;
			_snow = 0;
			_time = 0;
			_trackingTime = false;
			
			
			UpdateAnimatorWater(false);
			UpdateAnimatorSnow(false);
			UpdateAnimatorTime();
			
			ResetStrike();
			ResetFire();
			ResetWind();
			
			_currentAnimatorStateID = myAnimator.FindIndex(v => v.shortNameHash == nameHashCurrent);
			if(IsConditionInCurrentAnimation(ELookingFor.time))
			{
				_trackingTime = true;
			}

            if (_winStates != null && _winStates.Count > 0)
            {
                // The callbacks are collected first and run after the loop, so a callback that
                // links or unlinks a win state does not change the dictionary while it is being
                // enumerated.
                List<Action> callbacks = new List<Action>();
                foreach (KeyValuePair<int, WinState> state in _winStates)
                {
                    // isInWinState ends true only when some hash matches. A hash that does not
                    // match sets it false and the loop goes on, and an empty array leaves the
                    // previous value in place.
                    foreach (int animationHash in state.Value.animationsHashedToWin)
                    {
                        if (_currentAnimatorStateID >= 0 && myAnimator[_currentAnimatorStateID].shortNameHash == animationHash)
                        {
                            state.Value.isInWinState = true;
                            callbacks.Add(state.Value.callBackWinState);
                            break;
                        }
                        state.Value.isInWinState = false;
                    }
                }
                foreach (Action callBackWinState in callbacks)
                {
                    callBackWinState();
                } 
            }
		}

		/// <summary>
		/// Throws KeyNotFoundException for an id that was never returned by LinkCheckAnimation or
		/// has already been unlinked.
		/// </summary>
		public bool IsInWinState(int id)
		{
			return _winStates[id].isInWinState;
		}
						
		bool IsConditionInCurrentAnimation(ELookingFor lookingFor)
		{
			return _currentAnimatorStateID >= 0 && myAnimator[_currentAnimatorStateID].conditions.FindIndex(v => v.lookingFor == lookingFor) >= 0;
		}
		
		//parameterUseCase[4]
		public void ReceiveStrike()
		{
            if (parametersUseCases[4])
                animator.SetTrigger(ANIMATOR_STRIKE);
		}
		void ResetStrike()
		{
            if (parametersUseCases[4])
                animator.ResetTrigger(ANIMATOR_STRIKE);
		}

		//parameterUseCase[5]
		public void ReceiveFire() {
            if (parametersUseCases[5])
                animator.SetTrigger(ANIMATOR_FIRE);
        }
        void ResetFire() {
            if (parametersUseCases[5])
                animator.ResetTrigger(ANIMATOR_FIRE);
        }
		
		//parameterUseCase[1]
		void UpdateAnimatorWater(bool playCovfefe)
		{
			if(parametersUseCases[1])
			{
				if(playCovfefe) onReceiveWater.Resolve();
				animator.SetInteger(ANIMATOR_WATER, _water);
			}
		}
		
		//parameterUseCase[3]
		public void ReceiveWind(float speed)
		{
            if (parametersUseCases[3])
				animator.SetFloat(ANIMATOR_WIND, speed);
		}
		void ResetWind()
		{
            if (parametersUseCases[3])
				animator.SetFloat(ANIMATOR_WIND, 0);
		}
		
		//parameterUseCase[2]
		void UpdateAnimatorSnow(bool playCovfefe)
		{
            if (parametersUseCases[2])
            {
                if (playCovfefe) onReceiveWater.Resolve();
                animator.SetInteger(ANIMATOR_SNOW, _snow);
            }
		}
		
		//parameterUseCase[0]
		void UpdateAnimatorTime()
		{
            if (parametersUseCases[0])
                animator.SetFloat(ANIMATOR_TIME, _time);
		}

		/// <summary>
		/// Returns the id used by UnLinkCheckAnimation and IsInWinState. Probing upward from Count
		/// finds a free key after removals: with ids 0 and 2 left, Count is 2, 2 is taken, so 3 is
		/// returned.
		/// </summary>
		public int LinkCheckAnimation(int[] animationsHash, Action callBack)
		{
			if (_winStates == null)
			{
				_winStates = new Dictionary<int, WinState>();
			}
			int id = _winStates.Count;
			while (_winStates.ContainsKey(id))
			{
				id++;
			}

			_winStates.Add(id, new WinState(animationsHash, callBack));
			return id;
		}

		public void UnLinkCheckAnimation(int id)
		{
			_winStates.Remove(id);
		}
		
		protected override void MyUpdate() { }

		/// <summary>
		/// Sets the inherited update mode before the base method runs: PerQuater, or None when the
		/// object also has a Vehicle or a LineFollower.
		/// </summary>
		protected override void DelayStart()
		{
			if(GetComponent<Vehicle>() == null && GetComponent<LineFollower>() == null)
			{
				_updateMode = UpdateMode.PerQuater;
			}
			else
			{
				_updateMode = UpdateMode.None;
			}
			base.DelayStart();
		}
		
    }
}
