using System;
using System.Collections;
using System.Collections.Generic;

namespace Engine.Utils
{
	/// <summary>
	/// A read-only view of a collection: it shows the items of the collection it wraps, changes
	/// with it, and refuses every change made through it.
	/// </summary>
	public class ReadOnlyICollection<T> : ICollection<T>
	{
		ICollection<T> collection;

		public ReadOnlyICollection( ICollection<T> collection )
		{
			this.collection = collection;
		}

		public int Count
		{
			get { return collection.Count; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		public bool Contains( T item )
		{
			return collection.Contains( item );
		}

		public void CopyTo( T[] array, int arrayIndex )
		{
			collection.CopyTo( array, arrayIndex );
		}

		public IEnumerator<T> GetEnumerator()
		{
			return collection.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return collection.GetEnumerator();
		}

		void ICollection<T>.Add( T item )
		{
			throw new NotSupportedException( "The collection is read-only." );
		}

		bool ICollection<T>.Remove( T item )
		{
			throw new NotSupportedException( "The collection is read-only." );
		}

		void ICollection<T>.Clear()
		{
			throw new NotSupportedException( "The collection is read-only." );
		}
	}
}
