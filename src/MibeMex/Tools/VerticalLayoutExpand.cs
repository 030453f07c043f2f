/*
 * Keeps a RectTransform's height equal to its vertical layout content. While the component is
 * enabled, a coroutine waits for the child count to change, then sums padding, spacing and child
 * heights.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace MibeMex.Tools
{
	public class VerticalLayoutExpand : MonoBehaviour {

		private VerticalLayoutGroup layout;
		private int count;
		private float size;
		private bool started, abort;
		void OnEnable()
		{
			layout = GetComponent<VerticalLayoutGroup>();
			// -1 never equals a real child count, so the first check always resizes.
			count = -1;
			StartCoroutine(CheckChildren());
		}

		private void OnDisable()
		{
			started = false;
			abort = false;
		}

		void SetRectSize(){
			size = 0f;

			if(transform.childCount > 0){
				size += layout.padding.top + layout.padding.bottom;
				// For example, three children 40 high with spacing 10 and padding 5 top and bottom
				// give 10 + 20 + 120 = 150.
				size += (transform.childCount-1) * layout.spacing;
				foreach(Transform obj in transform) size += (obj as RectTransform).rect.height;
			}
			(transform as RectTransform).sizeDelta = new Vector2(0f, (int)size);
		}

		private IEnumerator CheckChildren()
		{
			if(started) yield break;
			started = true;
			yield return null;

			while(!abort)
			{
				yield return new WaitUntil(delegate{return transform.childCount != count;});
				count = transform.childCount;
				SetRectSize();
			}
			abort = false;
			started = false;
		}
	}
}
