using System;
using System.Drawing;

using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Interop;


namespace Engine.Renderer
{
	/// <summary>
	/// This class declares the usage of a single vertex buffer as a component 
	/// of a complete VertexDeclaration.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Several vertex buffers can be used to supply the input geometry for a
	/// rendering operation, and in each case a vertex buffer can be used in
	/// different ways for different operations; for example, the position data
	/// can be used in one rendering operation, and position and texture coord
	/// data in another. 
	/// </para>
	/// <para>
	/// This class declares how a single vertex buffer (source) is used for 
	/// one operation. A vertex declaration is nothing more than a set of 
	/// VertexElement structures, each of which declare how an individual
	/// vertex buffer is to be interpreted when supplying vertices to the
	/// input stage of the renderer.
	/// </para>
	/// <para>
	/// Vertex buffers can be reused between operations, but you must create
	/// separate VertexElement structs if you wish to do this.
	/// </para>
	/// </remarks>
	public struct VertexElement
	{

		int source;
		int offset;
		VertexElementType type;
		VertexElementSemantic semantic;
		int index;

		internal VertexElement( int Source, int Offset, VertexElementType Type, VertexElementSemantic Semantic, int Index )
		{
			source = Source;
			offset = Offset;
			type = Type;
			semantic = Semantic;
			index = Index;
		}

		/// <summary>
		/// The binding index of the source of vertex data. 
		/// </summary>
		public int Source
		{
			get { return source; }
		}

		/// <summary>
		/// The offset in bytes where this element starts.
		/// </summary>
		public int Offset
		{
			get { return offset; }
		}

		/// <summary>
		/// The data format of the element (3 floats, a color, etc).
		/// </summary>
		public VertexElementType Type
		{
			get { return type; }
		}

		/// <summary>
		/// What the element is used for.
		/// </summary>
		public VertexElementSemantic Semantic
		{
			get { return semantic; }
		}

		/// <summary>
		/// Index of the item, only required for types where there can be multiple 
		/// entries per vertex. 
		/// </summary>
		/// <remarks>
		/// This is only used when elements are sharing a semantic, such as for multiple
		/// texture coordinates or blend weights.
		/// </remarks>
		public int Index
		{
			get { return index; }
		}

		/// <summary>
		/// Gets the size of this element in bytes.
		/// </summary>
		/// <returns>Element size in bytes.</returns>
		public int GetSizeInBytes()
		{
			return GetTypeSize( type );
		}

		/// <summary>
		/// Gets the size of a given type in bytes.
		/// </summary>
		/// <param name="type">The type to get the size of.</param>
		/// <returns>Size in bytes.</returns>
		public static unsafe int GetTypeSize( VertexElementType type )
		{
			return VertexElementNative.getTypeSize( type );
		}

		/// <summary>
		/// Gets the number of values in the type.
		/// </summary>
		public static unsafe int GetTypeCount( VertexElementType type )
		{
			return VertexElementNative.getTypeCount( type );
		}

		/// <summary>
		/// Converts 1 to 4 single-values into one of the other VertexElementType.
		/// </summary>
		public static unsafe VertexElementType MultiplyTypeCount( VertexElementType baseType, int count )
		{
			return VertexElementNative.multiplyTypeCount( baseType, count );
		}

		/// <summary>
		/// Gets the base type of one of the multi versions of the types.
		/// </summary>
		public static unsafe VertexElementType GetBaseType( VertexElementType multiType )
		{
			return VertexElementNative.getBaseType( multiType );
		}

		/// <summary>
		/// Utility method for converting one colour type to another.
		/// </summary>
		public static unsafe uint ConvertColorValue( ref ColorValue color, VertexElementType destinationType )
		{
			return VertexElementNative.convertColourValue( ref color, destinationType );
		}

		public static uint ConvertColorValue( ColorValue color, VertexElementType destinationType )
		{
			return ConvertColorValue( ref color, destinationType );
		}

		public override string ToString()
		{
			return string.Format( "Semantic: {0}; Type: {1}; Index: {2}", Semantic, Type, Index );
		}
	}





	public sealed class VertexDeclaration
	{

		internal unsafe VertexDeclarationInterop* nativeHandle;

