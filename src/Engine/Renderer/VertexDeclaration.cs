/*
 * Thin wrapper over a native vertex declaration that holds an ordered list of vertex elements.
 * Every query goes back to the native object, and FindElementBySemantic scans the elements
 * linearly by reading each one. It has no Dispose and never frees its pointer, which VertexData
 * hands to it.
 */
namespace Engine.Renderer
{
	public sealed class VertexDeclaration
	{
		unsafe internal b.bR* __native;

		unsafe internal VertexDeclaration( b.bR* __native )
		{
			this.__native = __native;
		}

		public unsafe int GetElementCount()
		{
			return b.bR.getElementCount( ( void* )__native );
		}

		/// <summary>
		/// Reads all five fields through out parameters and builds a VertexElement copy. Later
		/// changes to the declaration are not reflected in that copy.
		/// </summary>
		public unsafe VertexElement GetElement( int index )
		{
			int source;
			int offset;
			VertexElementType type;
			VertexElementSemantic semantic;
			int index_;

			b.bR.getElement( ( void* )__native, index, out source, out offset, out type,
				out semantic, out index_ );
			return new VertexElement( source, offset, type, semantic, index_ );
		}

		public VertexElement[] GetElements()
		{
			// Makes one native read per element, in declaration order.
			VertexElement[] elements = new VertexElement[GetElementCount()];
			for( int i = 0; i < elements.Length; i++ )
				elements[i] = GetElement( i );
			return elements;
		}

		public unsafe void Sort()
		{
			b.bR.sort( ( void* )__native );
		}

		public unsafe int GetMaxSource()
		{
			return b.bR.getMaxSource( ( void* )__native );
		}

		public unsafe int AddElement( int source, int offset, VertexElementType type,
			VertexElementSemantic semantic, int index )
		{
			b.bR.addElement( ( void* )__native, source, offset, type, semantic, index );
			// Returns the position of the first element matching the semantic and index. That is
			// the new element unless an earlier one already has the same pair.
			return FindElementBySemantic( semantic, index );
		}

		public int AddElement( int source, int offset, VertexElementType type,
			VertexElementSemantic semantic )
		{
			// The semantic index defaults to 0.
			return AddElement( source, offset, type, semantic, 0 );
		}

		public unsafe void InsertElement( int atPosition, int source, int offset, VertexElementType type,
			VertexElementSemantic semantic, int index )
		{
			b.bR.insertElement( ( void* )__native, atPosition, source, offset, type, semantic, index );
		}

		public void InsertElement( int atPosition, int source, int offset, VertexElementType type,
			VertexElementSemantic semantic )
		{
			// The semantic index defaults to 0.
			InsertElement( atPosition, source, offset, type, semantic, 0 );
		}

		public unsafe void RemoveElement( int elementIndex )
		{
			b.bR.removeElement( ( void* )__native, elementIndex );
		}

		public unsafe void RemoveElement( VertexElementSemantic semantic, int index )
		{
			b.bR.removeElement2( ( void* )__native, semantic, index );
		}

		public void RemoveElement( VertexElementSemantic semantic )
		{
			// Removes the element with semantic index 0.
			RemoveElement( semantic, 0 );
		}

		public unsafe void RemoveAllElements()
		{
			b.bR.removeAllElements( ( void* )__native );
		}

		public unsafe void ModifyElement( int elementIndex, int source, int offset, VertexElementType type,
			VertexElementSemantic semantic, int index )
		{
			b.bR.modifyElement( ( void* )__native, elementIndex, source, offset, type, semantic, index );
		}

		public void ModifyElement( int elementIndex, int source, int offset, VertexElementType type,
			VertexElementSemantic semantic )
		{
			// The semantic index defaults to 0.
			ModifyElement( elementIndex, source, offset, type, semantic, 0 );
		}

		/// <summary>
		/// Linear scan in declaration order that returns the first element whose semantic and index
		/// both match, or -1 if none does.
		/// </summary>
		public unsafe int FindElementBySemantic( VertexElementSemantic semantic, int index )
		{
			int elementCount = b.bR.getElementCount( ( void* )__native );
			for( int n = 0; n < elementCount; n++ )
			{
				int source;
				int offset;
				VertexElementType type;
				VertexElementSemantic semantic2;
				int index2;

				b.bR.getElement( ( void* )__native, n, out source, out offset, out type,
					out semantic2, out index2 );
				if( semantic2 == semantic && index2 == index )
					return n;
			}
			return -1;
		}

		/// <summary>
		/// Ignores the semantic index: with texture coordinate sets 0 and 1 it returns whichever
		/// comes first in the declaration. Returns -1 when no element has the semantic.
		/// </summary>
		public unsafe int FindElementBySemantic( VertexElementSemantic semantic )
		{
			int elementCount = b.bR.getElementCount( ( void* )__native );
			for( int n = 0; n < elementCount; n++ )
			{
				int source;
				int offset;
				VertexElementType type;
				VertexElementSemantic semantic2;
				int index;

				b.bR.getElement( ( void* )__native, n, out source, out offset, out type,
					out semantic2, out index );
				if( semantic2 == semantic )
					return n;
			}
			return -1;
		}

		/// <summary>
		/// Returns the stride of one source. Elements bound to other sources do not count toward
		/// it.
		/// </summary>
		public unsafe int GetVertexSizeInBytes( int source )
		{
			return b.bR.getVertexSize( ( void* )__native, source );
		}
	}
}
