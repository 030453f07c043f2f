/*
 * Fires a named Animator trigger, picked by its position in a list filled in the inspector, and
 * logs an error when the index is out of range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MibeMex.Kumo
{
    public class AnimationTrigger : MonoBehaviour 
	{

		[Serializable]
		public struct ObjTrigger
		{
			public Animator obj;
			public string trigger;
			public int index;
		}

		public List<ObjTrigger> list = new List<ObjTrigger>();

		public void SendTrigger(int index)
		{
			if(index >= list.Count || index < 0)
			{
				Debug.LogError("Index given in animation trigger is wrong");
				return;
			}
			// An entry with no Animator assigned is skipped without any message.
			if(list[index].obj)
			{
				list[index].obj.SetTrigger(list[index].trigger);
			}
		}
	}
}