		internal VertexElement[] elementsCache;

		internal unsafe VertexDeclaration( VertexDeclarationInterop* handle )
		{
			this.nativeHandle = handle;
		}


		/// <summary>
		/// Gets a read-only list of the current elements in this declaration.
		/// </summary>
		public unsafe VertexElement[] Elements
		{
			get
			{
				if( elementsCache == null )
				{
					elementsCache = new VertexElement[ VertexDeclarationInterop.getElementCount( nativeHandle ) ];
					for( int n = 0; n < elementsCache.Length; n++ )
					{
						int source;
						int offset;
						VertexElementType type;
						VertexElementSemantic semantic;
						int index;
						VertexDeclarationInterop.getElement( nativeHandle, n, out source, out offset, out type, out semantic, out index );
						elementsCache[ n ] =
							new VertexElement( source, offset, (VertexElementType)type, (VertexElementSemantic)semantic, index );
					}
				}

				return elementsCache;
			}
		}

		/// <summary>
		/// Sort the elements by their semantic.
		/// </summary>
		/// <remarks>
		/// Allows the implementation to reorganise the ordering of the declaration
		/// if required.
		/// </remarks>
		public unsafe void Sort()
		{
			VertexDeclarationInterop.sort( nativeHandle );
			elementsCache = null;
		}

		/// <summary>
		/// Gets the maximum source value.
		/// </summary>
		public unsafe int GetMaxSource()
		{
			return VertexDeclarationInterop.getMaxSource( nativeHandle );
		}

		/// <summary>
		/// Add a new VertexElement to this declaration.
		/// </summary>
		/// <param name="source">The binding index of the source of vertex data.</param>
		/// <param name="offset">The offset in bytes where this element starts.</param>
		/// <param name="type">The data format of the element (3 floats, a color, etc).</param>
		/// <param name="semantic">Initial element semantic.</param>
		/// <param name="index">
		/// Index of the item, only required for types where there can be multiple 
		/// entries per vertex. This adds a new VertexElement to the end of the list.
		/// </param>
		public unsafe int AddElement( int source, int offset, VertexElementType type, VertexElementSemantic semantic, int index )
		{
			VertexDeclarationInterop.addElement( nativeHandle, source, offset, type, semantic, index );
			elementsCache = null;

			return FindElementBySemantic( semantic, index );
		}

		/// <summary>
		/// Add a new VertexElement to this declaration.
		/// </summary>
		/// <param name="source">The binding index of the source of vertex data.</param>
		/// <param name="offset">The offset in bytes where this element starts.</param>
		/// <param name="type">The data format of the element (3 floats, a color, etc).</param>
		/// <param name="semantic">Initial element semantic.</param>
		/// <remarks>
		/// This adds a new VertexElement to the end of the list.
		/// </remarks>
		public int AddElement( int source, int offset, VertexElementType type, VertexElementSemantic semantic )
		{
			return AddElement( source, offset, type, semantic, 0 );
		}

		/// <summary>
		/// Insert a new VertexElement at a given position in this declaration.
		/// </summary>
		/// <param name="atPosition">The position to insert the element.</param>
		/// <param name="source">The binding index of the source of vertex data.</param>
		/// <param name="offset">The offset in bytes where this element starts.</param>
		/// <param name="type">The data format of the element (3 floats, a color, etc).</param>
		/// <param name="semantic">Initial element semantic.</param>
		/// <param name="index">
		/// Index of the item, only required for types where there can be multiple 
		/// entries per vertex.
		/// </param>
		public unsafe void InsertElement( int atPosition, int source, int offset, VertexElementType type, VertexElementSemantic semantic, int index )
		{
			VertexDeclarationInterop.insertElement( nativeHandle, atPosition, source, offset, type, semantic, index );
			elementsCache = null;
		}

		/// <summary>
		/// Insert a new VertexElement at a given position in this declaration.
		/// </summary>
		/// <param name="atPosition">The position to insert the element.</param>
		/// <param name="source">The binding index of the source of vertex data.</param>
		/// <param name="offset">The offset in bytes where this element starts.</param>
		/// <param name="type">The data format of the element (3 floats, a color, etc).</param>
		/// <param name="semantic">Initial element semantic.</param>
		public void InsertElement( int atPosition, int source, int offset, VertexElementType type, VertexElementSemantic semantic )
		{
			InsertElement( atPosition, source, offset, type, semantic, 0 );
		}

