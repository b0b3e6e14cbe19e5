/*
 * Declares the scene-object contract and group flags, then exposes functions from the OgreMain
 * native library as static extern methods in three structs: billboard particle renderer settings,
 * scene node transforms and attachments, and render system device control. Every call uses the
 * Cdecl convention and passes native objects as untyped pointers, so no type checking happens on
 * the managed side. Booleans cross as single bytes, and vectors and colours go by reference. Enums
 * cross as their integer values, so the member order of any enum passed here, including the shared
 * rendering enumerations, fixes the numbers native code receives.
 */
namespace Engine.Renderer
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using System.Security;

	using Engine;
	using Engine.MathEx;
	using Engine.FileSystem;

	#region SceneObjectData

	/// <summary>
	/// Implementers expose their _SceneObjectData through a get-only property, so callers cannot
	/// replace that data through this interface.
	/// </summary>
	public interface _ISceneObject
	{
		_SceneObjectData _SceneData { get; }
	}

	/// <summary>
	/// Defines the flags for scene object groups.
	/// </summary>
	[Flags]
	public enum _SceneObjectGroups
	{
		/// <summary>
		/// Each value is a distinct power of two, so groups combine with bitwise OR and are tested
		/// with AND. For example, SceneNode | MapObject is 5; (5 &amp; MapObject) is nonzero while
		/// (5 &amp; StaticMeshObject) is 0. A new group would take the next free bit, 2048.
		/// </summary>
		SceneNode = 1,
		StaticMeshObject = 2,
		MapObject = 4,
		/// <summary>
		/// The eight special groups occupy bits 3 through 10 (8 to 1024), so a mask covering all of
		/// them is 2040.
		/// </summary>
		MapObject_SpecialGroup1 = 8,
		MapObject_SpecialGroup2 = 16,
		MapObject_SpecialGroup3 = 32,
		MapObject_SpecialGroup4 = 64,
		MapObject_SpecialGroup5 = 128,
		MapObject_SpecialGroup6 = 256,
		MapObject_SpecialGroup7 = 512,
		MapObject_SpecialGroup8 = 1024,
	}

	#endregion
}

namespace OgreInterop
{
	using System;
	using System.Runtime.InteropServices;

	using Engine.MathEx;
	using Engine.Renderer;

	/// <summary>
	/// Holds no instance data and only groups the billboard particle renderer entry points. Each
	/// export is resolved from OgreMain on its first call, so a missing library or export shows up
	/// then as DllNotFoundException or EntryPointNotFoundException, not at load time.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct NativeBillboardParticleRenderer
	{
		/// <summary>
		/// The conversion happens entirely in native code, so the managed side gets no check that
		/// the input pointer is of the expected kind, and a null result is not detected here.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_castFromParticleSystemRenderer", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castFromParticleSystemRenderer( void* A );

		/// <summary>
		/// The bool result is read as a single byte (U1) rather than the default four-byte Win32
		/// BOOL; the same one-byte marshaling applies to every bool parameter and return in these
		/// structs.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getUseAccurateFacing", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getUseAccurateFacing( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setUseAccurateFacing", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setUseAccurateFacing( void* A, [MarshalAs( UnmanagedType.U1 )]bool a );

		/// <summary>
		/// Billboard.Type crosses as its underlying integer, so the managed and native numbering of
		/// its members must agree. The same holds for the origin and rotation type calls below.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getBillboardType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe Billboard.Type getBillboardType( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setBillboardType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setBillboardType( void* A, Billboard.Type a );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getBillboardOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe Billboard.Origin getBillboardOrigin( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setBillboardOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setBillboardOrigin( void* A, Billboard.Origin a );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getBillboardRotationType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe Billboard.RotationType getBillboardRotationType( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setBillboardRotationType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setBillboardRotationType( void* A, Billboard.RotationType a );

		/// <summary>
		/// Returns a raw pointer instead of a Vec3 value, so reading the direction means
		/// dereferencing native memory. The matching setter passes a managed Vec3 by reference,
		/// which hands native code the address of the caller's struct for the duration of the call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getCommonDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getCommonDirection( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setCommonDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setCommonDirection( void* A, ref Vec3 a );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getCommonUpVector", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getCommonUpVector( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setCommonUpVector", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setCommonUpVector( void* A, ref Vec3 a );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_isPointRenderingEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isPointRenderingEnabled( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setPointRenderingEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setPointRenderingEnabled( void* A, [MarshalAs( UnmanagedType.U1 )]bool a );
	}

	/// <summary>
	/// Static entry points for scene node position, orientation, scale, visibility, update, bounds,
	/// object attachment and lights. Like the billboard struct, it carries no fields of its own.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct NativeSceneNode
	{
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setPosition( void* A, ref Vec3 a );

		/// <summary>
		/// QuaternionData from OgreInterop2 is passed by reference like the Vec3 arguments, so its
		/// field layout is what the native side reads.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setOrientation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setOrientation( void* A, ref OgreInterop2.QuaternionData a );

		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setScale", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setScale( void* A, ref Vec3 a );

		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setVisible", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setVisible( void* A, [MarshalAs( UnmanagedType.U1 )]bool a );

		/// <summary>
		/// Both flags cross as one-byte booleans in a fixed positional order. Swapping the two
		/// arguments compiles without error but changes what the native update receives.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_update", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void _update( void* A, [MarshalAs( UnmanagedType.U1 )]bool a, [MarshalAs( UnmanagedType.U1 )]bool B );

		/// <summary>
		/// Results come back through out parameters rather than a return value: two Vec3 values and
		/// a one-byte bool, all written by the native call. The out modifiers let callers pass
		/// uninitialised locals.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_getWorldAABB", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void _getWorldAABB( void* A, out Vec3 a, out Vec3 B,
		[MarshalAs( UnmanagedType.U1 )] out bool b );

