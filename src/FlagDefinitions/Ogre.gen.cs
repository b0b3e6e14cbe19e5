/*
 * Declares P/Invoke bindings into a native wrapper DLL that exposes OGRE render targets, bones,
 * meshes, listeners, compositor passes and other engine objects as flat C functions, plus two
 * small enums. Native objects cross the boundary only as untyped void* handles. Apart from the
 * constructors, each function takes its target object as the first argument, and the holder
 * structs keep no state of their own. Handles come back from calls such as getSubMesh, getParent
 * or the New functions and are passed into later calls. The managed side owns objects it builds
 * with a New function until it passes the same pointer to the matching Delete.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
namespace FlagDefinitions
{
	/// <summary>
	/// Underlying int enum without the [Flags] attribute. Enum.ToString therefore prints a member
	/// name only for an exact match and a plain number otherwise. Bitwise, several members are
	/// unions of others: Flag18 holds the bits of Flag16 | Flag2, and Flag37 those of Flag32 |
	/// Flag4 | Flag1.
	/// </summary>
	enum PassFlags : int
	{
		None = 0,
		Flag1 = 1,
		Flag2 = 2,
		Flag4 = 4,
		Flag16 = 16,
		Flag32 = 32,
		/// <summary>
		/// Members from here on are combined bit patterns, so a HasFlag test against Flag16 also
		/// succeeds for Flag18 and Flag17.
		/// </summary>
		Flag18 = 18,
		Flag17 = 17,
		Flag34 = 34,
		Flag33 = 33,
		Flag37 = 37,
		Flag38 = 38,
	}
}
namespace StepDefinitions
{
	/// <summary>
	/// Has no zero member, so default(StepKind) and an uninitialised field both hold 0, which
	/// matches none of the named values; code that switches on it should handle that case.
	/// </summary>
	enum StepKind : int
	{
		Step1 = 1,
		Step2 = 2,
		Step3 = 3,
	}
}
namespace RenderTargetInterop
{
	/// <summary>
	/// Instance-free struct used only as a container for static externs. It is marked unsafe
	/// because the signatures use raw void* pointers.
	/// </summary>
	unsafe struct RenderTargetNative
	{
		/// <summary>
		/// Cdecl must match the wrapper's exports, because the caller clears the arguments off the
		/// stack. A mismatch corrupts the stack on 32-bit builds. Returns a new native handle, and
		/// p1 is passed through as an untyped pointer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreRenderTarget_addViewport(
			void* p0,
			void* p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_removeViewport(
			void* p0,
			void* p1);

		/// <summary>
		/// UnmanagedType.U1 marshals the result as a single byte instead of the default four-byte
		/// Win32 BOOL. Without it, the upper three bytes would be read as well and could turn false
		/// into true.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
		public static extern bool OgreRenderTarget_isActive(
			void* p0);

		/// <summary>
		/// The same one-byte U1 rule applies to the incoming flag, so the native side receives
		/// exactly 0 or 1.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_setActive(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)] bool p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
		public static extern bool OgreRenderTarget_isAutoUpdated(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_setAutoUpdated(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)] bool p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_addListener(
			void* p0,
			void* p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_removeListener(
			void* p0,
			void* p1);

		/// <summary>
		/// Two ints come back through out parameters, which the marshaler passes as pointers to
		/// caller-owned ints. Their meaning is defined by the native side.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_getStatistics(
			void* p0,
			out int p1,
			out int p2);

		/// <summary>
		/// Takes only the handle and returns nothing, so any effect is visible only through later
		/// calls such as getStatistics.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_resetStatistics(
			void* p0);

		/// <summary>
		/// Two ints are returned via out parameters rather than as a struct return value, so no
		/// struct return convention has to agree between the two sides.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_getWidthAndHeight(
			void* p0,
			out int p1,
			out int p2);

		/// <summary>
		/// LPStr copies the string to a null-terminated ANSI buffer that lives only for this call.
		/// Characters outside the current ANSI code page are replaced during the conversion.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_writeContentsToFile(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPStr)] string p1);

		/// <summary>
		/// Takes a raw caller-owned buffer with no length argument. The caller must allocate enough
		/// memory for whatever the native side writes and keep it valid until the call returns.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderTarget_writeContentsToMemory(
			void* p0,
			IntPtr p1);
	}
}
namespace BoneInterop
{
	/// <summary>
	/// Bone accessors. Positions and scales come back as raw pointers, while orientations are
	/// copied into out structs.
	/// </summary>
	unsafe struct BoneNative
	{
		/// <summary>
		/// Returned as IntPtr rather than string, so the marshaler neither converts nor frees the
		/// native memory. Callers turn it into text themselves, for example with
		/// Marshal.PtrToStringAnsi.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern IntPtr OgreBone_getName(
			void* p0);

		/// <summary>
		/// Handle is a 16-bit unsigned value, so it ranges from 0 to 65535.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern ushort OgreBone_getHandle(
			void* p0);

		/// <summary>
		/// Returns a bare pointer instead of a Vec3, so the caller must dereference it and know the
		/// layout it points to. Contrast this with getOrientation, which fills an out struct.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreBone_getPosition(
			void* p0);

		/// <summary>
		/// Vec3 is passed by ref, which sends its address. The managed field layout must therefore
		/// match what the native function reads.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreBone_setPosition(
			void* p0,
			ref Engine.MathEx.Vec3 p1);

		/// <summary>
		/// Out struct of the quaternion type is filled by native code. Its field order and size
		/// must match the native side exactly.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreBone_getOrientation(
			void* p0,
			out MathTypes.Quaternion p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreBone_setOrientation(
			void* p0,
			ref MathTypes.Quaternion p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreBone_getScale(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreBone_setScale(
			void* p0,
			ref Engine.MathEx.Vec3 p1);

		/// <summary>
		/// Another bool read as one byte via U1.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
		public static extern bool OgreBone_isManuallyControlled(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreBone_setManuallyControlled(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)] bool p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreBone_getDerivedPosition(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreBone_getDerivedOrientation(
			void* p0,
			out MathTypes.Quaternion p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreBone_getDerivedScale(
			void* p0);

		/// <summary>
		/// Result is a raw pointer that can be passed straight back into these Bone functions as
		/// p0.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreBone_getParent(
			void* p0);

		/// <summary>
		/// Both arguments are untyped handles, so nothing at compile time stops a non-bone pointer
		/// from being passed as p1.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreBone_addChild(
			void* p0,
			void* p1);
	}
}
namespace MeshInterop
{
	/// <summary>
	/// Mesh accessors keyed by an untyped handle. Many calls take an int index alongside the
	/// handle.
	/// </summary>
	unsafe struct MeshPtrNative
	{
		/// <summary>
		/// Releases the native object behind p0. The handle must not be passed to any other
		/// function here afterwards.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_Delete(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_setSkeletonName(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPStr)] string p1);

		/// <summary>
		/// int p1 selects an entry, and the returned name pointer is not freed by the marshaler, as
		/// with the other IntPtr name getters.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern IntPtr OgreMeshPtr_getSubMeshName(
			void* p0,
			int p1);

		/// <summary>
		/// Takes a string and an index. The string buffer is valid only during the call, as with
		/// every LPStr parameter.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_nameSubMesh(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPStr)] string p1,
			int p2);

		/// <summary>
		/// Returns a float for the entry chosen by the int argument.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern float OgreMeshPtr_getLodLevel_fromDepthSquared(
			void* p0,
			int p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern IntPtr OgreMeshPtr_getLodLevel_manualName(
			void* p0,
			int p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern IntPtr OgreMeshPtr_getName(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern int OgreMeshPtr_getNumSubMeshes(
			void* p0);

		/// <summary>
		/// The index is forwarded unchecked on the managed side, so any range limit is enforced
		/// only in native code.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreMeshPtr_getSubMesh(
			void* p0,
			int p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreMeshPtr_createSubMesh(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreMeshPtr_getSharedVertexData(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
		public static extern bool OgreMeshPtr_isEdgeListBuilt(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_buildEdgeList(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_freeEdgeList(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_reload(
			void* p0);

		/// <summary>
		/// Two Vec3 values are written through out parameters, so both must be declared before the
		/// call but need no initial value.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_getBounds(
			void* p0,
			out Engine.MathEx.Vec3 p1,
			out Engine.MathEx.Vec3 p2);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern float OgreMeshPtr_getBoundingSphereRadius(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
		public static extern bool OgreMeshPtr_isLodManual(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern int OgreMeshPtr_getNumLodLevels(
			void* p0);

		/// <summary>
		/// Passes an engine enum by value, which is marshaled as its underlying integer type. The
		/// native function must expect that same width.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_buildTangentVectors(
			void* p0,
			Engine.Renderer.VertexElementSemantic p1,
			int p2,
			int p3);

		/// <summary>
		/// Takes a raw float pointer with no managed length, so the memory it points at must not
		/// move during the call. A fixed block or stackalloc meets that requirement. The int that
		/// follows travels separately and is not checked against the buffer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern unsafe void OgreMeshPtr_generateLodLevels(
			void* p0,
			float* p1,
			int p2,
			Engine.Renderer.ProgressiveMeshVertexReductionQuota p3,
			float p4);

		/// <summary>
		/// Mixes a float and an LPStr string. The string is copied to ANSI only for the duration of
		/// the call.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_createManualLodLevel(
			void* p0,
			float p1,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPStr)] string p2);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_removeLodLevels(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern IntPtr OgreMeshPtr_getSkeletonName(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_prepareForShadowVolume(
			void* p0);

		/// <summary>
		/// Returns a native handle for the new object, created from a name string and a float.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreMeshPtr_createAnimation(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPStr)] string p1,
			float p2);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_removeAnimation(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPStr)] string p1);

		/// <summary>
		/// Two Vec3 values go by reference and the float by value.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreMeshPtr_setBoundsAndRadius(
			void* p0,
			ref Engine.MathEx.Vec3 p1,
			ref Engine.MathEx.Vec3 p2,
			float p3);

		/// <summary>
		/// Returns a nested engine enum directly, so its underlying type must match the native
		/// return width.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern Engine.Renderer.HardwareBuffer.Usage OgreMeshPtr_getVertexBufferUsage(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern Engine.Renderer.HardwareBuffer.Usage OgreMeshPtr_getIndexBufferUsage(
			void* p0);

		/// <summary>
		/// The int count pairs with getAnimation's int index.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern int OgreMeshPtr_getNumAnimations(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreMeshPtr_getAnimation(
			void* p0,
			int p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
		public static extern bool OgreMeshPtr_hasSkeleton(
			void* p0);
	}
}
namespace SceneManagerListenerInterop
{
	unsafe partial struct SceneManagerListenerNative
	{
		/// <summary>
		/// Takes the callbacks struct by value and returns a native handle that must later go to
		/// the matching Delete. The partial declaration lets other files add members to this
		/// struct.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* MyOgreSceneManagerListener_New(
			SceneManagerListenerCallbacks p0);

		/// <summary>
		/// Frees the object created by New. Calling it twice with the same pointer, or using the
		/// pointer afterwards, touches freed native memory.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void MyOgreSceneManagerListener_Delete(
			void* p0);
	}
}
namespace RenderSystemListenerInterop
{
	unsafe partial struct RenderSystemListenerNative
	{
		/// <summary>
		/// Same New/Delete ownership pattern as the scene manager listener, with its own callbacks
		/// struct passed by value.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* MyOgreRenderSystemListener_New(
			RenderSystemListenerCallbacks p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void MyOgreRenderSystemListener_Delete(
			void* p0);
	}
}
namespace LogListenerInterop
{
	unsafe partial struct LogListenerNative
	{
		/// <summary>
		/// Log listener constructor following the same by-value callbacks and returned-handle
		/// pattern.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* MyOgreLogListener_New(
			LogListenerCallbacks p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void MyOgreLogListener_Delete(
			void* p0);
	}
}
namespace RenderQueueInterop
{
	/// <summary>
	/// Getter and setter pair for one boolean. Both use one-byte U1 marshaling.
	/// </summary>
	unsafe struct RenderQueueInvocationNative
	{
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
		public static extern bool OgreRenderQueueInvocation_getSuppressShadows(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreRenderQueueInvocation_setSuppressShadows(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)] bool p1);
	}
}
namespace SkeletonInterop
{
	/// <summary>
	/// Single call that takes one handle and returns another. Whether the result is null for a
	/// mismatched input is decided natively.
	/// </summary>
	unsafe struct SkeletonInstanceNative
	{
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreSkeletonInstance_castToSkeleton(
			void* p0);
	}
}
namespace ColourAffectorInterop
{
	/// <summary>
	/// Affector accessors in which every getter and setter takes an int that selects the entry.
	/// </summary>
	unsafe struct ColourInterpolatorAffectorNative
	{
		/// <summary>
		/// Converts a generic handle into one usable as p0 by the functions below.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* OgreColourInterpolatorAffector_castFromParticleAffector(
			void* p0);

		/// <summary>
		/// ColorValue is written through an out parameter, so its managed layout must match the
		/// native colour struct.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreColourInterpolatorAffector_getColourAdjust(
			void* p0,
			int p1,
			out Engine.MathEx.ColorValue p2);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreColourInterpolatorAffector_setColourAdjust(
			void* p0,
			int p1,
			ref Engine.MathEx.ColorValue p2);

		/// <summary>
		/// Returns a float for the entry selected by p1. The paired setter takes the same index and
		/// a new float.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern float OgreColourInterpolatorAffector_getTimeAdjust(
			void* p0,
			int p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreColourInterpolatorAffector_setTimeAdjust(
			void* p0,
			int p1,
			float p2);
	}
}
namespace ArchiveFactoryInterop
{
	/// <summary>
	/// Factory lifetime is controlled entirely by the New/Delete pair below.
	/// </summary>
	unsafe struct VirtualArchiveFactoryNative
	{
		/// <summary>
		/// The only constructor here with no arguments. It returns a native handle owned by the
		/// caller.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void* MyOgreVirtualArchiveFactory_New();

		/// <summary>
		/// Must receive the pointer returned by New exactly once.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void MyOgreVirtualArchiveFactory_Delete(
			void* p0);
	}
}
namespace CompositionInterop
{
	unsafe struct CompositionPassNative
	{
		/// <summary>
		/// The pass type enum is returned by value, so its underlying integer width must equal the
		/// native return type.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern Engine.Renderer.CompositionPass.PassType OgreCompositionPass_getType(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreCompositionPass_setType(
			void* p0,
			Engine.Renderer.CompositionPass.PassType p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern IntPtr OgreCompositionPass_getMaterialName(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreCompositionPass_setMaterialName(
			void* p0,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPStr)] string p1);

		/// <summary>
		/// Takes an int slot and a name string. The string is copied to ANSI only for the call.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreCompositionPass_setInput(
			void* p0,
			int p1,
			[System.Runtime.InteropServices.MarshalAs(UnmanagedType.LPStr)] string p2);

		/// <summary>
		/// Identifier is an unsigned 32-bit value, and the setter takes the same type so values
		/// round-trip unchanged.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern uint OgreCompositionPass_getIdentifier(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public static extern void OgreCompositionPass_setIdentifier(
			void* p0,
			uint p1);
	}
}
