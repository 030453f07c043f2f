/*
 * Applies an action depth-first to a transform and its descendants, skipping the children of any
 * node where the action returns false.
 */
using UnityEngine;
using MibeMex.Tools;

public static class TransformExtensions
{
    public static void RecusiveAction(this Transform t, System.Func<Transform,bool> action)
    {
		if(action(t))
        foreach (Transform ch in t)
        {
            ch.RecusiveAction(action);
        }
    }
}
