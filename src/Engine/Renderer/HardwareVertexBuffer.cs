/*
 * Vertex-buffer wrapper built the same way as HardwareIndexBuffer. The base class receives the
 * generic view from castToHardwareBuffer, and NativeVertexBuffer keeps the typed pointer that owns
 * the native object. The two properties read the vertex count and the vertex size through that
 * typed pointer. Dispose deletes through the typed pointer and then calls the base, which only
 * clears its copy.
 */
using System;

namespace Engine.Renderer
{
	/// <summary>
	/// Specialisation of HardwareBuffer for a vertex buffer.
	/// </summary>
	///  <remarks>
	///  This specialisation has no extra methods, it simply binds the interpretation
	///  of the content as stated in the class notes of HardwareBuffer.
	///  If you wish to write data in a structured way, you're recommended to
	///  create a specific additional class which uses one of these as a backing,
	///  using the data in a structured way and invoking the lock / readData / writeData / unlock
	///  methods of this class (See 'HardwareVertexBuffer.xxxx' for examples).
	///  </remarks>
	public sealed class HardwareVertexBuffer : HardwareBuffer
	{
		/// <summary>
		/// Typed pointer that owns the native buffer; it is null once Dispose has run.
		/// </summary>
		internal unsafe OgreInterop.HardwareVertexBufferPtrNative* NativeVertexBuffer;

		/////////////////////////////////////////

		internal unsafe HardwareVertexBuffer( OgreInterop.HardwareVertexBufferPtrNative* nativePointer )
			: base( (OgreInterop.HardwareBufferNative*)OgreInterop.HardwareVertexBufferPtrNative.castToHardwareBuffer( nativePointer ) )
		{
			this.NativeVertexBuffer = nativePointer;
		}

		/////////////////////////////////////////

		public override unsafe void Dispose()
		{
			if( (IntPtr)NativeVertexBuffer != IntPtr.Zero )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// The only place the native vertex buffer is deleted; base.Dispose below does not
				// delete it again.
				OgreInterop.HardwareVertexBufferPtrNative.Delete( NativeVertexBuffer );
				this.NativeVertexBuffer = null;
			}

			base.Dispose();
		}

		/////////////////////////////////////////

		public unsafe int VertexCount
		{
			get { return OgreInterop.HardwareVertexBufferPtrNative.getNumVertices( NativeVertexBuffer ); }
		}

		public unsafe int VertexSizeInBytes
		{
			get { return OgreInterop.HardwareVertexBufferPtrNative.getVertexSize( NativeVertexBuffer ); }
		}
	}
}
