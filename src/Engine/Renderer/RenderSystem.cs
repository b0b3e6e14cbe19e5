/*
 * Wraps the native render system in one managed object. The internal constructor builds a native
 * listener with two callback delegates and registers it on RendererWorld.root, and Dispose2
 * unregisters and deletes it. After construction, Initialize2 must run once: it snapshots the
 * capabilities and computes the GPU, API and shader model flags, which the query methods only
 * return. Native events arrive through static callbacks that find the object through the static
 * instance field. They raise the device and render target pre-update events. Most other members
 * forward straight to OgreRoot calls on RendererWorld.root without caching; only the MRT format
 * list is cached, so identical requests can be skipped.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Engine.FileSystem;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents RenderSystem events.
	/// </summary>
	public enum RenderSystemEvents
	{
		/// <summary>
		/// A new device has been created.
		/// </summary>
		DeviceCreated,
		/// <summary>
		/// A device has been destroyed. (Before creating a new device)
		/// </summary>
		DeviceDestroyed,
		/// <summary>
		/// Device has been lost and cannot be recovered.
		/// </summary>
		DeviceLost,
		/// <summary>
		/// Device has been restored.
		/// </summary>
		DeviceRestored,
	}

	/// <summary>
	/// Provides unified interface with Ogre rendering system.
	/// </summary>
	public sealed class RenderSystem
	{
		/// <summary>
		/// Set by the constructor and cleared by Dispose2. The static callbacks and the Instance
		/// property read it, so only the most recently constructed RenderSystem is reachable
		/// through it.
		/// </summary>
		static RenderSystem instance;

		/// <summary>
		/// Filled once in Initialize2 and null until then, so Capabilities and
		/// IsDepthShadowmapSupported need Initialize2 to have run.
		/// </summary>
		RenderSystemCapabilities capabilities;

		unsafe RenderSystemNative* native;
		/// <summary>
		/// The delegates are kept in fields because native code holds function pointers made from
		/// them. Without these references the garbage collector could reclaim the delegates while
		/// native code still calls them.
		/// </summary>
		RenderSystemNative.eventOccurredDelegate eventOccurred;
		RenderSystemNative.renderTargetPreUpdateDelegate renderTargetPreUpdate;

		//

		internal unsafe RenderSystem()
		{
			instance = this;

			// Assigned before New, so the delegate instances handed to native are the same ones
			// these fields keep alive.
			eventOccurred = EventOccurredCallback;
			renderTargetPreUpdate = RenderTargetPreUpdateCallback;
			native = (RenderSystemNative*)RenderSystemNative.New( eventOccurred, renderTargetPreUpdate );

			// The listener is registered only after the native object exists, so the root never
			// sees a null listener.
			OgreRoot.addListener( RendererWorld.root, native );
		}

		internal unsafe void Dispose2()
		{
			// A null instance means Dispose2 already ran, so a second call only suppresses
			// finalization.
			if( instance != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

				// The listener is removed from the root before the native object is deleted, so
				// the root cannot call back into freed memory.
				OgreRoot.removeListener( RendererWorld.root, native );
				RenderSystemNative.Delete( native );

				// Clearing both fields makes later calls skip this block.
				native = null;
				instance = null;
			}

			GC.SuppressFinalize( this );
		}

		public static RenderSystem Instance
		{
			get { return instance; }
		}

		public unsafe string Name
		{
			get { return OgreNativeWrapper.GetString( OgreRoot.getName( RendererWorld.root ) ); }
		}

		/// <summary>
		/// The root packs the color into a 32-bit value. The ref overload avoids copying the
		/// struct, and the by-value overload forwards to it.
		/// </summary>
		public unsafe uint ConvertColorValue( ref ColorValue color )
		{
			uint dest;
			OgreRoot.convertColourValue( RendererWorld.root, ref color, out dest );
			return dest;
		}
		public uint ConvertColorValue( ColorValue color )
		{
			return ConvertColorValue( ref color );
		}

		/// <summary>
		/// These GPU and API fields are written only by Initialize2 and keep their defaults (null,
		/// the default enum value, false) until it runs.
		/// </summary>
		string gpuDescription;
		GPUCodeNames gpuCodeName;
		bool gpuIsGeForce;
		bool gpuIsRadeon;
		bool gpuIsIntel;
		bool isDirect3D;
		bool isOpenGL;
		bool isOpenGLES;
		bool isNULL;
		bool hasShaderModel3;

		public string GPUDescription
		{
			get { return gpuDescription; }
		}

		public GPUCodeNames GPUCodeName
		{
			get { return gpuCodeName; }
		}

		public bool GPUIsGeForce()
		{
			return gpuIsGeForce;
		}

		public bool GPUIsRadeon()
		{
			return gpuIsRadeon;
		}

		public bool GPUIsIntel()
		{
			return gpuIsIntel;
		}

		public bool IsDirect3D()
		{
			return isDirect3D;
		}

		public bool IsOpenGL()
		{
			return isOpenGL;
		}

		public bool IsOpenGLES()
		{
			return isOpenGLES;
		}

		public bool IsNULLRenderingSystem()
		{
			return isNULL;
		}

		public bool HasShaderModel3()
		{
			return hasShaderModel3;
		}

		/// <summary>
		/// True only when all three hold: Shader Model 3 as computed in Initialize2, 2D Float32R
		/// textures usable as render targets, and hardware render-to-texture. Reads through
		/// Instance rather than this.
		/// </summary>
		public bool IsDepthShadowmapSupported()
		{
			return ( Instance.HasShaderModel3() && TextureManager.Instance.IsEquivalentFormatSupported(
				Texture.Type.Type2D, PixelFormat.Float32R, Texture.Usage.RenderTarget ) && 
				Instance.Capabilities.HardwareRenderToTexture );
		}

		public RenderSystemCapabilities Capabilities
		{
			get { return capabilities; }
		}

		/// <summary>
		/// Thin pass-throughs to the root for the shader version limits and the Direct3D FPU
		/// preserve flag; nothing is cached here.
		/// </summary>
		internal unsafe RendererWorld.MaxPixelShadersVersions renderSystem_getMaxPixelShaders()
		{
			return OgreRoot.getMaxPixelShaders( RendererWorld.root );
		}
		internal unsafe void renderSystem_setMaxPixelShaders( RendererWorld.MaxPixelShadersVersions value )
		{
			OgreRoot.setMaxPixelShaders( RendererWorld.root, value );
		}

		internal unsafe RendererWorld.MaxVertexShadersVersions renderSystem_getMaxVertexShaders()
		{
			return OgreRoot.getMaxVertexShaders( RendererWorld.root );
		}
		internal unsafe void renderSystem_setMaxVertexShaders( RendererWorld.MaxVertexShadersVersions value )
		{
			OgreRoot.setMaxVertexShaders( RendererWorld.root, value );
		}

		internal unsafe bool renderSystem_getDirect3DFPUPreserve()
		{
			return OgreRoot.getDirect3DFPUPreserve( RendererWorld.root );
		}
		internal unsafe void renderSystem_setDirect3DFPUPreserve( bool value )
		{
			OgreRoot.setDirect3DFPUPreserve( RendererWorld.root, value );
		}

		/// <summary>
		/// Cached copy of the last formats sent to native, starting empty, so
		/// SetAdditionalMRTFormats can skip identical requests.
		/// </summary>
		PixelFormat[] additionalMRTFormats = new PixelFormat[ 0 ];

		/// <summary>
		/// Element-wise comparison: a length difference or any differing element gives false, and
		/// two empty arrays compare equal.
		/// </summary>
		unsafe bool CompareMRTFormats( PixelFormat[] left, PixelFormat[] right )
		{
			if( left.Length != right.Length )
				return false;
			for( int n = 0; n < left.Length; n++ )
				if( left[ n ] != right[ n ] )
					return false;
			return true;
		}

		/// <summary>
		/// Sets additional pixel formats for multi-render targets.
		/// </summary>
		/// <param name="formats">Array of pixel formats.</param>
		public unsafe void SetAdditionalMRTFormats( PixelFormat[] formats )
		{
			// formats must not be null, because its Length is read here. Example: a cached
			// {Float32R} and a new {Float32R} array compare equal, so nothing reaches native.
			if( CompareMRTFormats( additionalMRTFormats, formats ) )
				return;
			// A clone is cached so that later changes to the caller's array do not alter what the
			// next comparison sees.
			additionalMRTFormats = (PixelFormat[])formats.Clone();

			// The array is pinned only for the native call, which receives the element count and a
			// pointer to the first element.
			fixed( PixelFormat* formatsPtr = formats )
			{
				OgreRoot.setAdditionalMRTFormats( RendererWorld.root, formats.Length, formatsPtr );
			}
		}

		/// <summary>
		/// Gets the current pixel formats for multi-render targets.
		/// </summary>
		public PixelFormat[] AdditionalMRTFormats
		{
			get { return additionalMRTFormats; }
		}

		public unsafe Viewport GetActiveViewport()
		{
			Viewport viewport;
			// Returns null when native has no active viewport, or when that pointer has no managed
			// wrapper in RendererWorld's viewports map.
			Ogre.Viewport* ogreViewport = (Ogre.Viewport*)OgreRoot._getViewport( RendererWorld.root );
			if( ogreViewport == null )
				return null;
			if( !RendererWorld.Instance.viewports.TryGetValue( (IntPtr)ogreViewport, out viewport ) )
				return null;
			return viewport;
		}

		/// <summary>
		/// buffers is passed to native as an int flag set. The shorter overloads default depth to
		/// 1.0, stencil to 0 and color to black.
		/// </summary>
		public unsafe void ClearFrameBuffer( FrameBufferType buffers, ColorValue color, float depth, ushort stencil )
		{
			OgreRoot.clearFrameBuffer( RendererWorld.root, (int)buffers, ref color, depth, stencil );
		}
		public void ClearFrameBuffer( FrameBufferType buffers, ColorValue color, float depth )
		{
			ClearFrameBuffer( buffers, color, depth, 0 );
		}
		public void ClearFrameBuffer( FrameBufferType buffers, ColorValue color )
		{
			ClearFrameBuffer( buffers, color, 1.0f, 0 );
		}
		public void ClearFrameBuffer( FrameBufferType buffers )
		{
			ClearFrameBuffer( buffers, new ColorValue( 0, 0, 0 ), 1.0f, 0 );
		}

		/// <summary>
		/// RenderSystemEvent is raised only from EventOccurredCallback, so it carries only
		/// DeviceLost or DeviceRestored.
		/// </summary>
		public delegate void RenderSystemEventDelegate( RenderSystemEvents name );
		public event RenderSystemEventDelegate RenderSystemEvent;

		public delegate void RenderTargetPreUpdateEventDelegate( RenderTarget renderTarget );
		public event RenderTargetPreUpdateEventDelegate RenderTargetPreUpdate;

		/// <summary>
		/// Reports lost if either the root's lost flag or the cooperative level test says so. The
		/// second check runs only when the first is false.
		/// </summary>
		public unsafe bool IsDeviceLost()
		{
			if( OgreRoot.isDeviceLost( RendererWorld.root ) )
				return true;

			if( IsDeviceLostByTestCooperativeLevel() )
				return true;

			return false;
		}

		public unsafe bool IsDeviceLostByTestCooperativeLevel()
		{
			return OgreRoot.isDeviceLostByTestCooperativeLevel( RendererWorld.root );
		}

		/// <summary>
		/// Returns the root's result. The DeviceRestored event does not come from here; it arrives
		/// through EventOccurredCallback.
		/// </summary>
		public unsafe bool RestoreDeviceAfterLost()
		{
			return OgreRoot.restoreDeviceAfterLost( RendererWorld.root );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void SetScissorTest( RectI rectangle )
		{
			// The rectangle edges are passed in left, top, right, bottom order, with the enable
			// flag set.
			OgreRoot.setScissorTest( RendererWorld.root, true, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void ResetScissorTest()
		{
			OgreRoot.setScissorTest( RendererWorld.root, false, 0, 0, 800, 600 );
		}

		/// <summary>
		/// Static because native calls it through the delegate, and it reaches the object through
		/// Instance. Nothing is mapped unless someone has subscribed. Only DeviceLost and
		/// DeviceRestored map to events; any other name is logged through Log.Fatal and no event is
		/// raised.
		/// </summary>
		static void EventOccurredCallback( string name )
		{
			if( Instance.RenderSystemEvent != null )
			{
				RenderSystemEvents eventName;
				switch( name )
				{
				case "DeviceLost":
					eventName = RenderSystemEvents.DeviceLost;
					break;
				case "DeviceRestored":
					eventName = RenderSystemEvents.DeviceRestored;
					break;

				default:
					Log.Fatal( "RenderSystem: Unknown render system event \"{0}\".", name );
					return;
				}

				Instance.RenderSystemEvent( eventName );
			}
		}

		/// <summary>
		/// Maps the native target pointer to its managed RenderTarget through RendererWorld's
		/// renderTargets map. Unknown pointers are dropped without a message, and the event fires
		/// only when it has subscribers.
		/// </summary>
		static unsafe void RenderTargetPreUpdateCallback( void* target )
		{
			RenderTarget t;
			if( !RendererWorld.Instance.renderTargets.TryGetValue( (IntPtr)target, out t ) )
				return;

			if( Instance.RenderTargetPreUpdate != null )
				Instance.RenderTargetPreUpdate( t );
		}

		/////////////////////////////////////////

		unsafe HardwareOcclusionQuery CreateHardwareOcclusionQueryInternal()
		{
			// A null native query yields null instead of a wrapper.
			Ogre.HardwareOcclusionQuery* q = (Ogre.HardwareOcclusionQuery*)OgreRoot.createHardwareOcclusionQuery( RendererWorld.root );
			if( q == null )
				return null;
			return new HardwareOcclusionQuery( q );
		}

		///////////////////////////////////////////

		internal unsafe void Initialize2()
		{
			// Capabilities are read once here, so later native changes are not reflected in the
			// managed copy.
			capabilities = new RenderSystemCapabilities( (Ogre.RenderSystemCapabilities*)OgreRoot.getCapabilities( RendererWorld.root ) );

			gpuDescription = OgreNativeWrapper.GetString( OgreRoot.getGPUDescription( RendererWorld.root ) );
			gpuCodeName = OgreRoot.getGPUCodeName( RendererWorld.root, gpuDescription );

			// The GPU family flags test the enum text of the code name, not the description. A
			// code name whose text contains GeForce sets gpuIsGeForce.
			gpuIsGeForce = gpuCodeName.ToString().Contains( "GeForce" );
			gpuIsRadeon = gpuCodeName.ToString().Contains( "Radeon" );
			gpuIsIntel = gpuCodeName.ToString().Contains( "Intel" );
			Log.InvisibleInfo( "Renderer: GPU description: " + gpuDescription );
			Log.InvisibleInfo( "Renderer: GPU codename: " + gpuCodeName.ToString() );

			// The API flags test substrings of Name. A name containing OpenGL ES also contains
			// OpenGL, so it is excluded from isOpenGL and sets only isOpenGLES.
			isDirect3D = Name.Contains( "Direct3D" );
			isOpenGL = Name.Contains( "OpenGL" ) && !Name.Contains( "OpenGL ES" );
			isOpenGLES = Name.Contains( "OpenGL ES" );
			isNULL = Name.Contains( "NULL" );

			GpuProgramManager gpuProgramManager = GpuProgramManager.Instance;
			// For Shader Model 3, Direct3D needs both ps_3_0 and vs_3_0, and OpenGL ES is always
			// taken as true. Every other back end, the NULL one included, needs arbvp1, arbfp1 and
			// at least 512 vertex program instructions. Example: an OpenGL device with both ARB
			// syntaxes but 256 instructions gets false.
			if( IsDirect3D() )
			{
				hasShaderModel3 = gpuProgramManager.IsSyntaxSupported( "ps_3_0" ) &&
					gpuProgramManager.IsSyntaxSupported( "vs_3_0" );
			}
			else if( IsOpenGLES() )
			{
				hasShaderModel3 = true;
			}
			else
			{
				hasShaderModel3 = gpuProgramManager.IsSyntaxSupported( "arbvp1" ) &&
					gpuProgramManager.IsSyntaxSupported( "arbfp1" ) &&
					Capabilities.MaxVertexProgramInstructions >= 512;
			}
			Log.InvisibleInfo( "Renderer: Shader Model 3.0: " + ( hasShaderModel3 ? "yes" : "no" ) );
		}

		/// <summary>
		/// This method unbinds the bound GPU programs.
		/// </summary>
		internal unsafe void Unbind()
		{
			OgreRoot.unbindGpuPrograms( RendererWorld.root );
		}

		/// <summary>
		/// Static, and it does not use RendererWorld.root. It preloads the two native libraries in
		/// this order, then forwards the vendor and depth flag to native.
		/// </summary>
		public static void _ForceSetInitParametersForShaderCacheCompiler( GPUVendors vendor, bool depthTexture24 )
		{
			NativeLibraryManager.PreLoadLibrary( "NativeMemoryManager" );
			NativeLibraryManager.PreLoadLibrary( "OgreMain" );

			OgreRoot.forceSetInitParametersForShaderCacheCompiler( vendor, depthTexture24 );
		}

		/// <summary>
		/// The instancing settings live only in native, so every get and set goes to the root.
		/// </summary>
		public unsafe bool AllowHardwareInstancing
		{
			get { return OgreRoot.getAllowHardwareInstancing( RendererWorld.root ); }
			set { OgreRoot.setAllowHardwareInstancing( RendererWorld.root, value ); }
		}

		public unsafe int HardwareInstancingMaxObjectCountInBatch
		{
			get { return OgreRoot.getHardwareInstancingMaxObjectCountInBatch( RendererWorld.root ); }
			set { OgreRoot.setHardwareInstancingMaxObjectCountInBatch( RendererWorld.root, value ); }
		}

		public unsafe int HardwareInstancingMaxObjectVertexCount
		{
			get { return OgreRoot.getHardwareInstancingMaxObjectVertexCount( RendererWorld.root ); }
			set { OgreRoot.setHardwareInstancingMaxObjectVertexCount( RendererWorld.root, value ); }
		}

		/// <summary>
		/// Forwards an arbitrary message and raw pointer to the root. The meaning of both, and of
		/// the result, is set by the native side.
		/// </summary>
		public unsafe bool CallCustomMethod( string message, IntPtr param )
		{
			return OgreRoot.callCustomMethod( RendererWorld.root, message, param );
		}
	}
}
