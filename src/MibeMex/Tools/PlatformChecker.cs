/*
 * Defines platform bit flags and a static, writable current platform that starts as ANDROID.
 */
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.SceneManagement;

namespace MibeMex.Tools {
	public enum Platform
	{
	    NONE = 0,
	    PC_WINDOWS = 1 << 0,
	    IOS = 1 << 1,
	    ANDROID = 1 << 2,
	    AMAZON = 1 << 3,
	}

	public static class PlatformIdentifier
	{
		public static Platform platform = Platform.ANDROID;
	}
}
