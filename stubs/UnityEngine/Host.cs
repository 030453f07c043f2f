// Stand-in for the Unity player and editor, apart from the engine's API: it holds the scene's objects,
// runs the frames in the engine's call order, presses keys, sets the device's values, supplies the assets
// of the Resources folders and the scene builders, and records what the scripts ask of the device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal static readonly List<Object> _toDestroy = new List<Object>();
        internal static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();
        internal static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        internal static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
        internal static readonly HashSet<string> _buttons = new HashSet<string>();
        internal static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        internal static int _building;
        internal static bool _inFrame, _inEndOfFrame;
        internal static string _activeScene = "", _pendingScene;
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        // The device's values.
        public static bool AndroidTv, TouchSupported, TouchPressureSupported, MultiTouch, Gyroscope;
        public static NetworkReachability Reachability;
        public static string PersistentDataPath, ProductName, Version, DeviceModel, OperatingSystem;
        public static int ScreenWidth, ScreenHeight;
        public static readonly string[] Layers = new string[32];
        public static readonly List<Touch> Touches = new List<Touch>();

        // What the scripts asked of the device and the engine.
        public static readonly List<string> Logs = new List<string>();
        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<string> Labels = new List<string>();
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> AnalyticsEvents = new List<KeyValuePair<string, IDictionary<string, object>>>();
        public static bool QuitRequested;

        static Host() { Reset(); }

        /// <summary>A fresh, empty world, as the player starts it: no objects, assets or scenes, and the scripts' static fields back to their first values.</summary>
        public static void Reset()
        {
            _objects.Clear(); _behaviours.Clear(); _coroutines.Clear(); _toDestroy.Clear(); _assets.Clear(); _scenes.Clear();
            _keys.Clear(); _buttons.Clear(); _axes.Clear(); Touches.Clear(); _building = 0; _activeScene = ""; _pendingScene = null;
            Logs.Clear(); OpenedUrls.Clear(); Labels.Clear(); AnalyticsEvents.Clear(); QuitRequested = false;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = 0; Time.frameCount = 0;
            AndroidTv = TouchPressureSupported = Gyroscope = false; TouchSupported = MultiTouch = true;
            Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // Each Reset makes a new, empty folder for the persistent data path, so files saved
            // before a Reset are not found after it, unlike a Unity player, whose persistent data
            // path stays the same from run to run.
            PersistentDataPath = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(PersistentDataPath);
            ProductName = "Game"; Version = "1.0"; DeviceModel = "Stand-in device"; OperatingSystem = Environment.OSVersion.ToString();
            ScreenWidth = 1920; ScreenHeight = 1080;
            Array.Clear(Layers, 0, Layers.Length);
            Layers[0] = "Default"; Layers[1] = "TransparentFX"; Layers[2] = "Ignore Raycast"; Layers[4] = "Water"; Layers[5] = "UI";
            EventSystems.EventSystem.current = null;
            Input.gyro = new Gyroscope();
            ReloadScripts();
        }

        static Dictionary<FieldInfo, object> _statics;

        /// <summary>Puts the scripts' static fields back to the values they had when the player loaded them.</summary>
        static void ReloadScripts()
        {
            if (_statics == null)
            {
                _statics = new Dictionary<FieldInfo, object>();
                Assembly scripts;
                try { scripts = Assembly.Load("Assembly-CSharp"); }
                catch (IOException) { return; }
                var types = new HashSet<Type>();
                foreach (var t in scripts.GetTypes())
                    for (var b = t; b != null && b.Assembly == scripts; b = b.BaseType)
                        if (!b.ContainsGenericParameters && !b.Name.StartsWith("<")) types.Add(b);
                foreach (var t in types)
                {
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly) _statics[f] = Fresh(f.GetValue(null));
                }
            }
            foreach (var pair in _statics) pair.Key.SetValue(null, Fresh(pair.Value));
        }

        static object Fresh(object value)
        {
            if (value is Array array) return array.Clone();
            if (value is System.Collections.IList && value.GetType().IsGenericType) return Activator.CreateInstance(value.GetType(), value);
            return value;
        }

        /// <summary>Registers the builder of a scene, as the editor's scene file would hold it.</summary>
        public static void Scene(string name, Action build) { _scenes[name] = build; }

        /// <summary>Registers the builder as the scene "Main" and loads it at once.</summary>
        public static void Play(Action build) { Scene("Main", build); LoadScene("Main"); }

        /// <summary>Builds the scene's objects, then wakes them all (Awake, OnEnable), as a scene load does.</summary>
        public static void LoadScene(string name)
        {
            foreach (var go in _objects.Where(g => g.transform._parent == null && !g._keep).ToList()) DestroyNow(go);
            _activeScene = name;
            _building++;
            try { _scenes[name](); }
            finally { _building--; }
            foreach (var go in _objects.Where(g => g.transform._parent == null).ToList()) Activate(go);
        }

        /// <summary>Makes a prefab asset: its scripts don't wake, and it stays out of the scene until instantiated.</summary>
        public static GameObject Prefab(string path, Action<GameObject> build)
        {
            GameObject go;
            _building++;
            try { go = new GameObject(path == null ? "Prefab" : Path.GetFileNameWithoutExtension(path)); build(go); }
            finally { _building--; }
            go.transform.Visit(t =>
            {
                t.gameObject._asset = true;
                _objects.Remove(t.gameObject);
                _behaviours.RemoveAll(b => b.gameObject == t.gameObject);
            });
            if (path != null) Asset(path, go);
            return go;
        }

        /// <summary>Registers an asset of the Resources folders, or one that an asset bundle names.</summary>
        public static void Asset(string path, Object asset) { _assets[path] = asset; }

        public static void Press(KeyCode key) { _keys.Add(key); }
        public static void PressButton(string button) { _buttons.Add(button); }
        public static void SetAxis(string axis, float value) { _axes[axis] = value; }

        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Frame(deltaTime);
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            Frames((int)Math.Ceiling(seconds / deltaTime - 1e-4), deltaTime);
        }

        /// <summary>Runs frames until the condition holds or the real time runs out, for downloads.</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > timeoutSeconds) return false;
                Frame();
                Thread.Sleep(2);
            }
            return true;
        }

        /// <summary>One frame: Start, Update, coroutines, LateUpdate, OnGUI, end of frame, then the destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            _inFrame = true;
            try
            {
                if (_pendingScene != null) { var scene = _pendingScene; _pendingScene = null; LoadScene(scene); }
                Time.frameCount++;
                Time.time += deltaTime;
                Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
                foreach (var b in _behaviours.ToList())
                    if (b._onEnabled && !b._destroyed && !b._started) { b._started = true; Send(b, "Start"); }
                Each("Update");
                Coroutines(false);
                Each("LateUpdate");
                Labels.Clear();
                Each("OnGUI");
                _inEndOfFrame = true;
                Coroutines(true);
                _inEndOfFrame = false;
                while (_toDestroy.Count > 0)
                {
                    var o = _toDestroy[0];
                    _toDestroy.RemoveAt(0);
                    if (!o._destroyed) DestroyNow(o);
                }
                _keys.Clear(); _buttons.Clear();
            }
            finally { _inFrame = _inEndOfFrame = false; }
        }

        static void Each(string message)
        {
            foreach (var b in _behaviours.ToList())
                if (b._onEnabled && !b._destroyed && b._started) Send(b, message);
        }

        static void Coroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToList())
            {
                if (co._owner._destroyed || !co._owner.gameObject.activeInHierarchy) co._done = true;
                bool ready;
                try { ready = co.Ready(endOfFrame); }
                catch (Exception e) { Exception(e); co._done = true; ready = false; }
                if (ready) co.Step();
            }
            _coroutines.RemoveAll(c => c._done);
        }

        internal static void Exception(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Logs.Add("Exception: " + e);
            Console.Error.WriteLine(e);
        }

        /// <summary>Calls a script's method by its name, whatever its access, as the engine calls its messages.</summary>
        internal static bool Send(Component c, string message, params object[] args)
        {
            if (!(c is Behaviour)) return false;
            var key = (c.GetType(), message, args.Length);
            if (!_methods.TryGetValue(key, out var method))
            {
                for (var t = c.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                _methods[key] = method;
            }
            if (method == null) return false;
            try { method.Invoke(c, args); }
            catch (Exception e) { Exception(e); }
            return true;
        }

        internal static void Activate(GameObject go)
        {
            if (go.activeInHierarchy) Propagate(go, true);
        }

        internal static void Propagate(GameObject go, bool active)
        {
            if (_building > 0 || go._asset) return;
            foreach (var c in go._components.ToList())
            {
                if (active) Activate(c);
                else if (c is Behaviour b) Deactivate(b, true);
            }
            foreach (var child in go.transform._children.ToList())
                if (child.gameObject._active) Propagate(child.gameObject, active);
        }

        internal static void Activate(Component c)
        {
            if (_building > 0 || c._go._asset || c._destroyed || !c._go.activeInHierarchy || !(c is Behaviour b)) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake");
                if (b._destroyed || !b._go.activeInHierarchy) return;
            }
            if (b._enabled && !b._onEnabled)
            {
                b._onEnabled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Deactivate(Behaviour b, bool stopCoroutines)
        {
            if (stopCoroutines && b is MonoBehaviour m) m.StopAllCoroutines();
            if (!b._onEnabled) return;
            b._onEnabled = false;
            Send(b, "OnDisable");
        }

        static void DestroyNow(Object o)
        {
            if (o is GameObject go)
            {
                go.transform.Visit(t => { foreach (var b in t.gameObject._components.OfType<Behaviour>().ToList()) Deactivate(b, true); });
                go.transform.Visit(t =>
                {
                    foreach (var c in t.gameObject._components.ToList()) Remove(c);
                    t.gameObject._destroyed = true;
                    _objects.Remove(t.gameObject);
                });
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is Behaviour b) Deactivate(b, true);
                Remove(c);
                c._go._components.Remove(c);
            }
        }

        static void Remove(Component c)
        {
            if (c is Behaviour b)
            {
                if (b._awoken) Send(b, "OnDestroy");
                _behaviours.Remove(b);
            }
            c._destroyed = true;
        }

        /// <summary>
        /// Only a registered asset, or a text file found under a Resources folder beside the
        /// program's base directory, loads here, and any other type with no registered asset gives
        /// null, unlike Unity's Resources.Load, which finds assets of every type in the project's
        /// Resources folders.
        /// </summary>
        internal static T Load<T>(string path) where T : Object
        {
            if (_assets.TryGetValue(path, out var asset)) return asset as T;
            if (typeof(T) == typeof(TextAsset))
            {
                string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
                string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                if (file != null) return new TextAsset(File.ReadAllText(file)) as T;
            }
            return null;
        }
    }
}
