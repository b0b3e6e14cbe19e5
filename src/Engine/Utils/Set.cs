/*
 * Keeps distinct items in a HashSet<T> with the default equality comparer and exposes them as
 * ICollection<T>. AsReadOnly wraps this set in a ReadOnlyICollection view, so later adds and
 * removes show through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Engine.Utils
{
	/// <summary>
	/// A collection of distinct items without order. Adding an item that the set holds already
	/// leaves the set as it is.
	/// </summary>
	public class Set<T> : ICollection<T>
	{
		HashSet<T> items;

		public Set()
		{
			items = new HashSet<T>();
		}

		public Set( int capacity )
		{
			items = new HashSet<T>( capacity );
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
		/// A duplicate is dropped silently, because the bool that HashSet.Add returns is discarded.
		/// </summary>
		public void Add( T item )
		{
			items.Add( item );
		}

		public void AddWithCheckAlreadyContained( T item )
		{
			items.Add( item );
		}

		public bool Remove( T item )
		{
			return items.Remove( item );
		}

		public bool Contains( T item )
		{
			return items.Contains( item );
		}

		public void Clear()
		{
			items.Clear();
		}

		public void CopyTo( T[] array, int arrayIndex )
		{
			items.CopyTo( array, arrayIndex );
		}

		public ICollection<T> AsReadOnly()
		{
			return new ReadOnlyICollection<T>( this );
		}

		/// <summary>
		/// Returning the struct enumerator lets a foreach over a Set variable run without boxing;
		/// the interface versions below box it.
		/// </summary>
		public HashSet<T>.Enumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
