using System;
using System.Collections.Generic;

namespace Engine.Utils
{
	/// <summary>
	/// Hands out temporary lists and takes them back for reuse, so that code run every frame does
	/// not allocate new lists. A list given to Free is cleared and must no longer be used.
	/// </summary>
	public class ListAllocator<T>
	{
		Stack<List<T>> freeLists = new Stack<List<T>>();

		public List<T> Alloc()
		{
			if( freeLists.Count != 0 )
				return freeLists.Pop();
			return new List<T>();
		}

		public void Free( List<T> list )
		{
			list.Clear();
			freeLists.Push( list );
		}
	}
}
