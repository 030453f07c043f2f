/*
 * Detects whether the Android device is in television UI mode by going through Unity's Java
 * bridge: it gets the UiModeManager from the current activity and compares its current mode type
 * with Configuration.UI_MODE_TYPE_TELEVISION. The first call stores the answer in static fields,
 * so later calls skip the Java calls.
 */
using UnityEngine;

public static class AndroidTv 
{
    /// <summary>
    /// Set after the first lookup, and _result is meaningful only from then on.
    /// </summary>
    static bool _isCached = false;
    static bool _result;    //default false

    public static bool IsAndroidTv()
    {       

        if (!_isCached)
        {
            AndroidJavaClass unityPlayer       = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity  = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass context           = new AndroidJavaClass("android.content.Context");
            AndroidJavaObject UI_MODE_SERVICE  = context.GetStatic<AndroidJavaObject>("UI_MODE_SERVICE");       
            AndroidJavaObject uiModeManager    = currentActivity.Call<AndroidJavaObject>("getSystemService", UI_MODE_SERVICE);
            int uiMode                         = uiModeManager.Call<int>("getCurrentModeType");
            AndroidJavaClass config            = new AndroidJavaClass("android.content.res.Configuration");
            int UI_MODE_TYPE_TELEVISION        = config.GetStatic<int>("UI_MODE_TYPE_TELEVISION");

            _isCached = true;
            _result =  (UI_MODE_TYPE_TELEVISION == uiMode);
        }
        return _result;
    }	
}
