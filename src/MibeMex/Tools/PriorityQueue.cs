/*
 * An unsorted list serves as the queue: Push appends, and Pop scans every element to pick the one
 * to remove. The order is therefore decided only by the elements' Compare results.
 */
namespace MibeMex.Tools
{
	using System.Collections.Generic;
	public interface IPrioritizable
	{
		float Priority { get; }
		bool Compare(IPrioritizable toCompare);
	}

	public class PriorityQueue
	{
		private List<IPrioritizable> list = new List<IPrioritizable>();

		public int Count
		{
			get 	{ return list.Count; }
		}
 
		public void Clear()
		{
			list.Clear();
		}
 
		public void Push(IPrioritizable element)
		{
			list.Insert(list.Count, element);
		}
 		
 		public IPrioritizable Pop()
		{
			if(list.Count == 0) return null;
			int index = 0;
			if(list.Count == 1) {
				IPrioritizable temp = list[0];
				list.RemoveAt(0);
				return temp;
			}
			// index moves to i whenever the current pick's Compare(list[i]) is true. When it is
			// false, the earlier element stays chosen.
			for(int i = 1;i<list.Count;i++) {
				if(list[index].Compare(list[i])){
					index = i;
				}
			}
			IPrioritizable toRet = list[index];
			list.RemoveAt(index);
			return toRet;
		}
	}
}
