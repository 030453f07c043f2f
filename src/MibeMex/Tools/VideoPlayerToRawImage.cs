/*
 * Shows a VideoPlayer's output in a RawImage with optional child controls. Prepare hides the
 * children and makes the image transparent; a coroutine then waits for preparation, and Assign
 * reveals the image and children. A Play request made before that is stored and carried out once
 * ready. Play toggles between pause and play and, when configured, hides every other registered
 * instance first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace MibeMex.Tools
{
	[RequireComponent(typeof(RawImage), typeof(VideoPlayer))]
	public class VideoPlayerToRawImage : MonoBehaviour
	{
		[SerializeField]
		private bool shutOtherInstancesOnPlay = true;
		private static List<VideoPlayerToRawImage> instances = new List<VideoPlayerToRawImage>();

		private VideoPlayer vp;
		private RawImage ri;
		private Slider slider;

		private Transform[] items;
		private PlayPauseButton button;

		private bool init;
		private float lastValue;
		private bool ready, play;

		private void Awake() {
			instances.Add(this);
		}

		private void OnDisable()
		{
			Hide();
		}

		private void OnDestroy()
		{
			instances.Remove(this);
		}

		private void Init()
		{
			if(init) return;
			init = true;

			ri = GetComponent<RawImage>();
			ri.raycastTarget = false;
			vp = GetComponent<VideoPlayer>();
			vp.controlledAudioTrackCount = 1;

			AudioSource aSource;
			// Audio track 0 is routed to this object's AudioSource, which is added when missing
			// and set to half volume.
			if(!(aSource = GetComponent<AudioSource>()))
			{
				aSource = gameObject.AddComponent<AudioSource>();
			}
			aSource.volume = 0.5f;
			vp.SetTargetAudioSource(0, aSource);

			// The list includes this object's own Transform, so hiding items also deactivates the
			// object itself.
			items = GameActions.GetComponentsHierarchy<Transform>(transform);
			slider = GameActions.GetComponentHierarchy<Slider>(transform);
			button = GameActions.GetComponentHierarchy<PlayPauseButton>(transform);
			if(slider)
			{
				slider.minValue = 0;
				slider.maxValue = 1;
			}
		}

		private void Update()
		{
			if(ready && slider)
			{
				// Time over length gives progress from 0 to 1, matching the slider range set in
				// Init; for example, 15 s into a 60 s clip gives 0.25.
				float val = (float)(vp.time/vp.length);
				slider.value = val;
				lastValue = val;
			}
		}

		public void ShowAndPlay()
		{
			if(!init) Init();
			Prepare();
			Play();
		}

		public void Prepare()
		{
			if(!init) Init();
			foreach(Transform item in items) item.gameObject.SetActive(false);
			// The loop above deactivated this object through its own Transform. It is turned back
			// on here because a coroutine cannot start on an inactive object.
			gameObject.SetActive(true);
			ri.color = new Color(ri.color.r, ri.color.g, ri.color.b, 0f);
			vp.Prepare();
			ready = false;
			StartCoroutine(GameActions.WaitUntil(new WaitUntil(delegate {return vp.isPrepared;}), Assign));
		}

		private void Assign()
		{
			foreach(Transform item in items) item.gameObject.SetActive(true);
			ri.color = new Color(ri.color.r, ri.color.g, ri.color.b, 1f);
			ri.texture = vp.texture;
			ri.raycastTarget = true;
			ready = true;
			if(play)
			{
				Play();
			}
		}

		public void Play()
		{
			if(!init) Init();
			if(!ready)
			{
				play = true;
				return;
			}
			play = false;
			if(vp.isPlaying)
			{
				if(button) button.OnPause();
				vp.Pause();
			}
			else
			{
				if(button) button.OnPlay();
				if(shutOtherInstancesOnPlay)
				{
					foreach(VideoPlayerToRawImage ins in instances)
					{
						if(ins != this) ins.Hide();
					}
				}
				vp.Play();
			}
		}

		public void Hide()
		{
			if(!init) Init();
			foreach(Transform item in items) item.gameObject.SetActive(false);
			vp.Stop();
			ri.raycastTarget = false;
		}
	}
}
