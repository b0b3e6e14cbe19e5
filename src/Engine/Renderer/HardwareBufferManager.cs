/*
 * Process-wide factory that asks the native renderer world for index buffers, vertex buffers and
 * vertex declarations, and wraps each result in its managed class. CreateInstance must run before
 * Instance returns anything, and it asserts that no instance exists yet; DestroyInstance only
 * drops the reference. Every creation call passes RendererWorld.NativeRoot, so the
 * renderer world must be set up before any buffer is made. The caller owns each returned buffer
 * wrapper and frees the native object by disposing it.
 */
using System;
using System.Diagnostics;
using Engine.MathEx;

namespace Engine.Renderer
{
	public sealed class HardwareBufferManager
	{
		private static HardwareBufferManager instance;

		//

		private HardwareBufferManager()
		{
		}

		internal static void CreateInstance()
		{
			Trace.Assert( instance == null );
			instance = new HardwareBufferManager();
		}

		internal static void DestroyInstance()
		{
			instance = null;
		}

		public static HardwareBufferManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Creates a new index buffer which can be dedicated bound to the rendering pipeline
		/// </summary>
		/// <param name="type">Type of indexes, either 16- or 32-bit</param>
		/// <param name="indexCount">The number of indexes in the buffer</param>
		/// <param name="usage">Usage type - see HardwareBuffer::Usage for more information</param>
		///  <param name="useShadowBuffer">If set to true, the buffer will be created with a 
		///  system memory shadow buffer, which is useful if you intend to use this buffer with
		///  a MeshManager, since it will automatically stream buffers in and out of 
		///  hardware severely affecting performance. 
		///  The disadvantage is that you get less upload bandwidth on some cards.</param>
		public unsafe HardwareIndexBuffer CreateIndexBuffer(
			HardwareIndexBuffer.IndexType type, int indexCount, HardwareBuffer.Usage usage, bool useShadowBuffer )
		{
			// The native call's untyped result is cast to the index buffer handle, which the
			// HardwareIndexBuffer constructor in turn casts to the base buffer view.
			OgreInterop2.HardwareIndexBufferHandle* nativeIndexBuffer =
				(OgreInterop2.HardwareIndexBufferHandle*)OgreInterop.HardwareBufferManagerNative.createIndexBuffer(
				RendererWorld.NativeRoot, type, indexCount, usage, useShadowBuffer );

			return new HardwareIndexBuffer( nativeIndexBuffer );
		}

		public HardwareIndexBuffer CreateIndexBuffer( HardwareIndexBuffer.IndexType type, int indexCount,
			HardwareBuffer.Usage usage )
		{
			// Shorthand that creates the buffer without a system-memory shadow copy.
			return CreateIndexBuffer( type, indexCount, usage, false );
		}

		/////////////////////////////////////////

		/// <summary>
		/// Creates a new hardware vertex buffer
		/// </summary>
		/// <param name="vertexSize">The size of one vertex in the buffer, in bytes.</param>
		/// <param name="vertexCount">The number of vertices the buffer will hold</param>
		/// <param name="usage">Usage options</param>
		/// <param name="useShadowBuffer">If set to true, the buffer will be created with a 
		///  system memory shadow buffer, which is useful if you intend to use this buffer with
		///  a MeshManager, since it will automatically stream buffers in and out of 
		///  hardware severely affecting performance. 
		///  The disadvantage is that you get less upload bandwidth on some cards.</param>
		public unsafe HardwareVertexBuffer CreateVertexBuffer( int vertexSize, int vertexCount,
			HardwareBuffer.Usage usage, bool useShadowBuffer )
		{
			OgreInterop.HardwareVertexBufferPtrNative* nativeVertexBuffer =
				(OgreInterop.HardwareVertexBufferPtrNative*)OgreInterop.HardwareBufferManagerNative.createVertexBuffer(
				RendererWorld.NativeRoot, vertexSize, vertexCount, usage, useShadowBuffer );

			// A zero native pointer means creation failed; callers get null and must check for it
			// before use.
			if( (IntPtr)nativeVertexBuffer == IntPtr.Zero )
				return null;

			return new HardwareVertexBuffer( nativeVertexBuffer );
		}

		public HardwareVertexBuffer CreateVertexBuffer( int vertexSize, int vertexCount, HardwareBuffer.Usage usage )
		{
			// Shorthand with useShadowBuffer set to false.
			return CreateVertexBuffer( vertexSize, vertexCount, usage, false );
		}

		/////////////////////////////////////////

		/// <summary>
		/// Create a new vertex declaration, a set of elements describing the contents on one vertex buffer
		/// </summary>
		public unsafe VertexDeclaration CreateVertexDeclaration()
		{
			Interop.VertexDeclarationInterop* nativeVertexDeclaration =
				(Interop.VertexDeclarationInterop*)OgreInterop.HardwareBufferManagerNative.createVertexDeclaration(
				RendererWorld.NativeRoot );

			// The wrapper keeps the native declaration pointer, and DestroyVertexDeclaration later
			// hands that pointer back to the native manager.
			return new VertexDeclaration( nativeVertexDeclaration );
		}

		/// <summary>
		/// Destroy a vertex declaration.
		/// </summary>
		public unsafe void DestroyVertexDeclaration( VertexDeclaration declaration )
		{
			// Frees the native declaration through the same world that created it. This method
			// leaves the wrapper's nativeHandle as it is, so the wrapper must not be used after
			// this call.
			OgreInterop.HardwareBufferManagerNative.destroyVertexDeclaration( RendererWorld.NativeRoot, declaration.nativeHandle );
		}

		/////////////////////////////////////////
	}
}
