/*
 * Wraps a native viewport on a render target and manages its compositor chain, kept in a managed
 * list whose order matches the native chain. Each viewport is registered in RendererWorld's
 * native-to-managed map on construction. Dispose removes that entry, tears down all compositors
 * and detaches the viewport from its parent render target. AddCompositor places a new compositor
 * by priority, builds its managed instance by reflection and leaves it disabled. __Update later
 * re-creates any missing native instances and enables those marked enabled when the world forces
 * compositors on. NotifyChanged and SetToBeUpdated only set the toBeUpdated flag, which __Update
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Flags stating which buffers should be cleared when doing clear operations
	/// on a viewport.
	/// </summary>
	[LogicSystemBrowsable( true )]
	public enum FrameBufferType
	{
		/// <summary>
		/// Each flag is a distinct bit so they can be combined; for example, Color | Depth is 3,
		/// and the mask reaches native code as a uint.
		/// </summary>
		Color = ( int )( 1 << 0 ),
		Depth = ( int )( 1 << 1 ),
		Stencil = ( int )( 1 << 2 )
	}

	/// <summary>
	/// An abstraction of a viewport, i.e. a rendering region on a render target.
	/// </summary>
	/// <remarks>
	/// Viewport in Ogre takes into account multiple
	/// render surfaces. You can have multiple cameras attached to a window 
	/// or a texture. Viewports represent a partial or entire area on the target
	/// through which the scene should be rendered using a camera.
	/// 
	/// This class also abstracts the process of clearing the render surface.
	/// The target could be made up of multiple surfaces (e.g. in DirectX you
	/// can have the colour buffer, a depth buffer, a stencil etc), and this
	/// class abstracts that away, by clearing the render targets specified in the
	/// 'buffers' mask by calling <see cref="RenderTarget.Update"/>.
	/// </remarks>
	[LogicSystemBrowsable(true)]
	public sealed class Viewport : IDisposable
	{
		unsafe internal C.CF* __native;
		/// <summary>
		/// The order matches the native chain positions, and __Update uses each instance's index
		/// here as its native position.
		/// </summary>
		internal List<CompositorInstance> _compositorInstances = new List<CompositorInstance>();
		internal Camera _viewportCamera;
		internal RenderTarget _parentRenderTarget;
		/// <summary>
		/// Read-only view over the same list, created once in the constructor, so callers see
		/// changes live but cannot edit the list.
		/// </summary>
		ReadOnlyCollection<CompositorInstance> _compositorInstances_RO;
		bool _disposed;

		/// <summary>
		/// Set by NotifyChanged and SetToBeUpdated, and cleared at the end of a completed __Update.
		/// </summary>
		internal bool toBeUpdated = false;

		internal unsafe Viewport( C.CF* __native )
		{
			_compositorInstances_RO = new ReadOnlyCollection<CompositorInstance>( _compositorInstances );
			this.__native = __native;
			// Registered under its native pointer; Dispose removes the entry with the same key.
			RendererWorld.Instance.nativeToManaged.Add( ( System.IntPtr )__native, this );
		}

		public unsafe void Dispose()
		{
			if( __native != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );

				// Compositors are removed first, while the native viewport still exists, because
				// each removal calls into this viewport's native chain.
				RemoveAllCompositors();

				if( _parentRenderTarget != null )
				{
					// Detaches from both the native render target and the target's managed
					// viewport list, so the parent holds no reference to this viewport.
					C.CU.removeViewport( ( void* )_parentRenderTarget.__native, __native );
					_parentRenderTarget._viewports.Remove( this );
					_parentRenderTarget = null;
				}

				RendererWorld.Instance.nativeToManaged.Remove( ( System.IntPtr )__native );
				__native = null;
			}

			System.GC.SuppressFinalize( this );
			// Set even when the native pointer was already null.
			_disposed = true;
		}

		public bool IsDisposed()
		{
			return _disposed;
		}

		public unsafe void SetClearEveryFrame( bool clear, FrameBufferType buffers )
		{
			C.CF.setClearEveryFrame( ( void* )__native, clear, ( uint )buffers );
		}

		public void SetClearEveryFrame( bool clear )
		{
			// By default clears colour and depth (mask 3) but not stencil.
			SetClearEveryFrame( clear, FrameBufferType.Color | FrameBufferType.Depth );
		}

		public unsafe bool GetClearEveryFrame()
		{
			return C.CF.getClearEveryFrame( ( void* )__native );
		}

		public unsafe ColorValue BackgroundColor
		{
			// Copies the colour out of the native memory at read time, so changing the returned
			// value does not affect the viewport.
			get { return *( ColorValue* )C.CF.getBackgroundColour( ( void* )__native ); }
			set { C.CF.setBackgroundColour( ( void* )__native, ref value ); }
		}

		public unsafe Rect Dimensions
		{
			get
			{
				Rect v;
				C.CF.getDimensions( ( void* )__native, out v );
				return v;
			}
			set { C.CF.setDimensions( ( void* )__native, ref value ); }
		}

		public unsafe RectI DimensionsInPixels
		{
			get
			{
				int left, top, width, height;
				C.CF.getActualPositionAndSize( ( void* )__native, out left, out top, out width, out height );
				// Converts width and height into right and bottom edges; for example, left 10, top
				// 20, width 640 and height 480 give RectI(10, 20, 650, 500).
				return new RectI( left, top, left + width, top + height );
			}
		}

		public Camera ViewportCamera
		{
			get { return _viewportCamera; }
		}

		public unsafe CompositorInstance AddCompositor( string name, int addPosition )
		{
			//no need the second adding
			CompositorInstance c = GetCompositorInstance( name );
			// If an instance with this name already exists, it is returned as is and addPosition
			// is ignored.
			if( c != null )
				return c;

			Compositor compositor = CompositorManager.Instance.GetByName( name );
			if( compositor == null )
				return null;

			// Names that failed the support check before are refused without calling native code
			// again.
			if( CompositorManager.Instance._failedCompositors.ContainsKey( name ) )
				return null;

			//position matter
			int realPos = addPosition;
			// With addPosition -1, the new compositor goes after every instance of equal or lower
			// priority. Scanning back from the end, the loop stops at the last instance whose
			// priority is not above the new one. For example, with priorities 1, 5, 5, 9, a new 5
			// gets position 3 (before the 9), a new 10 leaves realPos at -1 and is appended, and a
			// new 0 gets position 0.
			if( realPos == -1 && _compositorInstances.Count != 0 )
			{
				int lastPos;
				for( lastPos = _compositorInstances.Count - 1; lastPos >= 0; lastPos-- )
				{
					if( compositor.Priority >= _compositorInstances[lastPos].Compositor.Priority )
						break;
				}
				int firstPos = lastPos + 1;

				if( firstPos < _compositorInstances.Count )
					realPos = firstPos;
			}

			// The native instance is added before the support check. If the compositor is not
			// supported, the native instance is removed again, its name is recorded in
			// _failedCompositors and null is returned.
			C.CT* tempInstance = ( C.CT* )C.CX.addCompositor( ( void* )RendererWorld.NativePtr, ( void* )__native, name, realPos );

			if( !compositor.IsSupported() )
			{
				C.CX.removeCompositor( ( void* )RendererWorld.NativePtr, ( void* )__native, name );
				CompositorManager.Instance._failedCompositors.Add( name, name );
				return null;
			}

			// The compositor starts disabled natively; __Update enables it later.
			C.CX.setCompositorEnabled( ( void* )RendererWorld.NativePtr, ( void* )__native, name, false );

			//create CompositorInstance
			Type type = CompositorManager.Instance._GetCompositorInstanceType( name );
			// The instance type comes from CompositorManager and needs a parameterless
			// constructor, public or not. Without one, ci is null and the Invoke call throws
			// NullReferenceException.
			ConstructorInfo ci = type.GetConstructor( BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public,
				null, new Type[ 0 ], null );
			c = ( CompositorInstance )ci.Invoke( null );

			c._Init( tempInstance, compositor, this );
			// Uses the same position as the native insert, so the managed and native chains keep
			// the same order.
			if( realPos != -1 )
				_compositorInstances.Insert( realPos, c );
			else
				_compositorInstances.Add( c );

			c.Events();

			return c;
		}

		public CompositorInstance AddCompositor( string name )
		{
			return AddCompositor( name, -1 );
		}

		public unsafe void RemoveCompositor( string name )
		{
			CompositorInstance temp = GetCompositorInstance( name );
			if( temp == null )
				return;

			// The instance is disabled and its resources released before the native chain entry is
			// removed.
			temp.Enabled = false;
			temp.DestroyInternalResources();
			temp._Deinit();

			//remove from list
			C.CX.removeCompositor( ( void* )RendererWorld.NativePtr, ( void* )__native, name );
			_compositorInstances.Remove( temp );
			temp = null;
		}

		public CompositorInstance GetCompositorInstance( string compositorName )
		{
			for( int i = 0; i < _compositorInstances.Count; i++ )
			{
				CompositorInstance instance = _compositorInstances[ i ];
				if( instance.Compositor.Name == compositorName )
					return instance;
			}

			return null;
		}

		public void SetCompositorEnabled( string name, bool value )
		{
			CompositorInstance instance = GetCompositorInstance( name );
			if( instance != null )
				instance.Enabled = value;
		}

		public unsafe void RemoveAllCompositors()
		{
			// Removes the head by name until the list is empty, then drops the whole native chain.
			while( _compositorInstances.Count != 0 )
				RemoveCompositor( _compositorInstances[ 0 ].Compositor.Name );

			C.CX.removeCompositorChain( ( void* )RendererWorld.NativePtr, ( void* )__native );
		}

		/// <summary>
		/// Returns active compositor chain for this viewport.
		/// May be empty if compositors aren't used.
		/// </summary>
		public IList<CompositorInstance> CompositorInstances
		{
			get { return _compositorInstances_RO; }
		}

		public unsafe string RenderQueueInvocationSequenceName
		{
			get { return Common.FromNativeUtility.toString( C.CF.getRenderQueueInvocationSequenceName( ( void* )__native ) ); }
			set { C.CF.setRenderQueueInvocationSequenceName( ( void* )__native, value ); }
		}

		public RenderTarget ParentRenderTarget
		{
			get { return _parentRenderTarget; }
		}

		public unsafe bool ShadowsEnabled
		{
			get { return C.CF.getShadowsEnabled( ( void* )__native ); }
			set { C.CF.setShadowsEnabled( ( void* )__native, value ); }
		}

		internal unsafe void __Update()
		{
			// A viewport with zero width or height skips the update and leaves toBeUpdated set.
			if( DimensionsInPixels.Size.X <= 0 || DimensionsInPixels.Size.Y <= 0 )
				return;

			// Every instance is disabled first, so none is enabled until the whole chain has been
			// re-created.
			foreach( CompositorInstance c in _compositorInstances )
				c.EnableInternal( false );

			//update compositor chain
			int position;
			foreach( CompositorInstance c in _compositorInstances )
			{
				// An instance whose native pointer is null is re-added at its list index. The
				// eventsAdded flag ensures its listener is attached only once per instance.
				if( c.Native == null )
				{
					position = _compositorInstances.IndexOf( c );
					c.Native = ( C.CT* )C.CX.addCompositor( ( void* )RendererWorld.NativePtr, ( void* )__native, c.Compositor.Name, position );
					if( !c.eventsAdded )
					{
						C.CT.addListener( ( void* )c.Native, ( void* )c.nativeEventListener );
						c.eventsAdded = true;
					}
				}

				// A compositor runs only when its instance is enabled and RendererWorld forces
				// compositors on; otherwise it stays disabled.
				if( c.Enabled && RendererWorld.Instance.ForceEnableCompositors )
					c.EnableInternal( true );
				else
					c.EnableInternal( false );
			}

			toBeUpdated = false;
		}

		internal void NotifyChanged()
		{
			SetToBeUpdated();
		}

		internal void SetToBeUpdated()
		{
			toBeUpdated = true;
		}

		public unsafe string MaterialScheme
		{
			get { return Common.FromNativeUtility.toString( C.CF.getMaterialScheme( ( void* )__native ) ); }
			set { C.CF.setMaterialScheme( ( void* )__native, value ); }
		}

		public unsafe int ZOrder
		{
			// Exposed read-only; this class provides no setter.
			get { return C.CF.getZOrder( ( void* )__native ); }
		}
	}
}
