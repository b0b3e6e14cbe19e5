/*
 * Wraps one native viewport in a managed Viewport object and mirrors its compositor chain, then
 * declares raw P/Invoke entry points into the OgreMain library for particle affectors, key frames,
 * animation tracks, vertex elements and vertex buffer bindings. A Viewport registers itself in
 * RendererWorld's table keyed by its native pointer and removes itself on Dispose. It keeps an
 * ordered list of CompositorInstance objects whose indices match the positions given to the native
 * compositor chain. AddCompositor and RemoveCompositor change the list and the native chain
 * together. Enabling is deferred: MarkCompositorsDirty sets a flag, and UpdateCompositors later
 * recreates missing native instances and applies each instance's enabled state.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Design;

using Engine.FileSystem;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Viewports manage the rendering of a single <see cref="Viewport"/> in a single <see cref="RenderTarget"/>.
	/// </summary>
	[LogicSystemBrowsable( true )]
	public sealed class Viewport : IDisposable
	{
		/// <summary>
		/// Native viewport handle passed to every interop call below and used as the key in
		/// RendererWorld.viewportByNativePointer; Dispose sets it to null, which makes a second
		/// Dispose skip all cleanup.
		/// </summary>
		internal unsafe OgreInterop2.ViewportInterop* nativeViewport;
		internal Camera camera;
		/// <summary>
		/// Owning render target; Dispose uses it to detach the native viewport and to drop this
		/// object from renderTarget.viewports, then clears it so ParentRenderTarget returns null.
		/// </summary>
		internal RenderTarget renderTarget;
		/// <summary>
		/// Order matters: an instance's index here is the position handed to the native
		/// addCompositor, both when it is added and when UpdateCompositors recreates it.
		/// </summary>
		internal List<CompositorInstance> compositors = new List<CompositorInstance>(); //this stored compositor chain is used for recreation
		/// <summary>
		/// A wrapper over the same compositors list rather than a copy, so CompositorInstances
		/// always reflects later adds and removes.
		/// </summary>
		private ReadOnlyCollection<CompositorInstance> compositorsReadOnly; //this is a read only version of the compositors list;
		/// <summary>
		/// Set by MarkCompositorsDirty; cleared only when UpdateCompositors gets past its zero-size
		/// check, so a viewport that has no pixel area stays dirty.
		/// </summary>
		internal bool compositorsDirty;

		/// <summary>
		/// Takes an already created native viewport; the managed object does not create one itself.
		/// </summary>
		internal unsafe Viewport( OgreInterop2.ViewportInterop* viewport )
		{
			compositorsReadOnly = new ReadOnlyCollection<CompositorInstance>( compositors );

			nativeViewport = viewport;
			// The entry added here is removed under the same key in Dispose, so it lasts exactly
			// as long as nativeViewport is non-null.
			RendererWorld.Instance.viewportByNativePointer.Add( (IntPtr)viewport, this );
		}

		public unsafe void Dispose()
		{
			// Cleanup runs only once; later calls find a null pointer and go straight to
			// SuppressFinalize.
			if( (IntPtr)nativeViewport != IntPtr.Zero )
			{
				if( RendererWorld.Instance == null )
				{
					// Disposing after the renderer world has shut down is logged as fatal, with
					// the current method name in the message.
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodInfo.GetCurrentMethod().Name );
				}

				// Compositors must go first, while nativeViewport is still valid, because
				// RemoveCompositor and removeCompositorChain both pass it to native code.
				RemoveAllCompositors();

				if( renderTarget != null )
				{
					// Detaches on the native side before the managed list is updated, so both
					// sides stop referring to this viewport in the same step.
					OgreInterop.RenderTargetInterop.removeViewport( (void*)renderTarget.mTarget, nativeViewport );
					renderTarget.viewports.Remove( this );
					renderTarget = null;
				}

				// Removal uses the pointer value as the key, so it has to happen before
				// nativeViewport is set to null.
				RendererWorld.Instance.viewportByNativePointer.Remove( (IntPtr)nativeViewport );

				nativeViewport = null;
			}

			GC.SuppressFinalize( this );
		}

		//Set's whether this viewport should clear it's 4buffers before rendering
		public unsafe void SetClearEveryFrame( bool clear, FrameBufferType buffers )
		{
			// The FrameBufferType flags are passed as a bitmask, so several buffers can be chosen
			// at once.
			OgreInterop2.ViewportInterop.setClearEveryFrame( nativeViewport, clear, (uint)buffers );
		}

		//Set's whether this viewport should clear it's 4buffers before rendering
		public void SetClearEveryFrame( bool clear )
		{
			// Convenience overload that clears colour and depth.
			SetClearEveryFrame( clear, FrameBufferType.Color | FrameBufferType.Depth );
		}

		//Checks if the buffer is cleared every frame
		public unsafe bool GetClearEveryFrame()
		{
			return OgreInterop2.ViewportInterop.getClearEveryFrame( nativeViewport );
		}

		//Gets the background colour of the buffer
		//Sets the background colour of the buffer
		public unsafe ColorValue BackgroundColor
		{
			// Dereferences the pointer returned by native code as a ColorValue, so the native
			// colour layout must match ColorValue field for field; the caller receives a copy.
			get { return *(ColorValue*)OgreInterop2.ViewportInterop.getBackgroundColour( nativeViewport ); }
			set { OgreInterop2.ViewportInterop.setBackgroundColour( nativeViewport, ref value ); }
		}

		//Sets the relative dimensions of the viewport
		public unsafe Rect Dimensions
		{
			// Relative dimensions, as opposed to DimensionsInPixels; native code fills the Rect
			// through the out parameter.
			get { Rect temp; OgreInterop2.ViewportInterop.getDimensions( nativeViewport, out temp ); return temp; }
			set { OgreInterop2.ViewportInterop.setDimensions( nativeViewport, ref value ); }
		}

		//Gets the dimensions of the viewport in pixels
		public unsafe Recti DimensionsInPixels
		{
			// Native code returns a position and a size, which are turned into corners: left 10,
			// top 20, width 640, height 480 gives Recti(10, 20, 650, 500).
			get { int left, top, width, height; OgreInterop2.ViewportInterop.getActualPositionAndSize( nativeViewport, out left, out top, out width, out height ); return new Recti( left, top, left + width, top + height ); }
		}

		//Gets the camera for the viewport
		public Camera ViewportCamera
		{
			get { return camera; }
		}

		// Add a compositor to this viewport. Position is optional. -1 means to add to the end, otherwise it is inserted at the position specified.
		public unsafe CompositorInstance AddCompositor( string name, int addPosition )
		{
			// An existing instance with the same compositor name is returned as is, even when
			// addPosition differs, so a name occurs at most once in the chain.
			CompositorInstance inst = GetCompositorInstance( name );
			if( inst != null )
				return inst; //already created

			//get pointer to compositor logic
			Compositor logic = CompositorManager.Instance.GetByName( name );
			// Names the CompositorManager does not know yield null, and no native work is done.
			if( logic == null )
				return null;

			// Skip compositors already found to be unsupported
			if( CompositorManager.Instance.compositorNameMap.ContainsKey( name ) )
				return null;

			// The native instance is created before the support check, so an unsupported
			// compositor is briefly added and then removed again below.
			OgreInterop.CompositorInstanceInterop* comp = (OgreInterop.CompositorInstanceInterop*)OgreInterop.CompositorManagerInterop.addCompositor( (void*)RendererWorld.NativeRoot, nativeViewport, name, addPosition );

			if( !logic.IsSupported() )
			{
				// The name is recorded in compositorNameMap, so any later AddCompositor with this
				// name returns null at the earlier check without any native calls.
				OgreInterop.CompositorManagerInterop.removeCompositor( (void*)RendererWorld.NativeRoot, nativeViewport, name );
				//failed to support compositor, add to the list
				CompositorManager.Instance.compositorNameMap.Add( name, name );
				return null;
			}

			// New instances start disabled on the native side; the real enabled state is applied
			// later by UpdateCompositors through SetRealEnabled.
			OgreInterop.CompositorManagerInterop.setCompositorEnabled( (void*)RendererWorld.NativeRoot, nativeViewport, name, false );

			//create instance from logic
			Type type = CompositorManager.Instance.GetInstanceType( name );
			// The instance type must have a parameterless constructor, public or not; if it has
			// none, GetConstructor returns null and the following Invoke throws.
			System.Reflection.ConstructorInfo t = type.GetConstructor( System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new Type[] { }, null );
			inst = (CompositorInstance)t.Invoke( null );

			// Binds the native instance, the compositor logic and this viewport before the
			// instance is put in the list.
			inst.Attach( comp, logic, this );

			// Inserts at the same index that was given to native code; List.Insert throws if
			// addPosition is greater than the current count or negative other than -1.
			if( addPosition != -1 )
				compositors.Insert( addPosition, inst );
			else
				compositors.Add( inst );

			//we're done!
			inst.InvokeCreate();

			// InvokeCreate has already run, so the caller receives a fully created instance.
			return inst;
		}

		//Add a compositor to this viewport. Position is optional. -1 means to add to the end, otherwise it is inserted at the position specified.
		public CompositorInstance AddCompositor( string name )
		{
			// -1 appends to the end of both the managed list and the native chain.
			return AddCompositor( name, -1 );
		}

		//Remove a compositor from this viewport
		public unsafe void RemoveCompositor( string name )
		{
			// Unknown names are ignored.
			CompositorInstance inst = GetCompositorInstance( name );
			if( inst == null ) return;

			//can't allow any listeners or pointers to this instance, or out of this scope after RemoveAt(), so make sure we..
			inst.Enabled = false;
			// Teardown order is: disable, raise destroy, dispose the managed instance, remove it
			// from the native chain, and finally remove it from the list.
			inst.InvokeDestroy();
			//release the instance
			inst.Dispose();

			// Removal is by name, so it relies on names being unique within the chain, which
			// AddCompositor enforces.
			OgreInterop.CompositorManagerInterop.removeCompositor( (void*)RendererWorld.NativeRoot, nativeViewport, name );

			//remove this compositor instance from the compositors list.
			compositors.Remove( inst );
			inst = null;

		}

		//Gets a specified compositor instance.
		public CompositorInstance GetCompositorInstance( string compositorName )
		{
			// Linear search by Compositor.Name; the first match wins, and a name that is not
			// present returns null.
			for( int i = 0; i < compositors.Count; i++ )
			{
				CompositorInstance inst = compositors[ i ];
				if( inst.Compositor.Name == compositorName )
				{
					return inst;
				}
			}
			return null;
		}

		public void SetCompositorEnabled( string name, bool value )
		{
			// Sets only the instance's Enabled property; unknown names are ignored, and the native
			// state follows in UpdateCompositors.
			CompositorInstance instance = GetCompositorInstance( name );
			if( instance != null )
			{
				instance.Enabled = value;
			}
		}

		//Removes all compositor instances.
		public unsafe void RemoveAllCompositors()
		{
			// Removes the head each time; because RemoveCompositor always removes that instance,
			// the count drops by one per pass and the loop ends.
			while( compositors.Count != 0 )
				RemoveCompositor( compositors[ 0 ].Compositor.Name );

			// Clears the native chain even when the managed list was already empty.
			OgreInterop.CompositorManagerInterop.removeCompositorChain( (void*)RendererWorld.NativeRoot, nativeViewport );
		}

		/// <summary>
		/// Read-only view of the ordered chain; callers must use AddCompositor and RemoveCompositor
		/// to change it.
		/// </summary>
		public IList<CompositorInstance> CompositorInstances
		{
			get { return compositorsReadOnly; }
		}

		public unsafe string RenderQueueInvocationSequenceName
		{
			// The name is read from a native string pointer through NativeBridge.ReadOutString and
			// written back as a managed string.
			get { return OgreInterop2.NativeBridge.ReadOutString( OgreInterop2.ViewportInterop.getRenderQueueInvocationSequenceName( nativeViewport ) ); }
			set { OgreInterop2.ViewportInterop.setRenderQueueInvocationSequenceName( nativeViewport, value ); }
		}

		public RenderTarget ParentRenderTarget
		{
			get { return renderTarget; }
		}

		public unsafe bool ShadowsEnabled
		{
			// Shadow toggle forwarded directly to native code, with no managed copy.
			get { return OgreInterop2.ViewportInterop.getShadowsEnabled( nativeViewport ); }
			set { OgreInterop2.ViewportInterop.setShadowsEnabled( nativeViewport, value ); }
		}

		internal unsafe void UpdateCompositors()
		{
			// Size is taken in pixels; if either width or height is zero or negative, the method
			// returns early and leaves compositorsDirty set, so a later call can try again.
			Recti rec = DimensionsInPixels;
			Vec2i vec = rec.Size;

			//deferred loading only works if dimension isn't 0
			if( vec.X <= 0 || DimensionsInPixels.Size.Y <= 0 )
			{
				return;
			}

			// Two passes: every instance is first switched off, then each is switched back on only
			// when both its Enabled flag and RendererWorld.Instance.ForceEnableCompositors are
			// true.
			if( compositors != null )
			{
				//first pass: we need to disable all instances
				foreach( CompositorInstance inst in compositors )
				{
					//disable all instances so they can get an update
					inst.SetRealEnabled( false );
				}

				//now reenable
				foreach( CompositorInstance inst in compositors )
				{
					// An instance whose native part has been released is recreated at its list
					// index; for example, the third instance in the list is re-added at position
					// 2.
					if( (IntPtr)inst.nativeInstance == IntPtr.Zero )
					{
						//trigger creation
						int addPosition = compositors.IndexOf( inst );
						inst.nativeInstance = (OgreInterop.CompositorInstanceInterop*)OgreInterop.CompositorManagerInterop.addCompositor( (void*)RendererWorld.NativeRoot, nativeViewport, inst.Compositor.Name, addPosition );

						// isAttached ensures the native listener is registered only once per
						// instance, even if the native instance is recreated several times.
						if( !inst.isAttached )
						{
							//listener is not registered yet
							OgreInterop.CompositorInstanceInterop.addListener( inst.nativeInstance, (void*)inst.nativeListener );
							inst.isAttached = true;
						}
					}

					//set state
					inst.SetRealEnabled( inst.Enabled && RendererWorld.Instance.ForceEnableCompositors );
				}
			}
			// Reached only after both passes, so the flag clears only when the compositors were
			// actually refreshed.
			compositorsDirty = false;
		}

		/// <summary>
		/// Same effect as MarkCompositorsDirty; the work happens on the next UpdateCompositors
		/// call.
		/// </summary>
		internal void InvalidateCompositors()
		{
			MarkCompositorsDirty();
		}

		internal void MarkCompositorsDirty()
		{
			// Only sets the flag; nothing native changes until UpdateCompositors runs.
			compositorsDirty = true;
		}

		public unsafe string MaterialScheme
		{
			// Read through a native string pointer; the setter passes the managed string to native
			// code.
			get { return OgreInterop2.NativeBridge.ReadOutString( OgreInterop2.ViewportInterop.getMaterialScheme( nativeViewport ) ); }
			set { OgreInterop2.ViewportInterop.setMaterialScheme( nativeViewport, value ); }
		}

		public unsafe int ZOrder
		{
			// Read-only here; the value comes from native code on each access.
			get { return OgreInterop2.ViewportInterop.getZOrder( nativeViewport ); }
		}
	}

}

namespace Interop
{
	using System;
	using System.Runtime.InteropServices;
	using Engine.FileSystem;
	using Engine.MathEx;
	using Engine.Renderer;

	/// <summary>
	/// Structural cast
	/// </summary>
	struct LinearForceAffectorNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreLinearForceAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castFromParticleAffector( void* native );

		/// <summary>
		/// Each accessor takes the native affector pointer first; the force application enum
		/// crosses the boundary as its underlying integer, so its values must match the native
		/// ones.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreLinearForceAffector_getForceApplication", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern Engine.Renderer.LinearForceAffector.ForceApplicationType getForceApplication( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreLinearForceAffector_setForceApplication", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setForceApplication( void* native, Engine.Renderer.LinearForceAffector.ForceApplicationType value );

		/// <summary>
		/// Vectors are copied out through out parameters and passed in by ref, so Vec3 must match
		/// the native vector layout.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreLinearForceAffector_getForceVector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void getForceVector( void* native, out Engine.MathEx.Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreLinearForceAffector_setForceVector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setForceVector( void* native, ref Engine.MathEx.Vec3 value );
	}
	/// <summary>
	/// Two Vec4 adjustment values, each with its own getter and setter, on the same native
	/// affector.
	/// </summary>
	struct ColourFaderAffector2Native
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castFromParticleAffector( void* native );

		/// <summary>
		/// Vec4 is filled by native code through the out parameter.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_getAdjust1", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void getAdjust1( void* native, out Engine.MathEx.Vec4 value );

		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_setAdjust1", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setAdjust1( void* native, ref Engine.MathEx.Vec4 value );

		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_getAdjust2", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void getAdjust2( void* native, out Engine.MathEx.Vec4 value );

		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector2_setAdjust2", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setAdjust2( void* native, ref Engine.MathEx.Vec4 value );
	}
	/// <summary>
	/// A single float adjustment, read and written by value.
	/// </summary>
	struct ScaleAffectorNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreScaleAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castFromParticleAffector( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreScaleAffector_getAdjust", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getAdjust( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreScaleAffector_setAdjust", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setAdjust( void* native, float value );
	}
	/// <summary>
	/// Randomness and scope are plain floats; keep velocity is a bool with explicit marshalling.
	/// </summary>
	struct DirectionRandomiserAffectorNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castFromParticleAffector( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_getRandomness", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getRandomness( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_setRandomness", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setRandomness( void* native, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_getScope", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getScope( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_setScope", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setScope( void* native, float value );

		/// <summary>
		/// The bool is marshalled as one byte (U1) rather than the default four-byte form, so the
		/// native return type must be one byte wide.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_getKeepVelocity", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		unsafe public static extern bool getKeepVelocity( void* native );

		/// <summary>
		/// Same one-byte bool marshalling for the argument.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_setKeepVelocity", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setKeepVelocity( void* native, [MarshalAs( UnmanagedType.U1 )] bool value );
	}
	/// <summary>
	/// The vertex buffer is exchanged as a raw pointer; no ownership is shown moving in either
	/// direction.
	/// </summary>
	struct VertexMorphKeyFrameNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreVertexMorphKeyFrame_castToKeyFrame", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castToKeyFrame( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexMorphKeyFrame_setVertexBuffer", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setVertexBuffer( void* native, void* buffer );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexMorphKeyFrame_getVertexBuffer", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* getVertexBuffer( void* native );
	}
	/// <summary>
	/// Getters return raw pointers to native values that the caller must read, while setters take
	/// managed values by ref.
	/// </summary>
	struct TransformKeyFrameNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_castToKeyFrame", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castToKeyFrame( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_getTranslate", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* getTranslate( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_setTranslate", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setTranslate( void* native, ref Engine.MathEx.Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_getRotation", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* getRotation( void* native );

		/// <summary>
		/// Rotation uses OgreInterop2.QuaternionData as its by-ref layout rather than a MathEx
		/// type.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_setRotation", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setRotation( void* native, ref OgreInterop2.QuaternionData value );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_getScale", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* getScale( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_setScale", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setScale( void* native, ref Engine.MathEx.Vec3 value );
	}
	/// <summary>
	/// A key frame created here is returned as a raw native pointer tied to the given time.
	/// </summary>
	struct VertexAnimationTrackNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_castToAnimationTrack", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castToAnimationTrack( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_getAnimationType", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern Engine.Renderer.VertexAnimationType getAnimationType( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_createVertexPoseKeyFrame", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* createVertexPoseKeyFrame( void* native, float time );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_createVertexMorphKeyFrame", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* createVertexMorphKeyFrame( void* native, float time );

		/// <summary>
		/// The index is a ushort, the same type getNumKeyFrames returns, so valid indices run from
		/// 0 up to that count minus one.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_getKeyFrame", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* getKeyFrame( void* native, ushort index );
	}

	/// <summary>
	/// Static helpers that need no native instance; they work only on VertexElementType values.
	/// </summary>
	struct VertexElementNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_getTypeSize", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getTypeSize( Engine.Renderer.VertexElementType type );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_getTypeCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getTypeCount( Engine.Renderer.VertexElementType type );

		/// <summary>
		/// Returns a derived element type built from the base type and a component count.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_multiplyTypeCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern Engine.Renderer.VertexElementType multiplyTypeCount( Engine.Renderer.VertexElementType type, int count );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_getBaseType", CallingConvention = CallingConvention.Cdecl )]
		public static extern Engine.Renderer.VertexElementType getBaseType( Engine.Renderer.VertexElementType type );

		/// <summary>
		/// The colour is passed by ref and packed into a uint in the format selected by the element
		/// type.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_convertColourValue", CallingConvention = CallingConvention.Cdecl )]
		public static extern uint convertColourValue( ref Engine.MathEx.ColorValue color, Engine.Renderer.VertexElementType type );
	}
	/// <summary>
	/// Buffers are addressed by an int binding index on a native binding object.
	/// </summary>
	struct VertexBufferBindingNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_setBinding", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setBinding( void* native, int index, void* buffer );

		/// <summary>
		/// One-byte bool return, as with the other U1 functions.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_isBufferBound", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		unsafe public static extern bool isBufferBound( void* native, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_unsetBinding", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void unsetBinding( void* native, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_unsetAllBindings", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void unsetAllBindings( void* native );

		/// <summary>
		/// Returns the raw buffer pointer bound at the index.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_getBuffer", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* getBuffer( void* native, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_getBufferCount", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern int getBufferCount( void* native );
	}
	// CASTING Functions and Methods inheriting g directly from StringInterface
	struct ParticleAffectorNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreParticleAffector_castToStringInterface", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castToStringInterface( void* native );

		/// <summary>
		/// The type is returned as a raw IntPtr, so the caller has to convert it into a string.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleAffector_getType", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern IntPtr getType( void* native );
	}

	// FULLY EXPOSED CLASS
	struct ColourFaderAffectorNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castFromParticleAffector( void* native );

		/// <summary>
		/// Single Vec4 adjustment, in contrast to the two-value variant above.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector_getAdjust", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void getAdjust( void* native, out Engine.MathEx.Vec4 value );

		[DllImport( "OgreMain", EntryPoint = "OgreColourFaderAffector_setAdjust", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setAdjust( void* native, ref Engine.MathEx.Vec4 value );
	}
	struct ColourInterpolatorAffectorNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castFromParticleAffector( void* native );

		/// <summary>
		/// Colour and time adjustments are indexed arrays on the native side; index ranges are not
		/// checked here.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_getColourAdjust", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void getColourAdjust( void* native, int index, out Engine.MathEx.ColorValue value );

		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_setColourAdjust", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setColourAdjust( void* native, int index, ref Engine.MathEx.ColorValue value );

		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_getTimeAdjust", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getTimeAdjust( void* native, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreColourInterpolatorAffector_setTimeAdjust", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setTimeAdjust( void* native, int index, float value );
	}
	/// <summary>
	/// Four float range bounds, start and end for both rotation speed and rotation, each with a
	/// getter and a setter.
	/// </summary>
	struct RotationAffectorNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castFromParticleAffector( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_getRotationSpeedRangeStart", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getRotationSpeedRangeStart( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_setRotationSpeedRangeStart", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setRotationSpeedRangeStart( void* native, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_getRotationSpeedRangeEnd", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getRotationSpeedRangeEnd( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_setRotationSpeedRangeEnd", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setRotationSpeedRangeEnd( void* native, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_getRotationRangeStart", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getRotationRangeStart( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_setRotationRangeStart", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setRotationRangeStart( void* native, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_getRotationRangeEnd", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getRotationRangeEnd( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_setRotationRangeEnd", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setRotationRangeEnd( void* native, float value );
	}
	/// <summary>
	/// The plane is given by a point and a normal, both Vec3 passed by out or by ref.
	/// </summary>
	struct DeflectorPlaneAffectorNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castFromParticleAffector( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_getPlanePoint", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void getPlanePoint( void* native, out Engine.MathEx.Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_setPlanePoint", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setPlanePoint( void* native, ref Engine.MathEx.Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_getPlaneNormal", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void getPlaneNormal( void* native, out Engine.MathEx.Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_setPlaneNormal", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setPlaneNormal( void* native, ref Engine.MathEx.Vec3 value );

		/// <summary>
		/// Bounce is a plain float.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_getBounce", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getBounce( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_setBounce", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void setBounce( void* native, float value );
	}
	/// <summary>
	/// The base key frame has only its time exposed; derived key frame types reach it through their
	/// castToKeyFrame functions.
	/// </summary>
	struct KeyFrameNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreKeyFrame_getTime", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern float getTime( void* native );
	}


	/// <summary>
	/// Pose references are keyed by an int pose index with a float influence.
	/// </summary>
	struct VertexPoseKeyFrameNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_castToKeyFrame", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void* castToKeyFrame( void* native );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_addPoseReference", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void addPoseReference( void* native, int poseIndex, float influence );

		/// <summary>
		/// Changes the influence of a reference by pose index.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_updatePoseReference", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void updatePoseReference( void* native, int poseIndex, float influence );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_removePoseReference", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void removePoseReference( void* native, int poseIndex );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_removeAllPoseReferences", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void removeAllPoseReferences( void* native );
	}
	struct AnimationTrackNative
	{

	////--------static-----------

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationTrack_getHandle", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern int getHandle( void* native );

		/// <summary>
		/// Forwards the optimise request on the native track; no result comes back.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAnimationTrack_optimise", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern void optimise( void* native );

		/// <summary>
		/// Count is a ushort, matching the index type used by getKeyFrame.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAnimationTrack_getNumKeyFrames", CallingConvention = CallingConvention.Cdecl )]
		unsafe public static extern ushort getNumKeyFrames( void* native );
	}
}
