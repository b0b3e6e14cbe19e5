/*
 * Wraps the native render system behind RendererWorld.NativeRoot as a single managed object, and
 * almost every member passes its call straight to RenderSystemNative with that world pointer. The
 * constructor stores itself in the static instance and registers a native listener. That
 * listener's two callbacks turn native device events and render-target pre-update calls into the
 * managed RenderSystemEvent and RenderTargetPreUpdate events. Release unregisters and deletes the
 * listener. InitializeCapabilities must run once the native device exists: it takes the
 * capabilities snapshot, the GPU description and code name, and works out the vendor, API and
 * shader-model flags that the query methods later return.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Engine.MathEx;
using Engine;
using Engine.FileSystem;
using Engine.Utils;
using RenderSystemNative = OgreInterop.RenderSystemNative;
using RenderSystemCapabilitiesInterop = OgreInterop.RenderSystemCapabilitiesInterop;
using OcclusionQueryNative = OgreInterop.OcclusionQueryNative;
using NativeBridge = OgreInterop2.NativeBridge;
using ViewportInterop = OgreInterop2.ViewportInterop;
using RenderSystemListenerNative = OgreNative.Misc.RenderSystemListenerNative;

namespace Engine.Renderer
{
	public sealed class RenderSystem
	{
		/// <summary>
		/// Set by the constructor and cleared by Release. The static native callbacks reach the
		/// managed object only through this field.
		/// </summary>
		static RenderSystem instance;

		//

		string dllFileName;
		RenderSystemCapabilities capabilities;
		string gpuDescription;
		GPUCodeNames gpuCodeName;

		/// <summary>
		/// Native listener created in the constructor and registered with the world. It is owned
		/// here and deleted in Release.
		/// </summary>
		unsafe RenderSystemListenerNative* nativeDllMap;

		/// <summary>
		/// These delegates are kept in fields so they stay reachable while native code holds
		/// function pointers made from them. A delegate collected by the garbage collector would
		/// leave the native listener calling into freed code.
		/// </summary>
		RenderSystemListenerNative.eventOccurredDelegate renderSystemEvent;
		RenderSystemListenerNative.renderTargetPreUpdateDelegate renderTargetPreUpdateEvent;
		/// <summary>
		/// Starts empty, so the first SetAdditionalMRTFormats call with a non-empty array always
		/// reaches native code, while an empty array is skipped as unchanged.
		/// </summary>
		PixelFormat[] additionalMRTFormats = new PixelFormat[] { };

		bool gpuIsGeForce;
		bool gpuIsRadeon;
		bool gpuIsIntel;
		bool isDirect3D;
		bool isOpenGL;
		bool hasShaderModel2;
		bool hasShaderModel3;

		/////////////////////////////////////////

		internal unsafe RenderSystem( string dllFileName )
		{
			// Assigned before the listener is registered, so the static callbacks can already find
			// Instance if native code calls them right away.
			instance = this;

			this.dllFileName = dllFileName;

			renderSystemEvent = OnRenderSystemEvent;
			renderTargetPreUpdateEvent = OnRenderTargetPreUpdateEvent;

			nativeDllMap = (RenderSystemListenerNative*)RenderSystemListenerNative.New( renderSystemEvent, renderTargetPreUpdateEvent );

			RenderSystemNative.addListener( (void*)RendererWorld.NativeRoot, (void*)nativeDllMap );
		}

		internal unsafe void Release()
		{
			// The instance check makes a second Release do nothing apart from SuppressFinalize.
			if( instance != null )
			{
				// Logs fatally when the renderer world is already gone, because the removal below
				// still passes RendererWorld.NativeRoot to native code.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// The listener is removed from the world before it is deleted, so native code
				// never calls into a listener that has been freed.
				RenderSystemNative.removeListener( (void*)RendererWorld.NativeRoot, (void*)nativeDllMap );
				RenderSystemListenerNative.Delete( (void*)nativeDllMap );
				nativeDllMap = null;

				instance = null;
			}

			GC.SuppressFinalize( this );
		}

		//

		public static RenderSystem Instance
		{
			get { return instance; }
		}

		//

		public unsafe string Name
		{
			// Read from native code on every access. InitializeCapabilities tests this text to set
			// the Direct3D and OpenGL flags.
			get { return NativeBridge.ReadOutString( RenderSystemNative.getName( (void*)RendererWorld.NativeRoot ) ); }
		}

		public string DllFileName
		{
			get { return dllFileName; }
		}

		//

		/// <summary>
		/// Convert color value.
		/// </summary>
		/// <param name="color">Specifies color.</param>
		/// <returns>Converted color value.</returns>
		public unsafe uint ConvertColorValue( ref ColorValue color )
		{
			uint result;
			// Native code writes the packed 32-bit form of color into result.
			RenderSystemNative.convertColourValue( (void*)RendererWorld.NativeRoot, ref color, out result );
			return result;
		}

		/// <summary>
		/// Takes the color by value for callers that have no variable to pass by reference; the ref
		/// overload does the work.
		/// </summary>
		public uint ConvertColorValue( ColorValue color )
		{
			return ConvertColorValue( ref color );
		}

		//

		public string GPUDescription
		{
			// Filled by InitializeCapabilities; it is null until that call.
			get { return gpuDescription; }
		}

		public GPUCodeNames GPUCodeName
		{
			get { return gpuCodeName; }
		}

		/// <summary>
		/// The vendor, API and shader-model flags below are cached by InitializeCapabilities and
		/// stay false before it runs.
		/// </summary>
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

		public bool HasShaderModel2()
		{
			return hasShaderModel2;
		}

		public bool HasShaderModel3()
		{
			return hasShaderModel3;
		}

		public bool IsDepthShadowmapSupported()
		{
			// Needs shader model 2 and the Float32R format (or what TextureManager treats as
			// equivalent) usable as a 2D render target. It reads the static Instance rather than
			// this.
			return Instance.HasShaderModel2() && 
				TextureManager.Instance.IsEquivalentFormatSupported( Texture.Type.Type2D, PixelFormat.Float32R, Texture.Usage.RenderTarget );
		}

		/// <summary>
		/// Gets a current rendering capabilities.
		/// </summary>
		public RenderSystemCapabilities Capabilities
		{
			get { return capabilities; }
		}

		/// <summary>
		/// These three properties read and write native state on every access; nothing is cached on
		/// the managed side.
		/// </summary>
		internal unsafe RendererWorld.MaxPixelShadersVersions MaxPixelShaders
		{
			get { return RenderSystemNative.getMaxPixelShaders( (void*)RendererWorld.NativeRoot ); }
			set { RenderSystemNative.setMaxPixelShaders( (void*)RendererWorld.NativeRoot, value ); }
		}

		internal unsafe RendererWorld.MaxVertexShadersVersions MaxVertexShaders
		{
			get { return RenderSystemNative.getMaxVertexShaders( (void*)RendererWorld.NativeRoot ); }
			set { RenderSystemNative.setMaxVertexShaders( (void*)RendererWorld.NativeRoot, value ); }
		}
		internal unsafe bool Direct3DFPUPreserve
		{
			get { return RenderSystemNative.getDirect3DFPUPreserve( (void*)RendererWorld.NativeRoot ); }
			set { RenderSystemNative.setDirect3DFPUPreserve( (void*)RendererWorld.NativeRoot, value ); }
		}

		/// <summary>
		/// Equal only when the lengths match and every element matches at the same index. Both
		/// arrays must be non-null, because Length is read on each.
		/// </summary>
		bool CompareMRTFormats( PixelFormat[] format1, PixelFormat[] format2 )
		{
			if( format1.Length != format2.Length )
				return false;

			for( int n = 0; n < format1.Length; n++ )
			{
				if( format1[ n ] != format2[ n ] )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Setup the desired MultiRenderTarget requests (by pixelFormat).
		/// </summary>
		/// <remarks>
		/// Setup the desired MultiRenderTarget requests (by pixelFormat).
		/// If these format are supported with the current render system + hardware, new textures will be created, 
		/// as well as surfaces (for every face in target's faceCount) that are bound (as colour surfaces) to a 
		/// render MultiRenderTarget that these new textures have.  
		/// </remarks>
		public unsafe void SetAdditionalMRTFormats( PixelFormat[] formats )
		{
			// Skips the native call when the requested formats equal the stored ones element by
			// element; formats must not be null.
			if( CompareMRTFormats( additionalMRTFormats, formats ) )
				return;
			// A clone is stored, so later changes to the caller's array cannot make the stored
			// copy disagree with what native code received. The caller's array is pinned only for
			// the duration of the call.
			additionalMRTFormats = (PixelFormat[])formats.Clone();
			fixed( PixelFormat* pFormats = formats )
				RenderSystemNative.setAdditionalMRTFormats( (void*)RendererWorld.NativeRoot, formats.Length, (void*)pFormats );
		}

		/// <summary>
		/// Returns the stored array itself, not a copy. SetAdditionalMRTFormats compares new
		/// requests against its contents.
		/// </summary>
		public PixelFormat[] AdditionalMRTFormats
		{
			get { return additionalMRTFormats; }
		}

		//

		/// <summary>
		/// Will return an active viewport.
		/// </summary>
		/// <returns>Viewport thas is active.</returns>
		public unsafe Viewport GetActiveViewport()
		{
			// Returns null when native code has no active viewport, or when that pointer has no
			// entry in RendererWorld's viewport map.
			ViewportInterop* nativeViewport = (ViewportInterop*)RenderSystemNative._getViewport( (void*)RendererWorld.NativeRoot );
			if( nativeViewport == null )
				return null;
			Viewport viewport;
			if( !RendererWorld.Instance.viewportByNativePointer.TryGetValue( (IntPtr)nativeViewport, out viewport ) )
				return null;
			return viewport;
		}

		//

		/// <summary>
        /// Defines a call to clear one or more frame buffers.
        /// </summary>
		/// <param name="buffers">Combination of one or more FrameBufferType members identifying the buffer to be cleared.</param>
		/// <param name="color">Clear color for color buffer</param>
		/// <param name="depth">The value to clear all depth buffer</param>
		/// <param name="stencil">The value to clear stencil buffer</param>
		public unsafe void ClearFrameBuffer( FrameBufferType buffers, ColorValue color, float depth, ushort stencil )
		{
			// buffers is passed as the int value of the FrameBufferType flag combination.
			RenderSystemNative.clearFrameBuffer( (void*)RendererWorld.NativeRoot, (int)buffers, ref color, depth, stencil );
		}

		public void ClearFrameBuffer( FrameBufferType buffers, ColorValue color, float depth )
		{
			ClearFrameBuffer( buffers, color, depth, 0 );
		}

		/// <summary>
		/// The shorter overloads clear depth to 1 and stencil to 0, and the shortest one also
		/// clears color to black.
		/// </summary>
		public void ClearFrameBuffer( FrameBufferType buffers, ColorValue color )
		{
			ClearFrameBuffer( buffers, color, 1, 0 );
		}

		public void ClearFrameBuffer( FrameBufferType buffers )
		{
			ClearFrameBuffer( buffers, new ColorValue( 0, 0, 0 ), 1, 0 );
		}

		//

		public delegate void RenderSystemEventDelegate( RenderSystemEvents name );
		RenderSystemEventDelegate renderSystemEventDelegate;
		public event RenderSystemEventDelegate RenderSystemEvent
		{
			// Synchronized accessors lock on this instance while combining delegates, so
			// concurrent subscriptions do not lose each other.
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { renderSystemEventDelegate += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { renderSystemEventDelegate -= value; }
		}

		//

		public delegate void RenderTargetPreUpdateEventDelegate( RenderTarget renderTarget );
		RenderTargetPreUpdateEventDelegate renderTargetPreUpdateEventDelegate;
		public event RenderTargetPreUpdateEventDelegate RenderTargetPreUpdate
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { renderTargetPreUpdateEventDelegate += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { renderTargetPreUpdateEventDelegate -= value; }
		}

		//

		public unsafe bool IsDeviceLost()
		{
			// Checks the native lost flag first and then the cooperative-level test, so a lost
			// device reported by either check returns true.
			if( RenderSystemNative.isDeviceLost( (void*)RendererWorld.NativeRoot ) )
				return true;
			if( IsDeviceLostByTestCooperativeLevel() )
				return true;
			return false;
		}

		public unsafe bool IsDeviceLostByTestCooperativeLevel()
		{
			return RenderSystemNative.isDeviceLostByTestCooperativeLevel( (void*)RendererWorld.NativeRoot );
		}

		public unsafe bool RestoreDeviceAfterLost()
		{
			return RenderSystemNative.restoreDeviceAfterLost( (void*)RendererWorld.NativeRoot );
		}

		//

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void SetScissorTest( Recti rectangle )
		{
			// Switches the scissor test on, with the rectangle passed as left, top, right, bottom.
			RenderSystemNative.setScissorTest( (void*)RendererWorld.NativeRoot, true, rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void ResetScissorTest()
		{
			RenderSystemNative.setScissorTest( (void*)RendererWorld.NativeRoot, false, 0, 0, 800, 600 );
		}

		/// <summary>
		/// Closes the GPU profile event (a marker for graphics debuggers) that native rendering opened.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void EndProfileEvent()
		{
			RenderSystemNative.endProfileEvent( (void*)RendererWorld.NativeRoot );
		}

		/// <summary>
		/// Native callback that maps the event name text to a RenderSystemEvents value. With no
		/// subscribers nothing is parsed, so an unknown name reaches the log only when someone is
		/// listening.
		/// </summary>
		static void OnRenderSystemEvent( string name )
		{
			if( Instance.renderSystemEventDelegate != null )
			{
				RenderSystemEvents ev;
				if( name == "DeviceLost" )
					ev = RenderSystemEvents.DeviceLost;
				else if( name == "DeviceRestored" )
					ev = RenderSystemEvents.DeviceRestored;
				else
				{
					// An unrecognized name is logged as fatal and is not forwarded to subscribers.
					Log.Fatal( "RenderSystem: Unknown render system event \"{0}\".", name );
					return;
				}
				Instance.renderSystemEventDelegate( ev );
			}
		}

		/// <summary>
		/// Native pointers with no managed RenderTarget in RendererWorld's map are ignored
		/// silently; RenderTargetListener, by contrast, indexes the map directly.
		/// </summary>
		static unsafe void OnRenderTargetPreUpdateEvent( void* nativeRenderTargetPtr )
		{
			RenderTarget renderTarget;
			if( !RendererWorld.Instance.renderTargetByNativePointer.TryGetValue( new IntPtr( nativeRenderTargetPtr ),
						out renderTarget ) )
			{
				return;
			}

			if( Instance.renderTargetPreUpdateEventDelegate != null )
				Instance.renderTargetPreUpdateEventDelegate( renderTarget );
		}

		internal unsafe void InitializeCapabilities()
		{
			// The capabilities object copies all values once, so later native changes are not
			// reflected until this method runs again. It must be set before the OpenGL branch
			// below reads MaxVertexProgramInstructions.
			capabilities = new RenderSystemCapabilities( (RenderSystemCapabilitiesInterop*)RenderSystemNative.getCapabilities( (void*)RendererWorld.NativeRoot ) );

			gpuDescription = NativeBridge.ReadOutString( RenderSystemNative.getGPUDescription( (void*)RendererWorld.NativeRoot ) );
			// The code name is computed natively from the description just read, so the
			// description has to be fetched first.
			gpuCodeName = RenderSystemNative.getGPUCodeName( (void*)RendererWorld.NativeRoot, gpuDescription );

			// Vendor flags are substring tests on the enum member's name. For example, a code name
			// whose text contains "Radeon" sets only gpuIsRadeon.
			gpuIsGeForce = gpuCodeName.ToString().Contains( "GeForce" );
			gpuIsRadeon = gpuCodeName.ToString().Contains( "Radeon" );
			gpuIsIntel = gpuCodeName.ToString().Contains( "Intel" );

			Log.InvisibleInfo( "Renderer: GPU description: " + gpuDescription );
			Log.InvisibleInfo( "Renderer: GPU codename: " + gpuCodeName.ToString() );

			// API flags are substring tests on Name. A name that contains neither leaves both
			// flags false and takes the non-Direct3D branch below.
			isDirect3D = Name.Contains( "Direct3D" );
			isOpenGL = Name.Contains( "OpenGL" );

			{
				GpuProgramManager manager = GpuProgramManager.Instance;
				// Under Direct3D each shader model needs both its vertex and its pixel profile.
				// Otherwise the ARB vertex and fragment program syntaxes stand for model 2.
				if( IsDirect3D() )
				{
					hasShaderModel2 = ( manager.IsSyntaxSupported( "vs_2_0" ) && manager.IsSyntaxSupported( "ps_2_0" ) );
					hasShaderModel3 = ( manager.IsSyntaxSupported( "ps_3_0" ) && manager.IsSyntaxSupported( "vs_3_0" ) );
				}
				else
				{
					hasShaderModel2 = ( manager.IsSyntaxSupported( "arbvp1" ) && manager.IsSyntaxSupported( "arbfp1" ) );
					// Model 3 is inferred from the instruction limit. For example, arbvp1 and
					// arbfp1 supported with 256 vertex instructions gives model 2 yes and model 3
					// no, while 512 or more gives yes for both.
					if( hasShaderModel2 )
						hasShaderModel3 = Capabilities.MaxVertexProgramInstructions >= 512;
					else
						hasShaderModel3 = false;
				}
			}

			Log.InvisibleInfo( "Renderer: Shader model 2.0: " + ( hasShaderModel2 ? "yes" : "no" ) );
			Log.InvisibleInfo( "Renderer: Shader model 3.0: " + ( hasShaderModel3 ? "yes" : "no" ) );
		}

		public unsafe HardwareOcclusionQuery CreateHardwareOcclusionQuery()
		{
			// Returns null when native code creates no query; otherwise the pointer is wrapped.
			OcclusionQueryNative* result = (OcclusionQueryNative*)RenderSystemNative.createHardwareOcclusionQuery( (void*)RendererWorld.NativeRoot );
			if( result == null )
				return null;
			return new HardwareOcclusionQuery( result );
		}

		internal unsafe void UnbindGpuPrograms()
		{
			RenderSystemNative.unbindGpuPrograms( (void*)RendererWorld.NativeRoot );
		}

		/// <summary>
		/// Static, so it works without an instance: the two native libraries are preloaded before
		/// the native setter is called.
		/// </summary>
		public static void _ForceSetInitParametersForShaderCacheCompiler( GPUVendors vendor, bool depthTexture24 )
		{
			NativeLibraryManager.PreLoadLibrary( "NativeMemoryManager" );
			NativeLibraryManager.PreLoadLibrary( "OgreMain" );
			RenderSystemNative.forceSetInitParametersForShaderCacheCompiler( vendor, depthTexture24 );
		}

		/// <summary>
		/// The instancing properties pass straight through to native state on every get and set.
		/// </summary>
		public unsafe bool AllowHardwareInstancing
		{
			get { return RenderSystemNative.getAllowHardwareInstancing( (void*)RendererWorld.NativeRoot ); }
			set { RenderSystemNative.setAllowHardwareInstancing( (void*)RendererWorld.NativeRoot, value ); }
		}

		public unsafe int HardwareInstancingMaxObjectCountInBatch
		{
			get { return RenderSystemNative.getHardwareInstancingMaxObjectCountInBatch( (void*)RendererWorld.NativeRoot ); }
			set { RenderSystemNative.setHardwareInstancingMaxObjectCountInBatch( (void*)RendererWorld.NativeRoot, value ); }
		}

		public unsafe int HardwareInstancingMaxObjectVertexCount
		{
			get { return RenderSystemNative.getHardwareInstancingMaxObjectVertexCount( (void*)RendererWorld.NativeRoot ); }
			set { RenderSystemNative.setHardwareInstancingMaxObjectVertexCount( (void*)RendererWorld.NativeRoot, value ); }
		}

		public unsafe bool CallCustomMethod( string message, IntPtr param )
		{
			// Forwards an arbitrary message string and pointer to native code and returns its
			// boolean result.
			return RenderSystemNative.callCustomMethod( (void*)RendererWorld.NativeRoot, message, param );
		}
	}
}
