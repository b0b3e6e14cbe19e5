/*
 * Starts and owns the renderer. Init creates the native root, routes the native log to Log, lets
 * native resource loading read the virtual file system, loads the render system, opens the render
 * window on the host's window handle, starts every manager and the scene manager, and keeps the
 * maps from native pointers to the managed wrappers. RenderFrame renders one frame of every
 * target and ends the frame for the statistics and the GUI renderers. Shutdown stops everything
 * in the reverse order; Instance is null after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;
using Engine.Renderer.ModelImporting;
using OgreInterop;
using OgreInterop2;

namespace Engine.Renderer
{
	/// <summary>
	/// Starts, renders and shuts down the renderer.
	/// </summary>
	public sealed class RendererWorld
	{
		static RendererWorld instance;

		/// <summary>
		/// The native root: every native manager call takes it as its first argument.
		/// </summary>
		internal static unsafe void* NativeRoot;

		static ShaderCacheManager shaderCacheManager;

		/// <summary>
		/// The native render system's shader version limits; the values are the native ones.
		/// </summary>
		public enum MaxPixelShadersVersions
		{
		}

		public enum MaxVertexShadersVersions
		{
		}

		/// <summary>
		/// Options the host sets before <see cref="Init"/>.
		/// </summary>
		public static class InitializationOptions
		{
			static bool allowSceneMRTRendering;

			/// <summary>
			/// Whether compositors that render the scene into multiple render targets are allowed.
			/// </summary>
			public static bool AllowSceneMRTRendering
			{
				get { return allowSceneMRTRendering; }
				set { allowSceneMRTRendering = value; }
			}
		}

		//

		unsafe void* nativeLogListener;
		unsafe void* nativeArchiveFactory;

		//native callbacks. kept here to prevent collection by the garbage collector.
		LogListenerInterop.messageLoggedDelegate messageLoggedDelegate;
		VirtualArchiveFactoryNative.openDelegate archiveOpenDelegate;
		VirtualArchiveFactoryNative.closeDelegate archiveCloseDelegate;
		VirtualArchiveFactoryNative.readDelegate archiveReadDelegate;
		VirtualArchiveFactoryNative.skipDelegate archiveSkipDelegate;
		VirtualArchiveFactoryNative.seekDelegate archiveSeekDelegate;
		VirtualArchiveFactoryNative.tellDelegate archiveTellDelegate;
		VirtualArchiveFactoryNative.findDelegate archiveFindDelegate;
		VirtualArchiveFactoryNative.findFileInfoDelegate archiveFindFileInfoDelegate;
		VirtualArchiveFactoryNative.fileExistsDelegate archiveFileExistsDelegate;

		//files opened by native resource loading, by native stream
		Dictionary<IntPtr, Stream> archiveStreams = new Dictionary<IntPtr, Stream>();

		RenderSystem renderSystem;
		RenderWindow renderWindow;
		internal SceneManager sceneManager;

		RenderingLowLevelMethods lowLevelMethods;
		_RenderTimerManager timerManager;

		internal List<GuiRenderer> guiRenderers = new List<GuiRenderer>();
		internal Dictionary<IntPtr, Viewport> viewportByNativePointer = new Dictionary<IntPtr, Viewport>();
		internal Dictionary<IntPtr, RenderTarget> renderTargetByNativePointer = new Dictionary<IntPtr, RenderTarget>();
		internal Dictionary<IntPtr, Camera> cameraByNativePointer = new Dictionary<IntPtr, Camera>();
		internal Dictionary<IntPtr, RenderLight> nativeRenderLightByPointer = new Dictionary<IntPtr, RenderLight>();

		public readonly RenderStatisticsInfo perFrameStatistics = new RenderStatisticsInfo();

		float frameRenderTime;
		float previousFrameRenderTime;
		float frameRenderTimeStep;
		//scale of the animation time step
		internal float ddActualSpeed = 1;

		bool inInitialization;
		internal bool renderingForScreenShot;
		internal bool ForceEnableCompositors = true;

		//native light pointer array handed to SetAffectingLights
		unsafe Light2** affectingLightsArray;
		int affectingLightsArrayCapacity;

		bool invisibleInternalLogMessages;

		public delegate void _InternalLogMessageDelegate( string message );
		/// <summary>
		/// Raised for every message of the native log.
		/// </summary>
		public event _InternalLogMessageDelegate _InternalLogMessage;

		///////////////////////////////////////////

		RendererWorld()
		{
		}

		public static RendererWorld Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The shader cache the GPU program manager asks for compiled programs. Set by the host
		/// before <see cref="Init"/>; may be null.
		/// </summary>
		public static ShaderCacheManager ShaderCacheManager
		{
			get { return shaderCacheManager; }
			set { shaderCacheManager = value; }
		}

		/// <summary>
		/// Starts the renderer on a window.
		/// </summary>
		/// <param name="renderSystemDllFileName">The native render system plugin, for example "RenderSystem_GL".</param>
		/// <param name="windowHandle">The handle of the window to render into.</param>
		/// <param name="windowSize">The size of the window's client area in pixels.</param>
		/// <param name="lowLevelMethods">The host's lighting and shadow policy.</param>
		/// <param name="timerManager">The host's clock; it gives the frame times.</param>
		/// <returns>true if the renderer has started; otherwise false, and nothing stays started.</returns>
		public static bool Init( string renderSystemDllFileName, IntPtr windowHandle, Vec2i windowSize,
			RenderingLowLevelMethods lowLevelMethods, _RenderTimerManager timerManager )
		{
			Trace.Assert( instance == null, "RendererWorld: Init: instance == null." );

			instance = new RendererWorld();
			if( !instance.InitInternal( renderSystemDllFileName, windowHandle, windowSize, lowLevelMethods, timerManager ) )
			{
				Shutdown();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Shuts the renderer down in the reverse order of <see cref="Init"/>.
		/// </summary>
		public static void Shutdown()
		{
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		unsafe bool InitInternal( string renderSystemDllFileName, IntPtr windowHandle, Vec2i windowSize,
			RenderingLowLevelMethods lowLevelMethods, _RenderTimerManager timerManager )
		{
			inInitialization = true;
			this.lowLevelMethods = lowLevelMethods;
			this.timerManager = timerManager;

			string nativeLibrariesDirectory = Path.GetDirectoryName( typeof( RendererWorld ).Assembly.Location );
			NativeRoot = NativeSceneManagerFactory.New( nativeLibrariesDirectory );

			//log
			messageLoggedDelegate = MessageLogged;
			nativeLogListener = LogListenerInterop.New( messageLoggedDelegate );
			LogManagerNative.getDefaultLog_addListener( NativeRoot, nativeLogListener );

			//native resource loading reads the virtual file system
			archiveOpenDelegate = ArchiveOpen;
			archiveCloseDelegate = ArchiveClose;
			archiveReadDelegate = ArchiveRead;
			archiveSkipDelegate = ArchiveSkip;
			archiveSeekDelegate = ArchiveSeek;
			archiveTellDelegate = ArchiveTell;
			archiveFindDelegate = ArchiveFind;
			archiveFindFileInfoDelegate = ArchiveFind;
			archiveFileExistsDelegate = ArchiveFileExists;
			nativeArchiveFactory = VirtualArchiveFactoryNative.New( NativeRoot, archiveOpenDelegate,
				archiveCloseDelegate, archiveReadDelegate, archiveSkipDelegate, archiveSeekDelegate,
				archiveTellDelegate, archiveFindDelegate, archiveFindFileInfoDelegate, archiveFileExistsDelegate );
			ArchiveManagerInterop.addArchiveFactory( nativeArchiveFactory );
			ResourceGroupManagerInterop.addResourceLocation( NativeRoot, "", "VirtualFileSystem", true );

			//render system
			IntPtr error;
			NativeSceneManagerFactory.loadPlugin( NativeRoot, renderSystemDllFileName, out error );
			if( error != IntPtr.Zero )
			{
				Log.Error( "Renderer: Loading render system \"{0}\" failed: {1}", renderSystemDllFileName,
					NativeBridge.ReadOutString( error ) );
				return false;
			}
			NativeSceneManagerFactory.initialise( NativeRoot );
			renderSystem = new RenderSystem( renderSystemDllFileName );

			//render window
			void* windowParameters = NameValuePairListNative.New();
			NameValuePairListNative.insert( windowParameters, "externalWindowHandle", windowHandle.ToInt64().ToString() );
			void* nativeWindow = NativeSceneManagerFactory.createRenderWindow( NativeRoot, "RenderWindow",
				windowSize.X, windowSize.Y, false, windowParameters, out error );
			NameValuePairListNative.Delete( windowParameters );
			if( nativeWindow == null || error != IntPtr.Zero )
			{
				Log.Error( "Renderer: Creating the render window failed: {0}", NativeBridge.ReadOutString( error ) );
				return false;
			}
			renderWindow = new RenderWindow( (RenderWindowNative*)nativeWindow );

			//managers
			HardwareBufferManager.CreateInstance();
			TextureManager.Initialize();
			MaterialManager.Initialize();
			GpuProgramManager.Initialize();
			renderSystem.InitializeCapabilities();
			if( shaderCacheManager != null )
				shaderCacheManager.RendererInit();
			if( !GpuProgramCacheManager.Initialize() )
				return false;
			MeshManager.Initialize();
			SkeletonManager.Initialize();
			ParticleSystemManager.Initialize();
			MeshGeometryReceiverImpl.Init();
			ModelImportConfigurationManager.Initialize();
			AnimationTreeManager.Init();
			ManualRenderer.Initialize();

			//scripts
			ResourceGroupManagerInterop.initialiseAllResourceGroups( NativeRoot, out error );
			if( error != IntPtr.Zero )
			{
				Log.Error( "Renderer: Initializing resources failed: {0}", NativeBridge.ReadOutString( error ) );
				return false;
			}
			CompositorManager.Initialize();

			//scene
			sceneManager = new SceneManager( (SceneManagerNative*)NativeSceneManagerFactory.createSceneManager(
				NativeRoot, "DefaultSceneManager" ) );

			if( !HighLevelMaterialManager.Initialize() )
				return false;
			if( HighLevelMaterialManager.Instance.NeedLoadAllMaterialsAtStartup )
			{
				if( !HighLevelMaterialManager.Instance.LoadAllMaterials() )
					return false;
			}

			inInitialization = false;
			return true;
		}

		unsafe void ShutdownInternal()
		{
			foreach( GuiRenderer guiRenderer in guiRenderers.ToArray() )
				guiRenderer.Dispose();

			HighLevelMaterialManager.Shutdown();
			if( sceneManager != null )
			{
				sceneManager.Shutdown();
				sceneManager = null;
			}
			CompositorManager.Shutdown();
			ManualRenderer.Shutdown();
			AnimationTreeManager.Shutdown();
			ModelImportConfigurationManager.Shutdown();
			MeshGeometryReceiverImpl.Shutdown();
			ParticleSystemManager.Shutdown();
			SkeletonManager.Shutdown();
			MeshManager.Shutdown();
			GpuProgramCacheManager.Shutdown();
			GpuProgramManager.Shutdown();
			MaterialManager.Shutdown();
			TextureManager.Shutdown();
			HardwareBufferManager.DestroyInstance();

			if( renderWindow != null )
			{
				renderWindow.Dispose();
				renderWindow = null;
			}
			if( renderSystem != null )
			{
				renderSystem.Release();
				renderSystem = null;
			}

			if( NativeRoot != null )
			{
				if( nativeArchiveFactory != null )
				{
					VirtualArchiveFactoryNative.Delete( nativeArchiveFactory );
					nativeArchiveFactory = null;
				}
				LogManagerNative.getDefaultLog_removeListener( NativeRoot, nativeLogListener );
				LogListenerInterop.Delete( nativeLogListener );
				nativeLogListener = null;

				NativeSceneManagerFactory.Delete( NativeRoot );
				NativeRoot = null;
			}

			foreach( Stream stream in archiveStreams.Values )
				stream.Dispose();
			archiveStreams.Clear();

			if( affectingLightsArray != null )
			{
				Marshal.FreeHGlobal( (IntPtr)affectingLightsArray );
				affectingLightsArray = null;
				affectingLightsArrayCapacity = 0;
			}
		}

		/// <summary>
		/// Renders one frame of every render target.
		/// </summary>
		/// <returns>true on success; false if the native renderer reports an error.</returns>
		public unsafe bool RenderFrame()
		{
			//compositors marked dirty while the device was lost or a viewport had no size come back
			if( !renderSystem.IsDeviceLost() )
			{
				foreach( Viewport viewport in viewportByNativePointer.Values )
				{
					if( viewport.compositorsDirty )
						viewport.UpdateCompositors();
				}
			}

			previousFrameRenderTime = frameRenderTime;
			frameRenderTime = timerManager.GetEngineTime();
			frameRenderTimeStep = frameRenderTime - previousFrameRenderTime;

			NativeSceneManagerFactory.setTimerMilliseconds( NativeRoot, (uint)( timerManager.GetSystemTime() * 1000.0 ) );
			NativeSceneManagerFactory.setEnableTimeProgress( NativeRoot, !timerManager.IsSystemPause() );

			IntPtr error;
			bool result = NativeSceneManagerFactory.renderOneFrame( NativeRoot, null, true, out error );
			if( error != IntPtr.Zero )
			{
				Log.Warning( "Renderer: Rendering the frame failed: {0}", NativeBridge.ReadOutString( error ) );
				result = false;
			}

			perFrameStatistics.EndFrame();

			//GUI items not drawn this frame go to the caches as after a drawn frame
			foreach( GuiRenderer guiRenderer in guiRenderers )
			{
				if( guiRenderer.HasPendingItems() )
					guiRenderer.FlushItems();
			}

			return result;
		}

		/// <summary>
		/// Creates a named sequence of render queue invocations, which a viewport renders in place
		/// of every queue group once its <see cref="Viewport.RenderQueueInvocationSequenceName"/>
		/// names it. The native root keeps it until shutdown.
		/// </summary>
		/// <returns>The new sequence; null if a sequence of that name exists.</returns>
		public unsafe RenderQueueInvocationSequence CreateRenderQueueInvocationSequence( string name )
		{
			void* sequence = NativeSceneManagerFactory.createRenderQueueInvocationSequence( NativeRoot, name );
			if( sequence == null )
				return null;
			return new RenderQueueInvocationSequence( (RenderQueueInvocationSequenceInterop*)sequence );
		}

		/// <summary>
		/// The window the renderer renders into.
		/// </summary>
		public RenderWindow RenderWindow
		{
			get { return renderWindow; }
		}

		public RenderingLowLevelMethods LowLevelMethods
		{
			get { return lowLevelMethods; }
		}

		/// <summary>
		/// The engine time of the frame being rendered, in seconds.
		/// </summary>
		public float FrameRenderTime
		{
			get { return frameRenderTime; }
		}

		/// <summary>
		/// The engine time of the frame rendered before.
		/// </summary>
		public float PreviousFrameRenderTime
		{
			get { return previousFrameRenderTime; }
		}

		public float FrameRenderTimeStep
		{
			get { return frameRenderTimeStep; }
		}

		/// <summary>
		/// Whether <see cref="Init"/> is running.
		/// </summary>
		public bool InInitialization
		{
			get { return inInitialization; }
		}

		/// <summary>
		/// Hands native log messages only to the invisible log while set.
		/// </summary>
		public bool _InvisibleInternalLogMessages
		{
			get { return invisibleInternalLogMessages; }
			set { invisibleInternalLogMessages = value; }
		}

		/// <summary>
		/// Returns a native light array of at least count items. It is reused by the next call.
		/// </summary>
		internal unsafe Light2** GetAffectingLightsArrayBeforeAnyUsage( int count )
		{
			if( count > affectingLightsArrayCapacity )
			{
				if( affectingLightsArray != null )
					Marshal.FreeHGlobal( (IntPtr)affectingLightsArray );
				affectingLightsArrayCapacity = Math.Max( count, affectingLightsArrayCapacity * 2 );
				affectingLightsArray = (Light2**)Marshal.AllocHGlobal( affectingLightsArrayCapacity * sizeof( Light2* ) );
			}
			return affectingLightsArray;
		}

		void MessageLogged( string message, LogMessageLevel level, bool maskDebug )
		{
			if( _InternalLogMessage != null )
				_InternalLogMessage( message );

			if( invisibleInternalLogMessages || level != LogMessageLevel.LML_CRITICAL )
				Log.InvisibleInfo( "Renderer: " + message );
			else
				Log.Warning( "Renderer: " + message );
		}

		#region Virtual archive

		unsafe bool ArchiveOpen( void* stream, string fileName, ref int streamSize, ref bool fileNotFound )
		{
			if( !VirtualFile.Exists( fileName ) )
			{
				fileNotFound = true;
				return false;
			}

			Stream file = VirtualFile.Open( fileName );
			if( file == null )
				return false;
			archiveStreams[ (IntPtr)stream ] = file;
			streamSize = (int)file.Length;
			return true;
		}

		unsafe void ArchiveClose( void* stream )
		{
			Stream file;
			if( archiveStreams.TryGetValue( (IntPtr)stream, out file ) )
			{
				file.Dispose();
				archiveStreams.Remove( (IntPtr)stream );
			}
		}

		unsafe int ArchiveRead( void* stream, void* buf, int count )
		{
			byte[] buffer = new byte[ count ];
			int read = ReadToEnd( archiveStreams[ (IntPtr)stream ], buffer, count );
			Marshal.Copy( buffer, 0, (IntPtr)buf, read );
			return read;
		}

		/// <summary>
		/// Reads up to <paramref name="count"/> bytes into the buffer, stopping early only at the end
		/// of the stream, and returns how many were read.
		/// </summary>
		internal static int ReadToEnd( Stream stream, byte[] buffer, int count )
		{
			int read = 0;
			while( read < count )
			{
				int n = stream.Read( buffer, read, count - read );
				if( n <= 0 )
					break;
				read += n;
			}
			return read;
		}

		unsafe void ArchiveSkip( void* stream, int count )
		{
			archiveStreams[ (IntPtr)stream ].Seek( count, SeekOrigin.Current );
		}

		unsafe void ArchiveSeek( void* stream, int pos )
		{
			archiveStreams[ (IntPtr)stream ].Seek( pos, SeekOrigin.Begin );
		}

		unsafe int ArchiveTell( void* stream )
		{
			return (int)archiveStreams[ (IntPtr)stream ].Position;
		}

		//hands a file found for the native side to its list of found files
		[DllImport( "OgreMain", EntryPoint = "MyOgreVirtualArchiveFactory_addFoundFile", CallingConvention = CallingConvention.Cdecl )]
		static extern unsafe void ArchiveAddFoundFile( void* list, [MarshalAs( UnmanagedType.LPWStr )] string fileName );

		//tells whether any file (or directory) matches the pattern; the files found go to the native
		//list userData, when one is given
		unsafe bool ArchiveFind( string pattern, bool recursive, bool dirs, void* userData )
		{
			string directory = Path.GetDirectoryName( pattern ) ?? "";
			string namePattern = Path.GetFileName( pattern );
			string realDirectory = VirtualFileSystem.GetRealPathByVirtual( directory );
			if( !Directory.Exists( realDirectory ) )
				return false;
			SearchOption option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			if( dirs )
				return Directory.GetDirectories( realDirectory, namePattern, option ).Length != 0;
			string[] files = VirtualDirectory.GetFiles( directory, namePattern, option );
			if( userData != null )
			{
				foreach( string file in files )
					ArchiveAddFoundFile( userData, file );
			}
			return files.Length != 0;
		}

		bool ArchiveFileExists( string fileName )
		{
			return VirtualFile.Exists( fileName );
		}

		#endregion
	}
}