		/// <summary>
		/// Both the node and the object are untyped pointers, so nothing here stops a caller from
		/// passing them in the wrong order or from passing an object of another kind. The same
		/// applies to detachObject.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_attachObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void attachObject( void* A, void* a );

		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_detachObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void detachObject( void* A, void* a );

		/// <summary>
		/// Takes an IntPtr and an int instead of a managed array, so no array marshaling happens.
		/// Whatever the IntPtr refers to must stay valid, and pinned if it is managed memory, for
		/// the duration of the call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setAffectingLights", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAffectingLights( void* A, IntPtr a, int B );

	}

	/// <summary>
	/// Render system entry points for occlusion queries, listeners, shader and instancing limits,
	/// colour conversion, viewport, clearing, scissoring, device-loss handling, GPU identification
	/// and a string-keyed custom call.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	struct RenderSystemNative
	{
		/// <summary>
		/// Unlike the other members, this takes no void* argument, only a GPUVendors value and a
		/// one-byte bool. GPUVendors goes as its integer, so Unknown is 0, NVidia 1, and so on in
		/// declaration order.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_forceSetInitParametersForShaderCacheCompiler", CallingConvention = CallingConvention.Cdecl )]
		public static extern void forceSetInitParametersForShaderCacheCompiler( GPUVendors A,
		[MarshalAs( UnmanagedType.U1 )] bool a );

		/// <summary>
		/// The returned pointer is not tracked by the garbage collector.
		/// destroyHardwareOcclusionQuery takes a pointer as its second argument, and nothing in
		/// this struct releases native objects automatically.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_createHardwareOcclusionQuery", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createHardwareOcclusionQuery( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_destroyHardwareOcclusionQuery", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroyHardwareOcclusionQuery( void* A, void* a );


		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_addListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void addListener( void* A, void* a );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_removeListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeListener( void* A, void* a );

		/// <summary>
		/// Returns a raw IntPtr, so no string marshaling happens here and the runtime does not free
		/// that memory. The characters must be read from native memory by the caller, and the same
		/// holds for getGPUDescription.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getName( void* A );

		/// <summary>
		/// The ColorValue goes in by reference, and the converted value comes back as a uint
		/// through the out parameter rather than as the return value.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_convertColourValue", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void convertColourValue( void* A, ref ColorValue a, out uint B );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getCapabilities", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getCapabilities( void* A );


		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getMaxPixelShaders", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe RendererWorld.MaxPixelShadersVersions getMaxPixelShaders( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_setMaxPixelShaders", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setMaxPixelShaders( void* A, RendererWorld.MaxPixelShadersVersions a );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getMaxVertexShaders", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe RendererWorld.MaxVertexShadersVersions getMaxVertexShaders( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_setMaxVertexShaders", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setMaxVertexShaders( void* A, RendererWorld.MaxVertexShadersVersions a );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getDirect3DFPUPreserve", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getDirect3DFPUPreserve( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_setDirect3DFPUPreserve", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDirect3DFPUPreserve( void* A,
		[MarshalAs( UnmanagedType.U1 )] bool a );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_setAdditionalMRTFormats", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAdditionalMRTFormats( void* A, int a, void* B );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getViewport", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* _getViewport( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_clearFrameBuffer", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void clearFrameBuffer( void* A, int a, ref ColorValue B, float b, ushort C );

		/// <summary>
		/// These three calls each return a one-byte bool and are separate native calls, so checking
		/// for a lost device and restoring it are distinct steps that callers must sequence
		/// themselves.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_isDeviceLost", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isDeviceLost( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_isDeviceLostByTestCooperativeLevel", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isDeviceLostByTestCooperativeLevel( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_restoreDeviceAfterLost", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool restoreDeviceAfterLost( void* A );

		/// <summary>
		/// The flag and four integers are passed by value in this positional order, which is fixed
		/// by the native export and not checked here.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_setScissorTest", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setScissorTest( void* A, [MarshalAs( UnmanagedType.U1 )] bool a,
		int B, int b, int C, int c );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getGPUDescription", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getGPUDescription( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_unbindGpuPrograms", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void unbindGpuPrograms( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_endProfileEvent", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void endProfileEvent( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getAllowHardwareInstancing", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getAllowHardwareInstancing( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_setAllowHardwareInstancing", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAllowHardwareInstancing( void* A,
		[MarshalAs( UnmanagedType.U1 )] bool a );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getHardwareInstancingMaxObjectCountInBatch", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getHardwareInstancingMaxObjectCountInBatch( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_setHardwareInstancingMaxObjectCountInBatch", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setHardwareInstancingMaxObjectCountInBatch( void* A, int a );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getHardwareInstancingMaxObjectVertexCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getHardwareInstancingMaxObjectVertexCount( void* A );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_setHardwareInstancingMaxObjectVertexCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setHardwareInstancingMaxObjectVertexCount( void* A, int a );

		/// <summary>
		/// The string is marshaled as a null-terminated ANSI copy for the duration of the call, so
		/// characters outside the system code page may be replaced. The result is read as a
		/// GPUCodeNames integer, so that enum's member order must match the native numbering.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_getGPUCodeName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe GPUCodeNames getGPUCodeName( void* A,
		[MarshalAs( UnmanagedType.LPStr )] string a );

		/// <summary>
		/// Unlike getGPUCodeName, this sends the string as UTF-16 (LPWStr). The extra argument is
		/// an untyped IntPtr whose meaning the native callee decides, and the one-byte bool result
		/// is the only outcome reported.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRenderSystem_callCustomMethod", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool callCustomMethod( void* A,
		[MarshalAs( UnmanagedType.LPWStr )] String a, IntPtr B );

	}
}
