// Stand-in for the Unity engine: time, input, the application and device, logs, resources, the IMGUI labels
// and the editor's attributes. Device values and records live in Host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get { return Host.ScreenWidth; } }
        public static int height { get { return Host.ScreenHeight; } }
    }

    public enum KeyCode { None = 0, Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public float pressure;
        public int tapCount;
    }

    public class Gyroscope
    {
        public bool enabled;
        public Quaternion attitude = Quaternion.identity;
    }

    public static class Input
    {
        public static Gyroscope gyro = new Gyroscope();
        public static bool GetKeyDown(KeyCode key) { return Host._keys.Contains(key); }
        public static bool GetButtonDown(string buttonName) { return Host._buttons.Contains(buttonName); }
        public static float GetAxis(string axisName) { return Host._axes.TryGetValue(axisName, out var v) ? v : 0; }
        public static bool touchSupported { get { return Host.TouchSupported; } }
        public static bool touchPressureSupported { get { return Host.TouchPressureSupported; } }
        public static bool multiTouchEnabled { get { return Host.MultiTouch; } set { Host.MultiTouch = value; } }
        public static int touchCount { get { return Host.Touches.Count; } }
        public static Touch GetTouch(int index) { return Host.Touches[index]; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string productName { get { return Host.ProductName; } }
        public static string version { get { return Host.Version; } }
        public static string persistentDataPath { get { return Host.PersistentDataPath; } }
        public static NetworkReachability internetReachability { get { return Host.Reachability; } }
        public static bool isPlaying { get { return true; } }
        public static void OpenURL(string url) { Host.OpenedUrls.Add(url); }
        /// <summary>
        /// In this stub Quit only sets Host.QuitRequested and sends OnApplicationQuit, and the
        /// program keeps running; Unity's player shuts down.
        /// </summary>
        public static void Quit()
        {
            Host.QuitRequested = true;
            foreach (var b in Host._behaviours.ToArray()) Host.Send(b, "OnApplicationQuit");
        }
    }

    public static class SystemInfo
    {
        public static bool supportsGyroscope { get { return Host.Gyroscope; } }
        public static string deviceModel { get { return Host.DeviceModel; } }
        public static string operatingSystem { get { return Host.OperatingSystem; } }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go only to Host.Logs here, unlike Unity, which writes them to the console and
        /// the player log.
        /// </summary>
        public static void Log(object message) { Host.Logs.Add(message + ""); }
        public static void LogError(object message) { Host.Logs.Add("Error: " + message); }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Host.Load<T>(path); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var asset = Host.Load<Object>(path);
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class LayerMask
    {
        public static int NameToLayer(string layerName) { return Array.IndexOf(Host.Layers, layerName); }
    }

    public class Event
    {
        public static Event current;
        /// <summary>
        /// Use does nothing in this stub; Unity marks the event as used.
        /// </summary>
        public void Use() { }
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>
        /// Only the label's text is recorded and its position and style are ignored, unlike Unity,
        /// which draws the label.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) { Host.Labels.Add(text); }
    }

    public static class GUILayout
    {
        public static void Label(string text) { Host.Labels.Add(text); }
    }

    /// <summary>Editor drawing, which the player leaves out.</summary>
    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public class CreateAssetMenuAttribute : Attribute { public string fileName; }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type[] types;
        public RequireComponent(Type type, Type type2 = null) { types = new[] { type, type2 }; }
    }
}
