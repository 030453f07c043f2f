/*
 * Holds back an optional animator and a set of objects at scene start. The coroutine disables the
 * animator and waits until WorldPlacement.isAllLoaded is true, then waits timeBeforeEnable more
 * seconds of scaled time. It then re-enables the animator and activates every listed object that
 * is assigned and not destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayStart : MonoBehaviour {
    public Animator animator;
    public GameObject[] toEnable;
    public float timeBeforeEnable= 0.5f;

	void Start () {
        StartCoroutine(Play());
	}

    IEnumerator Play() {
        if (animator != null) {
            animator.enabled = false;
        }
        yield return new WaitUntil(() => MibeMex.Kumo.WorldPlacement.isAllLoaded);
        yield return new WaitForSeconds(timeBeforeEnable);
        if (animator != null)
        {
            animator.enabled = true;
        }

        if (toEnable != null) {
            foreach (var item in toEnable) {
                if (item) {
                    item.SetActive(true);
                }
            }
        }
    }
}
