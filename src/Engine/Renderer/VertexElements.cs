/*
 * Defines the enums that say what a vertex element means and how it is stored, together with the
 * VertexElement value that VertexDeclaration returns for each entry. The enum numbers are passed
 * unchanged to native code, so they must stay as they are: semantics start at 1 and types at 0.
 * Float and Float1 share the value 0, so Enum.ToString on that value may give either name.
 * VertexElement only carries the five values it was built with; size, component count and colour
 * conversion are delegated to native static helpers.
 */
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Vertex element semantics, used to identify the meaning of vertex buffer contents.
	/// </summary>
	/// <remarks>
	/// These semantics can be used to bind vertex elements to the output of a
	/// vertex program, or to the fixed-function vertex pipeline. They allow you
	/// to tell the API what each element in a buffer is used for, and the API 
	/// will supply the input to the vertex program in the right way (many
	/// implementations of OpenGL don't have such a concept, but for those that
	/// do we have to have it). We use this approach rather than attaching a
	/// semantic to a vertex program because different vertex programs can use
	/// differently named parameters, but with the same meaning (e.g. 
	/// <i>blendWeights</i> and <i>blendMatWeights</i>). It also allows the engine
	/// to use fixed-function pipeline when it is available, and when the same
	/// meshes are being used as rendersystems which do not include their own vertex
	/// program capability.
	/// @see VertexElement
	/// </remarks>
	public enum VertexElementSemantic
	{
		/// <summary>
		/// Position, 3 reals per vertex.
		/// </summary>
		Position = 1,

		/// <summary>
		/// Blending weights.
		/// </summary>
		BlendWeights = 2,

		/// <summary>
		/// Blending indices.
		/// </summary>
		BlendIndices = 3,

		/// <summary>
		/// Normal, 3 reals per vertex.
		/// </summary>
		Normal = 4,

		/// <summary>
		/// Diffuse colours, 1 per vertex (packed ARGB integer values).
		/// </summary>
		Diffuse = 5,

		/// <summary>
		/// Specular colours, 1 per vertex (packed ARGB integer values).
		/// </summary>
		Specular = 6,

		/// <summary>
		/// Texture coordinates.
		/// </summary>
		TextureCoordinates = 7,

		/// <summary>
		/// Binormal.
		/// </summary>
		Binormal = 8,

		/// <summary>
		/// Tangents.
		/// </summary>
		Tangent = 9,

		/// <summary>
		/// Geometry shader output index.
		/// </summary>
		PrimitiveID = 10
	}

	/// <summary>
	/// Reflects the type of each of the components making up a vertex element.
	/// </summary>
	/// <remarks>
	/// There are different ways to represent each of the basic components 
	/// (position, normal, texcoord) needed for rendering, depending on the 
	/// number of dimensions the data requires, how much precision is required, 
	/// whether the information is fixed point, and the storage size.
	/// @see VertexElement
	/// </remarks>
	public enum VertexElementType
	{
		/// <summary>
		/// Single-precision float vector, containing 1 component.
		/// </summary>
		/// <remarks>
		/// Just like 
		/// <see cref="Float1"/>, except a
		/// single component on which bone weights/indexes can be packed.
		/// This is a precacaution because  we allow implementations
		/// to pack bone weights and indexes together.
		/// </remarks>
		Float = 0,

		/// <summary>
		/// Single-precision float vector, containing 1 component.
		/// </summary>
		Float1 = 0,

		/// <summary>
		/// Single-precision float vector, containing 2 components.
		/// </summary>
		Float2 = 1,

		/// <summary>
		/// Single-precision float vector, containing 3 components.
		/// </summary>
		Float3 = 2,

		/// <summary>
		/// Single-precision float vector, containing 4 components.
		/// </summary>
		Float4 = 3,

		/// <summary>
		/// 3D vector representing a direction - may be normalized or not.
		/// </summary>
		Direction = 4,

		/// <summary>
		/// Position object stored with double precision (for high accuracy of large distances and vertices).
		/// </summary>
		Double1 = 5,
		/// <summary>
		/// The two-, three- and four-component double types follow Double1 consecutively, so the
		/// numbering runs unbroken into Colour at 9.
		/// </summary>
		Double2 = 6,
		Double3 = 7,
		Double4 = 8,
		/// <summary>
		/// RGBA colors packed in 32-bits (alpha is most significant)
		/// </summary>
		Colour = 9,

		/// <summary>
		/// Color in a redundant type
		/// </summary>
		/// <remarks>
		/// Contains 4 components indexable in this order: R,G,B and A.
		/// This maintains space alignment with the Colour enum (which means we don't
		/// need to provide switches for the other normal types), but gives us
		/// an easier way to specify non-Intel color ordering which avoids driver bugs
		/// in Direct3D 
		/// </remarks>
		ColorABGR = 10,

		/// <summary>
		/// Color in a redundant type
		/// </summary>
		/// <remarks>
		/// Contains 4 components indexable in this order: B,G,R and A.
		/// This maintains space alignment with the Colour enum (which means we don't
		/// need to provide switches for the other normal types), but gives us
		/// an easier way to specify non-Intel color ordering which avoids driver bugs
		/// in Direct3D 
		/// </remarks>
		ColorARGB = 11,

		/// <summary>
		/// Single Short vector
		/// </summary>
		Short1 = 12,

		/// <summary>
		/// Double Short vector
		/// </summary>
		Short2 = 13,

		/// <summary>
		/// Triple Short vector
		/// </summary>
		Short3 = 14,

		/// <summary>
		/// Quad Short vector
		/// </summary>
		Short4 = 15,

		/// <summary>
		/// Normalized Short vector, single component
		/// </summary>
		UBYTE4 = 16
	}

	/// <summary>
	/// This class declares the usage of a single vertex buffer as a component
	/// of a complete VertexDeclaration.
	/// </summary>
	/// <remarks>
	/// A vertex buffer file can be used to supply any number of explicit 
	/// vertex attribute to a vertex, as defined in a VertexDeclaration.
	/// Each vertex attribute is sourced from a single vertex buffer, which is 
	/// indicated using an index, and the vertex attributes are bound to a 
	/// specific buffer rather than the vertex structure as a whole.
	/// </remarks>
	public struct VertexElement
	{
		/// <summary>
		/// These fields are set only by the internal constructor and exposed read-only, so an
		/// element cannot change after VertexDeclaration builds it. Changes must go through the
		/// declaration's ModifyElement.
		/// </summary>
		private int mSource; 		// Buffer bind source
		private int mOffset;		// Start offset in buffer in bytes
		private VertexElementType mType;		// Type of element 
		private VertexElementSemantic mSemantic; // Meaning of the element
		private int mIndex; 			// Index of the semantic (for colours and texture coordinates)

		#region Constructor

		/// <summary>
		/// Internal, so elements come from VertexDeclaration.GetElement. default(VertexElement) has
		/// every field at zero, which gives semantic 0, a value no VertexElementSemantic member
		/// defines.
		/// </summary>
		internal VertexElement( int source, int offset, VertexElementType type, VertexElementSemantic semantic, int index )
		{
			this.mSource = source;
			this.mOffset = offset;
			this.mType = type;
			this.mSemantic = semantic;
			this.mIndex = index;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Gets the binding index of the source vertex buffer.
		/// </summary>
		/// <remarks>
		/// This index is set up using <see cref="VertexBufferBinding.SetBinding"/>.
		/// </remarks>
		public int Source
		{
			get
			{
				return mSource;
			}
		}

		/// <summary>
		/// Gets the offset into the buffer at which this vertex attribute data starts.
		/// </summary>
		public int Offset
		{
			get
			{
				return mOffset;
			}
		}

		/// <summary>
		/// Gets the data format of this attribute.
		/// </summary>
		public VertexElementType Type
		{
			get
			{
				return mType;
			}
		}

		/// <summary>
		/// Gets the meaning of the content of this attribute.
		/// </summary>
		public VertexElementSemantic Semantic
		{
			get
			{
				return mSemantic;
			}
		}

		/// <summary>
		/// Gets the attribute index of this element. 
		/// </summary>
		/// <remarks>
		/// Only applicable for element types which allow multiple entries (e.g. texture
		/// coordinates).
		/// </remarks>
		public int Index
		{
			get
			{
				return mIndex;
			}
		}
		#endregion Fields

		#region Methods
		/// <summary>
		/// Depends only on the element type, not on its offset or source.
		/// </summary>
		public int GetSizeInBytes()
		{
			return GetTypeSize( mType );
		}
		#endregion Methods

		#region Statics

		/** Gets the size in bytes of the given type. */
		public static int GetTypeSize( VertexElementType type )
		{
			return b.bq.getTypeSize( type );
		}

		/// <summary>
		/// Delegated to the native helper with the type passed unchanged.
		/// </summary>
		public static int GetTypeCount( VertexElementType type )
		{
			return b.bq.getTypeCount( type );
		}

		/// <summary>
		/// Delegated to the native helper with both arguments passed unchanged.
		/// </summary>
		public static VertexElementType MultiplyTypeCount( VertexElementType baseType, int count )
		{
			return b.bq.multiplyTypeCount( baseType, count );
		}

		public static VertexElementType GetBaseType( VertexElementType multiType )
		{
			return b.bq.getBaseType( multiType );
		}

		/// <summary>
		/// The colour is passed by ref straight to the native helper, and the 32-bit packed result
		/// is returned.
		/// </summary>
		public static uint ConvertColorValue( ref ColorValue color, VertexElementType destinationType )
		{
			return b.bq.convertColourValue( ref color, destinationType );
		}

		/// <summary>
		/// The parameter is a local copy, so passing it by ref below cannot change the caller's
		/// value.
		/// </summary>
		public static uint ConvertColorValue( ColorValue color, VertexElementType destinationType )
		{
			return ConvertColorValue( ref color, destinationType );
		}
		#endregion

		public override string ToString()
		{
			// Omits source and offset. Type may print as Float or Float1 when its value is 0.
			return string.Format( "Semantic: {0}; Type: {1}; Index: {2}", Semantic, Type, Index );
		}
	}
}
