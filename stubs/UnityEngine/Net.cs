// Stand-in for the Unity engine: WWW (real downloads over http(s) and file://), asset bundles, the Android Java
// bridge (answering from Host's device values) and Analytics (recorded in Host).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient _http = new HttpClient();
        readonly Task _task;
        byte[] _bytes;
        string _error;

        public WWW(string url)
        {
            this.url = url;
            _task = Task.Run(async () =>
            {
                try
                {
                    var uri = new Uri(url);
                    if (uri.IsFile) { _bytes = File.ReadAllBytes(uri.LocalPath); return; }
                    using (var response = await _http.GetAsync(uri))
                    {
                        if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        else _bytes = await response.Content.ReadAsByteArrayAsync();
                    }
                }
                catch (Exception e) { _error = e.Message; }
            });
        }

        public string url { get; }
        public bool isDone { get { return _task.IsCompleted; } }
        public string error { get { return isDone ? _error : null; } }
        public byte[] bytes { get { return isDone && _bytes != null ? _bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public AssetBundle assetBundle { get { return new AssetBundle(bytes); } }
        /// <summary>
        /// Dispose does nothing in this stub. In Unity, disposing a WWW aborts any download still
        /// running and releases it.
        /// </summary>
        public void Dispose() { }

        /// <summary>Escapes a string for a URL, writing spaces as "+".</summary>
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return WebUtility.UrlDecode(s); }
    }

    /// <summary>A bundle whose bytes name its assets, one a line; it hands out the assets Host registers under those names.</summary>
    public class AssetBundle : Object
    {
        readonly string[] _names;
        public bool unloaded;

        internal AssetBundle(byte[] bytes)
        {
            _names = Encoding.UTF8.GetString(bytes).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        }

        public string[] GetAllAssetNames() { return (string[])_names.Clone(); }
        public T LoadAsset<T>(string name) where T : Object { return _names.Contains(name) ? Host.Load<T>(name) : null; }
        /// <summary>
        /// Here the argument is ignored and only a flag is set. In Unity, passing true also
        /// destroys the objects already loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { unloaded = true; }
    }

    public class AndroidJavaObject
    {
        internal readonly string _class;
        internal readonly object _value;
        /// <summary>
        /// Unity creates a real Java object through JNI. This stub keeps only the class name, and
        /// `Call` and `GetStatic` answer only the members listed below, throwing for any other.
        /// </summary>
        public AndroidJavaObject(string className) { _class = className; }
        internal AndroidJavaObject(string className, object value) { _class = className; _value = value; }

        /// <summary>The device's fields that the scripts read.</summary>
        static object Static(string className, string field)
        {
            switch (className + "." + field)
            {
                case "com.unity3d.player.UnityPlayer.currentActivity": return new AndroidJavaObject("android.app.Activity");
                case "android.content.Context.UI_MODE_SERVICE": return new AndroidJavaObject("java.lang.String", "uimode");
                case "android.content.res.Configuration.UI_MODE_TYPE_NORMAL": return 1;
                case "android.content.res.Configuration.UI_MODE_TYPE_TELEVISION": return 4;
            }
            throw new InvalidOperationException("No field " + field + " on " + className);
        }

        public T GetStatic<T>(string fieldName) { return (T)Static(_class, fieldName); }

        public T Call<T>(string methodName, params object[] args)
        {
            if (_class == "android.app.Activity" && methodName == "getSystemService" && (args[0] as AndroidJavaObject)?._value as string == "uimode")
                return (T)(object)new AndroidJavaObject("android.app.UiModeManager");
            if (_class == "android.app.UiModeManager" && methodName == "getCurrentModeType")
                return (T)Static("android.content.res.Configuration", Host.AndroidTv ? "UI_MODE_TYPE_TELEVISION" : "UI_MODE_TYPE_NORMAL");
            throw new InvalidOperationException("No method " + methodName + " on " + _class);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Host.AnalyticsEvents.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
        }
    }
}
