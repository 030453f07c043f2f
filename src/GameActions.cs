/*
 * Static helpers shared across scenes: activating objects or firing Animator triggers from
 * animation entries, playing audio clips, coroutines that run a callback after a condition or
 * delay, depth-first component searches through a Transform hierarchy, linear array lookups, and
 * turning the offset between two points into compass flags. Every animation overload ends in one
 * private method that chooses between toggling activation and firing a trigger. The hierarchy
 * searches use IsNull to treat a default value as not found and move on to the next child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.SceneManagement;

public enum EventTime
{
	None,
}

public abstract class GameActions {
	public static void PlayAnimations(DataEnum_Animation[] toPlay) {
		if(toPlay == null) return;
		for(int i = 0;i<toPlay.Length;i++) {
			PlayAnimations(toPlay[i]);
		}
	}
	public static void PlayAnimations(DataEnum_Animation toPlay) {
		if(toPlay == null) return;
		PlayAnimations(toPlay.item, toPlay.trigger, toPlay.forceEnabled);
	}
	
	/// <summary>
	/// Both public single-target overloads pass forceEnabled as true, so any trigger other than
	/// enable or disable first activates the object.
	/// </summary>
	public static void PlayAnimations(Animator a, string trigger) {
		PlayAnimations(a.gameObject, trigger, true);
	}

	public static void PlayAnimations(GameObject gm, string trigger) {
		PlayAnimations(gm, trigger, true);
	}
	/// <summary>
	/// The words enable and disable, in any letter case, only set the active state. Other triggers
	/// fire only when an Animator exists and the object is active in the hierarchy, so with
	/// forceEnabled false an inactive object is left untouched.
	/// </summary>
	private static void PlayAnimations(GameObject gm, string trigger, bool forceEnabled) {
		if(!gm) return;
		Animator anim = gm.GetComponent<Animator>();
		if(trigger.ToLower() == "disable") gm.SetActive(false);
		else if(trigger.ToLower() == "enable") gm.SetActive(true);
		else {
			if(forceEnabled) gm.SetActive(true);
			if(anim && gm.activeInHierarchy) anim.SetTrigger(trigger);
		}
	}

	// AUDIO:
	public static void PlaySound(AudioSource s, AudioClip[] clip, bool random){
		// With random set, Range(0, Length) excludes its upper bound, so three clips give index 0,
		// 1 or 2. That clip replaces s.clip and restarts the source instead of layering a
		// one-shot.
		if(clip == null) return;

		// Without random every clip is played on the source as a one-shot, so all of them are heard.
		if(!random) {
			for(int i = 0;i<clip.Length;i++) {
				if(s != null && clip[i] != null) s.PlayOneShot(clip[i]);
			}
		}
		else {if(clip != null && clip.Length > 0) PlaySound(s, clip[UnityEngine.Random.Range(0,clip.Length)]);}
	}
	public static void PlaySound(AudioSource s, AudioClip[] clip){
		PlaySound(s, clip, false);
	}
	public static void PlaySound(AudioSource s, AudioClip clip) {
		if(s == null || clip == null) return;
     	s.clip = clip;
     	s.Play();
 	}

	public static IEnumerator WaitUntil(WaitUntil check, System.Action endCB = null) {
		yield return check;
		if(endCB != null) endCB();
 	}

	public static IEnumerator WaitUntil(WaitUntil check, System.Action<object[]> endCB = null, params object[] datas) {
		yield return check;
		if(endCB != null) endCB(datas);
 	}

	/// <summary>
	/// Time.time is scaled game time, so a timeScale of zero holds the wait. With time 2 started at
	/// 10.0, the callback runs on the first check where Time.time reaches 12.0.
	/// </summary>
	public static IEnumerator Timer(float time, System.Action<object[]> endCB = null, params object[] datas) {
		float start = Time.time;
		yield return new WaitWhile(delegate{return Time.time-start<time;});
		if(endCB != null) endCB(datas);
	}

	public static IEnumerator Timer(float time, System.Action endCB = null) {
		float start = Time.time;
		yield return new WaitWhile(delegate{return Time.time-start<time;});
		if(endCB != null) endCB();
	}

	/// <summary>
	/// Depth-first search returning the first match; the name test is applied at every node with the
	/// given case rule.
	/// </summary>
	public static T GetComponentHierarchy<T>(Transform from, string name, bool caseSensitive = false) {
		T toReturn;
		// A node whose name matches but has no T falls through to its children, so a deeper match
		// can still be returned.
		if(caseSensitive? from.name == name : from.name.ToLower()==name.ToLower()) {
			if(!IsNull<T>(toReturn = from.GetComponent<T>())) return toReturn;
		}
		for(int i = 0;i<from.childCount;i++) {
			if(from.GetChild(i) != null) {
				if(!IsNull<T>(toReturn = GetComponentHierarchy<T>(from.GetChild(i), name, caseSensitive))) {
					return toReturn;
				}
			}
		}
		return default(T);
	}

	public static bool IsNull<T>(T obj) {
		return EqualityComparer<T>.Default.Equals(obj, default(T));
	}

	
	public static T GetComponentHierarchy<T>(Transform from) {
		T toReturn;
		if(!IsNull<T>(toReturn = from.GetComponent<T>())) {
			return toReturn;
		}
		for(int i = 0;i<from.childCount;i++) {
			if(from.GetChild(i) != null) {
				if(!IsNull<T>(toReturn = GetComponentHierarchy<T>(from.GetChild(i)))) {
					return toReturn;
				}
			}
		}
		return default(T);
	}

	/// <summary>
	/// As in the single-result search, children keep the caller's case rule; every matching
	/// node contributes all its components.
	/// </summary>
	public static T[] GetComponentsHierarchy<T>(Transform from, string contains, bool caseSensitive = false) {
		List<T> toReturn = new List<T>();
		T[] temp;
		// Here the name only has to contain the text, so 'Button' matches 'PlayButton'. An empty
		// GetComponents array adds nothing.
		if(caseSensitive? from.name.Contains(contains) : from.name.ToLower().Contains(contains.ToLower())) {
			if(!IsNull<T[]>(temp = from.GetComponents<T>())) toReturn.AddRange(temp);
		}
		for(int i = 0;i<from.childCount;i++) {
			if(from.GetChild(i) != null) {
				temp = GetComponentsHierarchy<T>(from.GetChild(i), contains, caseSensitive);
				toReturn.AddRange(temp);
			}
		}
		return toReturn.ToArray();
	}

	public static T[] GetComponentsHierarchy<T>(Transform from) {
		List<T> toReturn = new List<T>();
		T[] temp;
		if(!IsNull<T[]>(temp = from.GetComponents<T>())) toReturn.AddRange(temp);
		for(int i = 0;i<from.childCount;i++) {
			if(from.GetChild(i) != null) {
				temp = GetComponentsHierarchy<T>(from.GetChild(i));
				toReturn.AddRange(temp);
			}
		}
		return toReturn.ToArray();
	}

	// ARRAY:
	public static int IndexOf<T>(T[] array, T elem) {
		for(int i = 0; i < array.Length; i++) {
            if(array[i].Equals(elem)) {
                return i;
            }
        }
		return -1;
	}
	public static bool Contains<T>(T[] array, T elem) {
		for(int i = 0; i < array.Length; i++) {
            if(array[i].Equals(elem)) {
                return true;
            }
        }
		return false;
	}
	/// <summary>
	/// A null array or no match yields default(T), so a matching element equal to default cannot be
	/// told apart from none.
	/// </summary>
	public static T Find<T>(T[] array, Predicate<T> match) {
		if(array == null) return default(T);
		for(int i = 0;i<array.Length;i++){
			if(match(array[i])) return array[i];
		}
		return default(T);
	}

    /// <summary>
    /// A zero component adds no flag. For example, going from (0,0,0) to (1,0,-2) gives EAST |
    /// NORTH, which is NORTH_EAST, and equal points give NONE.
    /// </summary>
    public static Orientation GetOrientation(Vector3 from, Vector3 to) {
        Vector3 v = to - from;
        Orientation result = Orientation.NONE;
        if(v.x < 0) result |= Orientation.WEST;
        else if(v.x > 0) result |= Orientation.EAST;
        if(v.z < 0) result |= Orientation.NORTH;
        else if(v.z > 0) result |= Orientation.SOUTH;
        return result;
    }
}

public enum Orientation {
    NONE =			0,
    NORTH = 		1 << 0,
    SOUTH = 		1 << 1,
    /// <summary>
    /// WEST and EAST sit on bits 4 and 5, apart from NORTH and SOUTH, so one flag from each pair
    /// combines into the diagonal values below.
    /// </summary>
    WEST = 			1 << 4,
    EAST = 			1 << 5,
    NORTH_WEST = 	NORTH | WEST,
    NORTH_EAST = 	NORTH | EAST,
    SOUTH_WEST = 	SOUTH | WEST,
    SOUTH_EAST = 	SOUTH | EAST
}
