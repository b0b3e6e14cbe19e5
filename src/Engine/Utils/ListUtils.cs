using System;
using System.Collections.Generic;

namespace Engine.Utils
{
	public static class ListUtils
	{
		/// <summary>
		/// Sorts the list in place by selection sort: for each position, the smallest of the
		/// remaining items is swapped into it. Suited to the short lists it is used on.
		/// </summary>
		public static void SelectionSort<T>( IList<T> list, Comparison<T> comparison )
		{
			int count = list.Count;
			for( int n = 0; n < count - 1; n++ )
			{
				int minIndex = n;
				for( int i = n + 1; i < count; i++ )
				{
					if( comparison( list[ i ], list[ minIndex ] ) < 0 )
						minIndex = i;
				}
				if( minIndex != n )
				{
					T item = list[ n ];
					list[ n ] = list[ minIndex ];
					list[ minIndex ] = item;
				}
			}
		}
	}
}
