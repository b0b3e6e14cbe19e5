/*
 * Declares P/Invoke entry points into the native OgreMain library, grouped into static-only
 * structs by the native class they wrap. Every native object crosses the boundary as an untyped
 * void* handle, so the caller must pass the right kind of handle, and nothing here checks it. The
 * root handle from NativeSceneManagerFactory.New is the first argument of most root calls and must
 * be released with Delete. Native errors come back through out IntPtr parameters. The virtual
 * archive and template bindings hand managed delegates to native code as Cdecl callbacks.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;
using OgreInterop2;

namespace OgreInterop
{
	/// <summary>
	/// Holds only static extern methods and no fields, so the sequential layout never affects
	/// anything; the struct just groups the root's native calls.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct NativeSceneManagerFactory
	{
		/// <summary>
		/// Creates the native root from a path sent as a UTF-16 string. The returned handle is what
		/// the other root calls take, and it must later go to Delete; no root call may follow
		/// Delete.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* New( [MarshalAs( UnmanagedType.LPWStr )] string path );
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void Delete( void* root );

		/// <summary>
		/// The result crosses as a one-byte bool (U1 matches a C++ bool, not the four-byte Win32
		/// BOOL that is the default for bool). Native code writes error through the out parameter;
		/// the binding hands back the raw pointer and does not read it.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_renderOneFrame", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool renderOneFrame( void* root, void* target,
			[MarshalAs( UnmanagedType.U1 )] bool option, out IntPtr error );
		/// <summary>
		/// All four out values are written by native code. name arrives as a raw pointer to native
		/// text, so the caller must convert it with a Marshal.PtrToString method that matches the
		/// native encoding.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_getOgreVersion", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getOgreVersion( out int major, out int minor, out int patch,
			out IntPtr name );
		/// <summary>
		/// Without MarshalAs, this string uses the default ANSI marshaling of .NET Framework,
		/// unlike the UTF-16 path in New. A name with characters outside the system code page may
		/// be altered in conversion.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_createRenderQueueInvocationSequence", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createRenderQueueInvocationSequence( void* root,
			string name );
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_initialise", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void initialise( void* root );
		/// <summary>
		/// typeName is passed as ANSI text. destroySceneManager takes only the manager handle, so
		/// it needs no root.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_createSceneManager", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createSceneManager( void* root, string typeName );
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_destroySceneManager", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroySceneManager( void* sceneManager );
		/// <summary>
		/// Plugin names go as ANSI text. loadPlugin reports failure through error, while
		/// unloadPlugin has no error output at all.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_loadPlugin", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void loadPlugin( void* root, string pluginName,
			out IntPtr error );
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_unloadPlugin", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void unloadPlugin( void* root, string pluginName );
		/// <summary>
		/// name is UTF-16 and fullScreen is a one-byte bool. The void* parameters slot has the same
		/// shape as a handle from NameValuePairListNative.New, so a list filled with insert can
		/// carry extra window settings.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_createRenderWindow", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createRenderWindow( void* root,
			[MarshalAs( UnmanagedType.LPWStr )] string name, int width, int height,
			[MarshalAs( UnmanagedType.U1 )] bool fullScreen, void* parameters, out IntPtr error );
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_setEnableTimeProgress", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setEnableTimeProgress( void* root,
			[MarshalAs( UnmanagedType.U1 )] bool enable );
		/// <summary>
		/// milliseconds is a 32-bit unsigned value spanning 0 to 4,294,967,295, about 49.7 days. A
		/// negative int cast to uint becomes a huge value; for example, -1 turns into
		/// 4,294,967,295.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_setTimerMilliseconds", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setTimerMilliseconds( void* root, uint milliseconds );
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_setFixDirect3DSynchronizationIssueInWindowedModeOnRadeon", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			setFixDirect3DSynchronizationIssueInWindowedModeOnRadeon( void* root,
			[MarshalAs( UnmanagedType.U1 )] bool enable );
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_setActive", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setActive( void* root );
		/// <summary>
		/// deviceName is ANSI text, and deviceIndex is a plain int passed by value.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_setRenderingDevice", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setRenderingDevice( void* root, string deviceName, int deviceIndex );
	}

	/// <summary>
	/// The explicit values 1 to 3 fix each member's integer, so reordering the members does not
	/// change what a cast from an int yields. 0 has no named member.
	/// </summary>
	enum LogMessageLevel
	{
		LML_TRIVIAL = 1,
		LML_NORMAL = 2,
		LML_CRITICAL = 3,
	};

	[StructLayout( LayoutKind.Sequential )]
	struct LogManagerNative
	{
		/// <summary>
		/// Both calls take the log manager and an opaque listener pointer. removeListener needs the
		/// same pointer that was added, so the caller must keep it.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreLogManager_getDefaultLog_addListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getDefaultLog_addListener( void* logManager, void* listener );
		[DllImport( "OgreMain", EntryPoint = "OgreLogManager_getDefaultLog_removeListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getDefaultLog_removeListener( void* logManager, void* listener );
	}

	/// <summary>
	/// Wraps a native name-value list. New makes an empty list, insert adds pairs and Delete frees
	/// it, so the handle is valid only between New and Delete.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct NameValuePairListNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreNameValuePairList_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* New();
		[DllImport( "OgreMain", EntryPoint = "OgreNameValuePairList_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void Delete( void* list );
		/// <summary>
		/// Both name and value go as ANSI text, since neither has a MarshalAs attribute.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreNameValuePairList_insert", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void insert( void* list, string name, string value );
	}

	/// <summary>
	/// Binds a native archive factory whose file operations call back into managed code through the
	/// delegate types below.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct VirtualArchiveFactoryNative
	{
		/// <summary>
		/// Each delegate becomes a native function pointer that the garbage collector does not
		/// track. The caller must therefore keep every delegate object referenced for as long as
		/// the factory may call it, that is, until Delete. owner is passed through as an opaque
		/// pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreVirtualArchiveFactory_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* New(
			void* owner,
			openDelegate open,
			closeDelegate close,
			readDelegate read,
			skipDelegate skip,
			seekDelegate seek,
			tellDelegate tell,
			findDelegate find,
			findFileInfoDelegate findFileInfo,
			fileExistsDelegate fileExists );
		[DllImport( "OgreMain", EntryPoint = "MyOgreVirtualArchiveFactory_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void Delete( void* factory );

		/// <summary>
		/// Receives the native stream handle and a UTF-16 file name. streamSize and fileNotFound
		/// are ref, so the values the managed side writes reach native memory; fileNotFound crosses
		/// as a single byte.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public unsafe delegate bool openDelegate( void* stream,
			[MarshalAs( UnmanagedType.LPWStr )] string fileName, ref int streamSize,
			[MarshalAs( UnmanagedType.U1 )] ref bool fileNotFound );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void closeDelegate( void* stream );

		/// <summary>
		/// read, skip, seek and tell all take the same stream handle given to open. buf is native
		/// memory that the managed side writes into directly, and the int result is handed back to
		/// native code.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate int readDelegate( void* stream, void* buf, int count );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void skipDelegate( void* stream, int count );

		/// <summary>
		/// Positions are int, so no offset past 2,147,483,647 bytes can be reached through seek or
		/// reported by tell.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void seekDelegate( void* stream, int pos );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate int tellDelegate( void* stream );

		/// <summary>
		/// Both find callbacks take a UTF-16 pattern, two one-byte flags and userData, an opaque
		/// pointer that native code passes in on each call.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public unsafe delegate bool findDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string pattern,
			[MarshalAs( UnmanagedType.U1 )] bool recursive,
			[MarshalAs( UnmanagedType.U1 )] bool dirs, void* userData );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public unsafe delegate bool findFileInfoDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string pattern,
			[MarshalAs( UnmanagedType.U1 )] bool recursive,
			[MarshalAs( UnmanagedType.U1 )] bool dirs, void* userData );

		/// <summary>
		/// Unlike the other callbacks, this one gets only the UTF-16 file name, with no stream or
		/// user pointer. It is declared without unsafe because it takes no pointers.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public delegate bool fileExistsDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string fileName );
	}

	/// <summary>
	/// Binds the particle system manager's template registry; template and file names cross as
	/// UTF-16.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct NativeTemplateManager
	{
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemManager_getTemplate", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getTemplate( void* manager,
			[MarshalAs( UnmanagedType.LPWStr )] string name );
		/// <summary>
		/// option crosses as a one-byte bool, and failures come back in error.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemManager_removeTemplate", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeTemplate( void* manager,
			[MarshalAs( UnmanagedType.LPWStr )] string name,
			[MarshalAs( UnmanagedType.U1 )] bool option, out IntPtr error );
		/// <summary>
		/// data points to size bytes of script text. Because it is a byte*, a managed array must be
		/// fixed for the duration of the call; a 1,024-byte script goes as its pinned address plus
		/// size 1024. fileName only accompanies the bytes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemManager_parseScript", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool parseScript( void* manager,
			[MarshalAs( UnmanagedType.LPWStr )] string fileName, byte* data, int size,
			out IntPtr error );

		/// <summary>
		/// Native code calls this with a raw template handle. The delegate must stay referenced at
		/// least until getTemplates returns.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getTemplatesDelegete( IntPtr template );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemManager_getTemplates", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getTemplates( void* manager, getTemplatesDelegete callback );
	}

	/// <summary>
	/// Binds a hardware occlusion query handle. begin and end bracket the rendering being measured,
	/// and the result is read afterwards.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct OcclusionQueryNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreHardwareOcclusionQuery_beginOcclusionQuery", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void beginOcclusionQuery( void* query );
		[DllImport( "OgreMain", EntryPoint = "OgreHardwareOcclusionQuery_endOcclusionQuery", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void endOcclusionQuery( void* query );
		/// <summary>
		/// numFragments is written by native code. In OGRE, pulling can wait until the GPU has the
		/// result, so polling isStillOutstanding first avoids stalling the frame.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreHardwareOcclusionQuery_pullOcclusionQuery", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool pullOcclusionQuery( void* query, out uint numFragments );
		[DllImport( "OgreMain", EntryPoint = "OgreHardwareOcclusionQuery_isStillOutstanding", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isStillOutstanding( void* query );
	}

	/// <summary>
	/// Binds camera calls. Vectors, rays and quaternions cross by ref or out, so Vec3, Vec2, Ray
	/// and QuaternionData must match the native memory layout field for field.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct NativeCamera
	{
		//MovableObject
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToMovableObject( void* camera );
		/// <summary>
		/// Returns the same native camera viewed as a frustum, for calls that take a frustum
		/// handle.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_castToFrustum", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToFrustum( void* camera );
		/// <summary>
		/// Returns a raw pointer to native text, which the caller converts.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getName( void* camera );

		/// <summary>
		/// Unlike getDirection, these two return a pointer to native vector data instead of filling
		/// an out Vec3, so the caller reads the value through the pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getPosition( void* camera );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDerivedPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getDerivedPosition( void* camera );
		/// <summary>
		/// ref passes the address of the caller's Vec3 for the duration of the call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setPosition( void* camera, ref Vec3 position );

		/// <summary>
		/// In OGRE, the derived variants return values after parent transforms apply, while the
		/// plain ones return the camera's own settings.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getDirection( void* camera, out Vec3 direction );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDerivedDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getDerivedDirection( void* camera, out Vec3 direction );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDirection( void* camera, ref Vec3 direction );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getUp", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getUp( void* camera, out Vec3 up );

		/// <summary>
		/// useFixed is a one-byte bool. fixedAxis is passed by address even when useFixed is false.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setFixedYawAxis", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setFixedYawAxis( void* camera,
			[MarshalAs( UnmanagedType.U1 )] bool useFixed, ref Vec3 fixedAxis );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_lookAt", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void lookAt( void* camera, ref Vec3 target );

		/// <summary>
		/// screenX and screenY are written through out parameters, and the bool result crosses as
		/// one byte.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_projectPoint", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool projectPoint( void* camera, ref Vec3 point, out float screenX,
			out float screenY );
		/// <summary>
		/// screenPosition is in OGRE's normalised viewport space, where (0.5, 0.5) is the centre
		/// and (0, 0) the top left. The ray is filled through out Ray.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getCameraToViewportRay", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getCameraToViewportRay( void* camera, ref Vec2 screenPosition,
			out Ray ray );

		/// <summary>
		/// PolygonMode crosses as its underlying integer, so its member values must equal the
		/// native ones.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getPolygonMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe PolygonMode getPolygonMode( void* camera );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setPolygonMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setPolygonMode( void* camera, PolygonMode mode );

		/// <summary>
		/// Both counts are 32-bit unsigned values read straight from the native camera.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getNumRenderedFaces", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe uint _getNumRenderedFaces( void* camera );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getNumRenderedBatches", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe uint _getNumRenderedBatches( void* camera );

		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getOrientation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getOrientation( void* camera, out QuaternionData orientation );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDerivedOrientation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getDerivedOrientation( void* camera, out QuaternionData orientation );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getDirectionalLightPSSMTextureIndex", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getDirectionalLightPSSMTextureIndex( void* camera );

		[DllImport( "OgreMain", EntryPoint = "OgreCamera_getLodBias", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getLodBias( void* camera );
		[DllImport( "OgreMain", EntryPoint = "OgreCamera_setLodBias", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setLodBias( void* camera, float bias );
	}

	/// <summary>
	/// Binds ribbon trail calls. Colour and width settings apply per chain, selected by chainIndex.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct NativeRibbonTrail
	{
		/// <summary>
		/// Returns the trail viewed as a billboard chain handle, for calls that take one.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_castToBillboardChain", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToBillboardChain( void* trail );
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_getTrailLength", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getTrailLength( void* trail );
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_setTrailLength", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setTrailLength( void* trail, float length );
		/// <summary>
		/// addNode and removeNode take a native node handle. The same handle must be passed to
		/// remove a node that was added.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_addNode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void addNode( void* trail, void* node );
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_removeNode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeNode( void* trail, void* node );
		/// <summary>
		/// ColorValue crosses by address, as out for reads and ref for writes, so its layout must
		/// match the native colour.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_getInitialColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getInitialColour( void* trail, int chainIndex,
			out ColorValue c );
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_setInitialColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setInitialColour( void* trail, int chainIndex,
			ref ColorValue c );
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_getInitialWidth", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getInitialWidth( void* trail, int chainIndex );
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_setInitialWidth", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setInitialWidth( void* trail, int chainIndex,
			float width );
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_getColourChange", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getColourChange( void* trail, int chainIndex,
			out ColorValue c );
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_setColourChange", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setColourChange( void* trail, int chainIndex,
			ref ColorValue c );
		/// <summary>
		/// In OGRE, width and colour changes are amounts subtracted per second. For example, an
		/// initial width of 2 with a width change of 0.5 reaches 0 after 4 seconds.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_getWidthChange", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getWidthChange( void* trail, int chainIndex );
		[DllImport( "OgreMain", EntryPoint = "OgreRibbonTrail_setWidthChange", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setWidthChange( void* trail, int chainIndex,
			float width );
	}

	[StructLayout( LayoutKind.Sequential )]
	struct PixelBoxNative
	{
		/// <summary>
		/// pData, format, width and height are all written by native code. No row pitch is
		/// returned, so a byte count of width × height × bytes per pixel (for example 4 × 2 × 4 =
		/// 32 for a 4-byte format) holds only when rows are tightly packed.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePixelBox_getData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getData( void* pixelBox, out IntPtr pData,
			out PixelFormat format, out int width, out int height );
	}

	[StructLayout( LayoutKind.Sequential )]
	struct NativeParticleRenderer
	{
		/// <summary>
		/// Returns the renderer viewed as its string-interface base, for calls that take that
		/// handle.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemRenderer_castToStringInterface", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToStringInterface( void* renderer );
		/// <summary>
		/// Returns a raw pointer to the renderer's type name in native memory, which the caller
		/// converts to a string.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemRenderer_getType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getType( void* renderer );
	}
}
