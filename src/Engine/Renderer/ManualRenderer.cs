/*
 * Keeps one process-wide instance that owns two dynamic, write-only vertex buffers of
 * position-only vertices, one holding 18 vertices and one holding 255. Initialize creates the
 * instance and its buffers, Shutdown disposes them and clears the instance, and Instance returns
 * whatever is current, so it is null before Initialize and again after Shutdown.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// This class provides a way to render manual geometry easily.
	/// </summary>
	public sealed class ManualRenderer
	{
		const int vertices18_number = 18;
		const int vertices255_number = 255;

		static ManualRenderer instance;

		VertexData vd18;
		VertexData vd255;

		public ManualRenderer()
		{
		}

		internal static void Initialize()
		{
			// Initialize may run only once between shutdowns; a second call without Shutdown in
			// between trips this assertion.
			Trace.Assert( instance == null );

			instance = new ManualRenderer();
			instance.CreateBuffers();
		}

		internal static void Shutdown()
		{
			// Calling Shutdown before Initialize, or twice in a row, does nothing.
			if( instance != null )
			{
				instance.FreeBuffers();
				instance = null;
			}
		}

		public static ManualRenderer Instance
		{
			get { return instance; }
		}

		void CreateBuffers()
		{
			vd18 = CreateVertexData( vertices18_number );
			vd255 = CreateVertexData( vertices255_number );
		}

		void FreeBuffers()
		{
			// Each buffer is disposed and set to null on its own, so one that is still null is
			// skipped.
			if( vd18 != null )
			{
				vd18.Dispose();
				vd18 = null;
			}
			if( vd255 != null )
			{
				vd255.Dispose();
				vd255 = null;
			}
		}

		VertexData CreateVertexData( int capacity )
		{
			VertexData vd = new VertexData();
			VertexDeclaration decl = vd.VertexDeclaration;
			// A single Float3 position element at offset 0 of source 0 gives a vertex size of
			// three floats, 12 bytes, which sizes the buffer created next.
			decl.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position );

			HardwareVertexBuffer vbuf = HardwareBufferManager.Instance.CreateVertexBuffer(
				decl.GetVertexSizeInBytes( 0 ), capacity, HardwareBuffer.Usage.DynamicWriteOnly );

			vd.VertexBufferBinding.SetBinding( 0, vbuf, true );
			// The buffer has room for capacity vertices, but none are counted as in use yet.
			vd.VertexCount = 0;
			return vd;
		}

		/// <summary>
		/// Begin rendering.
		/// </summary>
		public void BeginRender( Mat4 viewMatrix, Mat4 projectionMatrix )
		{
			Trace.Assert( false );
		}

		/// <summary>
		/// Render vertex buffer.
		/// </summary>
		public void RenderVertexBuffer( List<Vec3> vertices, bool colorWrite, bool depthTest, bool depthWrite )
		{
			Trace.Assert( false );
		}

		/// <summary>
		/// End rendering.
		/// </summary>
		public void EndRender()
		{
			Trace.Assert( false );
		}
	}
}
