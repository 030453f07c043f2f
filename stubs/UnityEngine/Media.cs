// Stand-in for the Unity engine: animator, audio, particles, camera, renderers and colliders. Each keeps what
// it is given and records what it is asked to do; none of them draws, plays or simulates anything.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, object> _parameters = new Dictionary<string, object>();
        int _state;

        /// <summary>A fixed hash of the name (FNV-1a).</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { shortNameHash = _state }; }
        /// <summary>
        /// The state changes at once here, so GetCurrentAnimatorStateInfo called right after Play
        /// already reports it, while in Unity the change shows only after the animator's next
        /// update.
        /// </summary>
        public void Play(string stateName) { _state = StringToHash(stateName); }
        /// <summary>
        /// A trigger stays set here until ResetTrigger is called, while in Unity a transition that
        /// uses the trigger clears it.
        /// </summary>
        public void SetTrigger(string name) { _parameters[name] = true; }
        public void ResetTrigger(string name) { _parameters[name] = false; }
        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public void SetInteger(string name, int value) { _parameters[name] = value; }
        public void SetFloat(string name, float value) { _parameters[name] = value; }
        public bool GetBool(string name) { return _parameters.TryGetValue(name, out var v) && v is bool b && b; }
        public int GetInteger(string name) { return _parameters.TryGetValue(name, out var v) && v is int i ? i : 0; }
        public float GetFloat(string name) { return _parameters.TryGetValue(name, out var v) && v is float f ? f : 0; }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1, volume = 1;
        public bool loop;
        /// <summary>
        /// This stays true until Stop is called, even after a clip that does not loop has played
        /// its length, while Unity's isPlaying turns false when such a clip ends.
        /// </summary>
        public bool isPlaying { get; private set; }
        /// <summary>Each clip that Play or PlayOneShot was asked to play, in order.</summary>
        [NonSerialized] public List<AudioClip> played = new List<AudioClip>();
        /// <summary>What sounds now: Play restarts the source on its clip, PlayOneShot adds a clip over it.</summary>
        [NonSerialized] public List<AudioClip> playing = new List<AudioClip>();
        public void Play() { isPlaying = true; played.Add(clip); playing.Clear(); playing.Add(clip); }
        public void PlayOneShot(AudioClip shot) { played.Add(shot); playing.Add(shot); }
        public void Stop() { isPlaying = false; playing.Clear(); }
    }

    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }
    public enum ParticleSystemShapeType { Sphere, Circle, SingleSidedEdge }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constant, constantMin, constantMax;
            public MinMaxCurve(float constant) : this() { this.constant = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct EmitParams
        {
            public Vector3 position, velocity;
            public Color32 startColor;
            public float startLifetime, startSize;
        }

        public struct MainModule
        {
            readonly ParticleSystem _s;
            internal MainModule(ParticleSystem s) { _s = s; }
            public MinMaxGradient startColor { get { return _s._startColor; } set { _s._startColor = value; } }
            public MinMaxCurve startLifetime { get { return _s._startLifetime; } set { _s._startLifetime = value; } }
            public MinMaxCurve startSize { get { return _s._startSize; } set { _s._startSize = value; } }
            public MinMaxCurve startSpeed { get { return _s._startSpeed; } set { _s._startSpeed = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _s;
            internal EmissionModule(ParticleSystem s) { _s = s; }
            public bool enabled { get { return _s._emission; } set { _s._emission = value; } }
            public MinMaxCurve rateOverTime { get { return _s._rate; } set { _s._rate = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem _s;
            internal ShapeModule(ParticleSystem s) { _s = s; }
            public ParticleSystemShapeType shapeType { get { return _s._shape; } set { _s._shape = value; } }
            public float radius { get { return _s._radius; } set { _s._radius = value; } }
        }

        MinMaxGradient _startColor = Color.white;
        MinMaxCurve _startLifetime = 5, _startSize = 1, _startSpeed = 5, _rate = 10;
        bool _emission = true;
        ParticleSystemShapeType _shape;
        float _radius = 1;
        /// <summary>Each particle that Emit was asked for.</summary>
        [NonSerialized] public List<EmitParams> emitted = new List<EmitParams>();

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++) emitted.Add(emitParams);
        }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// The same array is kept and returned on every access, while Unity's materials getter
        /// returns a new array each time.
        /// </summary>
        public Material[] materials = { new Material() };
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public int sortingOrder;
    }

    public class Collider2D : Behaviour { }

    public class Texture : Object { }
}