		/// <summary>
		/// Remove the element at the given index in this list.
		/// </summary>
		public unsafe void RemoveElement( int elementIndex )
		{
			VertexDeclarationInterop.removeElement( nativeHandle, elementIndex );
			elementsCache = null;
		}

		/// <summary>
		/// Remove the element with the given semantic (and index) from this list.
		/// </summary>
		public unsafe void RemoveElement( VertexElementSemantic semantic, int index )
		{
			VertexDeclarationInterop.removeElement2( nativeHandle, semantic, index );
			elementsCache = null;
		}

		/// <summary>
		/// Remove the element with the given semantic (and index) from this list.
		/// </summary>
		public void RemoveElement( VertexElementSemantic semantic )
		{
			RemoveElement( semantic, 0 );
		}

		/// <summary>
		/// Remove all elements.
		/// </summary>
		public unsafe void RemoveAllElements()
		{
			VertexDeclarationInterop.removeAllElements( nativeHandle );
			elementsCache = null;
		}

		/// <summary>
		/// Modify an element.
		/// </summary>
		/// <remarks>
		/// You should use this to simply modify the source, offset or type of an element. It does not
		/// reorder the list if you modify it this way. You should only call this before creating any
		/// buffers off the back of this information.
		/// </remarks>
		public unsafe void ModifyElement( int elementIndex, int source, int offset, VertexElementType type, VertexElementSemantic semantic, int index )
		{
			VertexDeclarationInterop.modifyElement( nativeHandle, elementIndex, source, offset, type, semantic, index );
			elementsCache = null;
		}

		/// <summary>
		/// Modify an element.
		/// </summary>
		/// <remarks>
		/// You should use this to simply modify the source, offset or type of an element. It does not
		/// reorder the list if you modify it this way. You should only call this before creating any
		/// buffers off the back of this information.
		/// </remarks>
		public void ModifyElement( int elementIndex, int source, int offset, VertexElementType type, VertexElementSemantic semantic )
		{
			ModifyElement( elementIndex, source, offset, type, semantic, 0 );
		}

		/// <summary>
		/// Gets the index of the element which has the given semantic, and optional index.
		/// </summary>
		/// <param name="semantic">Element type to look for.</param>
		/// <param name="index">Element index to look for.</param>
		/// <returns>Index of the found element, or -1 if not found.</returns>
		public unsafe int FindElementBySemantic( VertexElementSemantic semantic, int index )
		{
			int count = VertexDeclarationInterop.getElementCount( nativeHandle );

			for( int n = 0; n < count; n++ )
			{
				int source;
				int offset;
				VertexElementType type;
				VertexElementSemantic itemSemantic;
				int itemIndex;
				VertexDeclarationInterop.getElement( nativeHandle, n, out source, out offset, out type, out itemSemantic, out itemIndex );

				if( itemSemantic == semantic && itemIndex == index )
					return n;
			}

			return -1;
		}

		/// <summary>
		/// Gets the index of the element which has the given semantic.
		/// </summary>
		/// <param name="semantic">Element type to look for.</param>
		/// <returns>Index of the found element, or -1 if not found.</returns>
		public unsafe int FindElementBySemantic( VertexElementSemantic semantic )
		{
			int count = VertexDeclarationInterop.getElementCount( nativeHandle );

			for( int n = 0; n < count; n++ )
			{
				int source;
				int offset;
				VertexElementType type;
				VertexElementSemantic itemSemantic;
				int itemIndex;
				VertexDeclarationInterop.getElement( nativeHandle, n, out source, out offset, out type, out itemSemantic, out itemIndex );

				if( itemSemantic == semantic )
					return n;
			}

			return -1;
		}

		/// <summary>
		/// Gets the size in bytes of one vertex for the given source.
		/// </summary>
		public unsafe int GetVertexSizeInBytes( int source )
		{
			return VertexDeclarationInterop.getVertexSize( nativeHandle, source );
		}

	}
}
