/*
 * The base of RenderWindow and RenderTexture. A subclass hands the native render-target pointer to
 * _Initialize, which registers the target in RendererWorld's map so native callbacks find it.
 * Viewports added here are kept in viewports; Release disposes them, takes the target out of the
 * map and forgets the pointer. The scissor settings are read by the scene manager before each
 * viewport of this target renders.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using RenderTargetInterop = OgreInterop.RenderTargetInterop;

namespace Engine.Renderer
{
	/// <summary>
	/// A canvas which can receive the results of a rendering operation.
	/// </summary>
	public abstract class RenderTarget
	{
		internal unsafe RenderTargetInterop* mTarget;
		internal List<Viewport> viewports = new List<Viewport>();

		internal bool useScissorTest;
		internal Recti scissorRectangle;

		/////////////////////////////////////////

		internal unsafe void _Initialize( RenderTargetInterop* target )
		{
			mTarget = target;
			RendererWorld.Instance.renderTargetByNativePointer.Add( (IntPtr)target, this );
		}

		internal virtual unsafe void Release()
		{
			if( mTarget != null )
			{
				//Viewport.Dispose takes each viewport out of the list
				foreach( Viewport viewport in viewports.ToArray() )
					viewport.Dispose();
				viewports.Clear();

				//after Shutdown the map is gone with the world
				if( RendererWorld.Instance != null )
					RendererWorld.Instance.renderTargetByNativePointer.Remove( (IntPtr)mTarget );
				mTarget = null;
			}
		}

		/// <summary>
		/// Adds a viewport to the rendering target.
		/// </summary>
		/// <param name="camera">The camera from which the viewport contents will be rendered.</param>
		/// <param name="zOrder">The relative order of the viewport with others on the target (allows overlapping viewports i.e. picture-in-picture). Higher ZOrders are on top of lower ones.</param>
		/// <returns>The new viewport.</returns>
		public unsafe Viewport AddViewport( Camera camera, int zOrder )
		{
			OgreInterop2.ViewportInterop* nativeViewport = (OgreInterop2.ViewportInterop*)RenderTargetInterop.addViewport(
				mTarget, camera.nativeCamera, zOrder );
			if( nativeViewport == null )
				return null;

			Viewport viewport = new Viewport( nativeViewport );
			viewport.camera = camera;
			viewport.renderTarget = this;
			viewports.Add( viewport );
			return viewport;
		}

		/// <summary>
		/// Adds a viewport to the rendering target with ZOrder 0.
		/// </summary>
		public Viewport AddViewport( Camera camera )
		{
			return AddViewport( camera, 0 );
		}

		/// <summary>
		/// Adds a listener to this target; its events are raised for this target from then on.
		/// </summary>
		public unsafe void AddListener( RenderTargetListener listener )
		{
			RenderTargetInterop.addListener( mTarget, listener.nativeListener );
		}

		public unsafe void RemoveListener( RenderTargetListener listener )
		{
			RenderTargetInterop.removeListener( mTarget, listener.nativeListener );
		}

		/// <summary>
		/// Whether the scissor test is on while the viewports of this target render.
		/// </summary>
		public bool UseScissorTest
		{
			get { return useScissorTest; }
			set { useScissorTest = value; }
		}

		/// <summary>
		/// The scissor rectangle in pixels (left, top, right, bottom) used when
		/// <see cref="UseScissorTest"/> is on.
		/// </summary>
		public Recti ScissorRectangle
		{
			get { return scissorRectangle; }
			set { scissorRectangle = value; }
		}
	}
}
