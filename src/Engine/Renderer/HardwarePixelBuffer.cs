/*
 * Wraps a native pixel buffer and hands out render targets for its slices. It caches one
 * RenderTexture wrapper per slice, so repeated calls return the same object. Dispose first
 * detaches every cached wrapper with AssignNull, then deletes the native buffer and lets the base
 * clear its generic view. GetCurrentLock and BlitToMemory pass the native pointers straight
 * through.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Specialization of HardwareBuffer
	/// </summary>
	public sealed class HardwarePixelBuffer : HardwareBuffer
	{
		private unsafe OgreInterop.HardwarePixelBufferPtrNative* nativePointer;
		/// <summary>
		/// Created on the first GetRenderTarget call and set back to null in Dispose; the keys are
		/// slice numbers.
		/// </summary>
		Dictionary<int, RenderTexture> renderTargetByIndex;

		/////////////////////////////////////////

		internal unsafe HardwarePixelBuffer( OgreInterop.HardwarePixelBufferPtrNative* nativePointer )
			: base( (OgreInterop.HardwareBufferNative*)OgreInterop.HardwarePixelBufferPtrNative.castToHardwareBuffer( nativePointer ) )
		{
			this.nativePointer = nativePointer;
		}

		/////////////////////////////////////////

		public override unsafe void Dispose()
		{
			if( (IntPtr)nativePointer != IntPtr.Zero )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				if( renderTargetByIndex != null )
				{
					// Each cached wrapper gets AssignNull before the native buffer that produced
					// it is deleted below.
					foreach( RenderTexture renderTexture in renderTargetByIndex.Values )
						renderTexture.AssignNull();
					renderTargetByIndex.Clear();
					renderTargetByIndex = null;
				}

				OgreInterop.HardwarePixelBufferPtrNative.Delete( nativePointer );
				this.nativePointer = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Get a RenderTexture which can be rendered to.
		/// </summary>
		/// <remarks>
		/// This buffer must have been created with HBU_RENDERTARGET. One buffer can have multiple RenderTextures.
		/// Currently only for volume texture because all other types of textures don't support slice by design.
		/// The Z offset setting is not relevant here - it must be set on the RenderTexture.
		/// </remarks>
		/// <param name="slice"></param>
		public unsafe RenderTexture GetRenderTarget( int slice )
		{
			if( renderTargetByIndex == null )
				renderTargetByIndex = new Dictionary<int, RenderTexture>();
			RenderTexture texture;
			if( renderTargetByIndex.TryGetValue( slice, out texture ) )
				return texture;

			OgreInterop2.RenderTextureNative* nativeRenderTexture =
				(OgreInterop2.RenderTextureNative*)OgreInterop.HardwarePixelBufferPtrNative.getRenderTarget( nativePointer, slice );
			// A zero result is not cached, so a later call for the same slice asks the native
			// buffer again.
			if( (IntPtr)nativeRenderTexture == IntPtr.Zero )
				return null;
			texture = new RenderTexture( nativeRenderTexture );

			renderTargetByIndex.Add( slice, texture );

			return texture;
		}

		public RenderTexture GetRenderTarget()
		{
			// Uses slice 0, so it shares its cached wrapper with GetRenderTarget(0).
			return GetRenderTarget( 0 );
		}

		/// <summary>
		/// Returns the current lock of the buffer.
		/// </summary>
		public unsafe PixelBox GetCurrentLock()
		{
			// Builds a new PixelBox wrapper around the native current-lock box on every call.
			return new PixelBox( (OgreInterop.PixelBoxNative*)OgreInterop.HardwarePixelBufferPtrNative.getCurrentLock( nativePointer ) );
		}

		public unsafe void BlitToMemory( PixelBox destination )
		{
			OgreInterop.HardwarePixelBufferPtrNative.blitToMemory( nativePointer, destination.nativeBox );
		}
	}
}
