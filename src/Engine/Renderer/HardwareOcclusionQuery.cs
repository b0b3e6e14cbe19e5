/*
 * Drives one native occlusion query through its life. BeginOcclusionQuery and EndOcclusionQuery
 * bracket the draw calls being measured, IsStillOutstanding polls without waiting, and
 * PullOcclusionQuery waits for the fragment count and returns it. The query is destroyed through
 * the render system of the current renderer world, so it must be disposed before that world shuts
 * down.
 */
using System;

namespace Engine.Renderer
{
	/// <summary>
	/// Wraps a hardware occlusion query.
	/// </summary>
	public sealed class HardwareOcclusionQuery : IDisposable
	{
		/// <summary>
		/// Null after Dispose; the query methods pass it to native code without checking it.
		/// </summary>
		private unsafe OgreInterop.OcclusionQueryNative* nativePointer;

		//

		internal unsafe HardwareOcclusionQuery( OgreInterop.OcclusionQueryNative* nativePointer )
		{
			this.nativePointer = nativePointer;
		}

		public unsafe void Dispose()
		{
			if( (IntPtr)nativePointer != IntPtr.Zero )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// Destruction goes through the render system rather than the query itself, using
				// the same world pointer that the other wrappers rely on.
				OgreInterop.RenderSystemNative.destroyHardwareOcclusionQuery( RendererWorld.NativeRoot, nativePointer );
				this.nativePointer = null;
			}

			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Start an occlusion query.
		/// </summary>
		public unsafe void BeginOcclusionQuery()
		{
			OgreInterop.OcclusionQueryNative.beginOcclusionQuery( nativePointer );
		}

		/// <summary>
		/// End the current occlusion query.
		/// <para>
		/// This method stops the occlusion query, but doesn't get the query result.
		/// You must call PullOcclusionQuery() to get the result,
		/// or call IsStillOutstanding() to check if the result is avaiable.
		/// </para>
		/// </summary>
		public unsafe void EndOcclusionQuery()
		{
			OgreInterop.OcclusionQueryNative.endOcclusionQuery( nativePointer );
		}

		/// <summary>
		/// Pause until we get the completion of the occlusion query.
		/// </summary>
		/// <returns>True if query succeeded, false otherwise (try getting the total fragment count for this query)</returns>
		public unsafe bool PullOcclusionQuery( out uint numOfFragments )
		{
			numOfFragments = 0;
			return OgreInterop.OcclusionQueryNative.pullOcclusionQuery( nativePointer, out numOfFragments );
		}

		/// <summary>
		/// Return false if the GPU have not retrived the query pixel count, else return true;
		/// </summary>
		/// <returns>true if query outstanding</returns>
		public unsafe bool IsStillOutstanding()
		{
			return OgreInterop.OcclusionQueryNative.isStillOutstanding( nativePointer );
		}
	}
}
