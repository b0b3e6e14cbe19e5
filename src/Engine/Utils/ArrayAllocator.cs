using System;
using System.Collections.Generic;

namespace Engine.Utils
{
	/// <summary>
	/// Keeps arrays sized exactly to their content and reuses short ones: arrays up to
	/// maxPooledLength elements that are given back are kept, up to maxPooledArraysPerLength of
	/// each length, and handed out again by Alloc. The empty array is ZeroArray.
	/// AddElement, RemoveElementAt and RemoteAllElements replace the array held by the caller.
	/// </summary>
	public class ArrayAllocator<T>
	{
		int maxPooledLength;
		bool clearOnFree;
		int maxPooledArraysPerLength;

		//index: array length
		Stack<T[]>[] pool;

		T[] zeroArray = new T[ 0 ];

		/// <param name="maxPooledLength">The longest array that is kept for reuse.</param>
		/// <param name="clearOnFree">Whether a freed array is cleared, so that it holds no
		/// references while it waits in the pool.</param>
		/// <param name="maxPooledArraysPerLength">How many arrays of one length are kept.</param>
		public ArrayAllocator( int maxPooledLength, bool clearOnFree, int maxPooledArraysPerLength )
		{
			this.maxPooledLength = maxPooledLength;
			this.clearOnFree = clearOnFree;
			this.maxPooledArraysPerLength = maxPooledArraysPerLength;

			pool = new Stack<T[]>[ maxPooledLength + 1 ];
			for( int n = 1; n <= maxPooledLength; n++ )
				pool[ n ] = new Stack<T[]>( maxPooledArraysPerLength );
		}

		public T[] ZeroArray
		{
			get { return zeroArray; }
		}

		public T[] Alloc( int length )
		{
			if( length == 0 )
				return zeroArray;
			if( length <= maxPooledLength && pool[ length ].Count != 0 )
				return pool[ length ].Pop();
			return new T[ length ];
		}

		public void Free( T[] array )
		{
			if( array == null || array.Length == 0 || array.Length > maxPooledLength )
				return;
			Stack<T[]> stack = pool[ array.Length ];
			if( stack.Count >= maxPooledArraysPerLength )
				return;
			if( clearOnFree )
				Array.Clear( array, 0, array.Length );
			stack.Push( array );
		}

		public void AddElement( ref T[] array, T element )
		{
			int length = array != null ? array.Length : 0;
			T[] newArray = Alloc( length + 1 );
			if( length != 0 )
				Array.Copy( array, newArray, length );
			newArray[ length ] = element;
			Free( array );
			array = newArray;
		}

		public void RemoveElementAt( ref T[] array, int index )
		{
			T[] newArray = Alloc( array.Length - 1 );
			Array.Copy( array, 0, newArray, 0, index );
			Array.Copy( array, index + 1, newArray, index, array.Length - index - 1 );
			Free( array );
			array = newArray;
		}

		public void RemoteAllElements( ref T[] array )
		{
			Free( array );
			array = zeroArray;
		}
	}
}
