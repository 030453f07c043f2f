// Stand-in for the Unity engine: the UI controls, events, event system, video player and scene manager. They keep
// what they are given and record what they are asked to do.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { _calls.Add(call); }
        public void Invoke() { foreach (var call in _calls.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour { public string text = ""; }
    public class InputField : MonoBehaviour { public string text = ""; }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class RawImage : MonoBehaviour
    {
        public Color color = Color.white;
        public Texture texture;
        public bool raycastTarget = true;
    }

    public class Slider : MonoBehaviour
    {
        public float minValue, maxValue = 1, value;
    }

    public class RectOffset { public int left, right, top, bottom; }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public float spacing;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        void OnEnable() { current = this; }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public class VideoClip : Object { public double length; }

    /// <summary>Prepares in one frame and counts its time while playing; it decodes nothing.</summary>
    public class VideoPlayer : Behaviour
    {
        public VideoSource source;
        public string url;
        public VideoClip clip;
        public ushort controlledAudioTrackCount;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public double time { get; private set; }
        /// <summary>The clip's length, or the one the host gives a video at a URL.</summary>
        public double length { get { return clip != null ? clip.length : _urlLength; } set { _urlLength = value; } }
        double _urlLength;
        public Texture texture { get; private set; }
        bool _preparing;
        internal readonly Dictionary<ushort, AudioSource> _audio = new Dictionary<ushort, AudioSource>();

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { _audio[trackIndex] = source; }
        public void Prepare() { _preparing = true; }
        /// <summary>
        /// Unity prepares an unprepared video before playback starts. Here `Play` only sets
        /// `isPlaying`, so `time` can advance while `isPrepared` is still false.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = isPrepared = _preparing = false; time = 0; }

        void Update()
        {
            if (_preparing) { isPrepared = true; _preparing = false; texture = new Texture(); }
            if (isPlaying) time += Time.deltaTime;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        /// <summary>The scene is loaded at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) { Host._pendingScene = sceneName; }
        public static Scene GetActiveScene() { return new Scene { name = Host._activeScene }; }
    }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform { }
}
