/*
 * Animates a colour along a gradient over a duration by passing each frame's evaluated colour to a
 * callback, from a coroutine run on CoroutineHolder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class GradientExtensions  {
    public static Coroutine ChangeColorOverTime(this Gradient gradient,System.Action<Color> applyColor, float duration)
	{
	    return CoroutineHolder.instance.StartCoroutine(ChangeGradientOverTime(gradient, applyColor, duration));
	}

	static IEnumerator ChangeGradientOverTime(Gradient gradient , System.Action<Color> applyColor, float duration)
	{
	    float t = Time.time;
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		
	    // Subtracting deltaTime allows one frame past the end, so the last fraction can exceed 1:
	    // with start 10, duration 1 and a frame at 11.01 with delta 0.02, 1.01 is applied.
	    while (Time.time - Time.deltaTime < t + duration)
	    {
	        applyColor(gradient.Evaluate((Time.time - t) / duration));
	        yield return wait;
	    }
	}
}
