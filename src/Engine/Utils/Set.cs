using System;
using System.Collections;
using System.Collections.Generic;

namespace Engine.Utils
{
	/// <summary>
	/// A collection of distinct items without order. Add expects an item that is not in the set
	/// yet; AddWithCheckAlreadyContained adds only when the item is missing.
	/// </summary>
	public class Set<T> : ICollection<T>
	{
		Dictionary<T, bool> items;

		public Set()
		{
			items = new Dictionary<T, bool>();
		}

		public Set( int capacity )
		{
			items = new Dictionary<T, bool>( capacity );
		}

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Adds an item. Throws ArgumentException when the item is already in the set.
		/// </summary>
		public void Add( T item )
		{
			items.Add( item, true );
		}

		public void AddWithCheckAlreadyContained( T item )
		{
			if( !items.ContainsKey( item ) )
				items.Add( item, true );
		}

		public bool Remove( T item )
		{
			return items.Remove( item );
		}

		public bool Contains( T item )
		{
			return items.ContainsKey( item );
		}

		public void Clear()
		{
			items.Clear();
		}

		public void CopyTo( T[] array, int arrayIndex )
		{
			items.Keys.CopyTo( array, arrayIndex );
		}

		public ICollection<T> AsReadOnly()
		{
			return new ReadOnlyICollection<T>( this );
		}

		public Dictionary<T, bool>.KeyCollection.Enumerator GetEnumerator()
		{
			return items.Keys.GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return items.Keys.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.Keys.GetEnumerator();
		}
	}
}
