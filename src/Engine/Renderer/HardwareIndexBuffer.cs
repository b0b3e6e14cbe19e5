/*
 * Index-buffer wrapper that keeps two pointers to one native object. The base class gets the
 * generic buffer view from castToHardwareBuffer, and NativeIndexBuffer keeps the typed handle used
 * for the index queries. Dispose deletes the native object through the typed handle, then lets the
 * base clear its view.
 */
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Specialisation of HardwareBuffer for an index buffer.
	/// </summary>
	/// <remarks>
	///     Note that because the meaning of index buffer contents is fixed by nature, unlike vertex buffers,
	///     we can create a subclass of HardwareBuffer to deal with the specifics of the data format.
	///     In this case the subclass is really just a way to wrap the generics with type-safe methods e.g.
	///     a getVertex(), an Index is presumed to be index based rather than
	///     byte based like a HardwareBuffer in terms of the 'start'
	///     and 'count' parameters. Also, since only 2-byte and 4-byte indexes are supported, 
	///     we can not only assume that the 'index' methods work with, we can also ignore the locking parameters
	///     and format arguments since this can only be configured one way.
	///     Subclasses of HardwareVertexBuffer are used for other content types.t
	/// </remarks>
	public sealed class HardwareIndexBuffer : HardwareBuffer
	{
		/// <summary>
		/// Typed handle that owns the native buffer; it is null after Dispose, which makes a second
		/// Dispose do nothing here.
		/// </summary>
		internal unsafe OgreInterop2.HardwareIndexBufferHandle* NativeIndexBuffer;

		/////////////////////////////////////////

		internal unsafe HardwareIndexBuffer( OgreInterop2.HardwareIndexBufferHandle* nativePointer )
			: base( (OgreInterop.HardwareBufferNative*)OgreInterop2.HardwareIndexBufferHandle.castToHardwareBuffer( nativePointer ) )
		{
			this.NativeIndexBuffer = nativePointer;
		}

		/////////////////////////////////////////

		public override unsafe void Dispose()
		{
			if( (IntPtr)NativeIndexBuffer != IntPtr.Zero )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// Deleting here, before base.Dispose, frees the buffer once; the base only clears
				// its own copy of the pointer.
				OgreInterop2.HardwareIndexBufferHandle.Delete( NativeIndexBuffer );
				this.NativeIndexBuffer = null;
			}

			base.Dispose();
		}

		/////////////////////////////////////////

		public enum IndexType : int
		{
			/// <summary>
			/// Zero selects 16-bit indexes and one selects 32-bit; the same enum is passed to the
			/// native create call and read back by Type.
			/// </summary>
			_16Bit,
			_32Bit,
		}

		public unsafe IndexType Type
		{
			get { return (IndexType)OgreInterop2.HardwareIndexBufferHandle.getType( NativeIndexBuffer ); }
		}

		public unsafe int IndexCount
		{
			get { return OgreInterop2.HardwareIndexBufferHandle.getNumIndexes( NativeIndexBuffer ); }
		}

		public unsafe int IndexSizeInBytes
		{
			get { return OgreInterop2.HardwareIndexBufferHandle.getIndexSize( NativeIndexBuffer ); }
		}
	}
}
