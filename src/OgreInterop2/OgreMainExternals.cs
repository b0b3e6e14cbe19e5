/*
 * Declares raw P/Invoke bindings into the OgreMain native library for three groups: a
 * render-target listener built from six managed callbacks and later deleted, property accessors on
 * a native particle emitter, and inner-size accessors on a ring emitter. Every binding uses the
 * Cdecl convention and passes native objects as untyped pointers, so the managed code that calls
 * these structs owns pointer lifetimes and result conversion. No state is kept here; each struct
 * only groups extern methods and delegate types.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using System.Security;

namespace OgreInterop2
{
	//RenderTarget
	internal struct RenderTargetListenerNative
	{
		/// <summary>
		/// Passes the handle and six function pointers made from the given delegates to the native
		/// constructor and returns the new listener as a raw pointer, which must later go to
		/// Delete. The marshaler does not keep a delegate alive for native code, so the caller must
		/// hold a reference to each delegate until Delete has run, or a callback may enter
		/// collected code.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreRenderTargetListener_New", CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern void* New(IntPtr handle, renderTargetEventDelegate preRenderTargetUpdate, renderTargetEventDelegate postRenderTargetUpdate, viewportEventDelegate preViewportUpdate, viewportEventDelegate postViewportUpdate,viewportEventDelegate viewportAdded,viewportEventDelegate viewportRemoved);

		/// <summary>
		/// Frees a listener made by New; pass only that pointer, and only once, since nothing on
		/// this side tracks whether it was already deleted.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreRenderTargetListener_Delete", CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern void Delete(void* instance);

		/// <summary>
		/// Both callback types share one shape, the IntPtr handle first and then a raw pointer to
		/// the native source; Cdecl must match the native caller or the stack is left unbalanced on
		/// return.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void renderTargetEventDelegate(IntPtr handle, void* source);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void viewportEventDelegate(IntPtr handle, void* source);
	}

	//ParticleEmitter
	internal unsafe struct ParticleEmitterNative
	{
		/// <summary>
		/// Returns a raw pointer derived from emitter by the native side; nothing here frees it or
		/// checks it for null.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_castToStringInterface", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* castToStringInterface(void* emitter);
		/// <summary>
		/// The result is an unmanaged string address, not a managed string, so the caller converts
		/// it with a Marshal.PtrToString method that matches the native encoding.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getType", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr getType(void* emitter);
		/// <summary>
		/// U1 marshals the bool as a single byte on both the get and the set, matching a one-byte
		/// native bool rather than the default four-byte Win32 BOOL.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getEnabled", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getEnabled(void* emitter);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setEnabled", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setEnabled(void* emitter, [MarshalAs(UnmanagedType.U1)] bool value_);
		/// <summary>
		/// Position and direction come back as addresses of native vectors while their setters copy
		/// a managed Vec3 in by reference, so reads go through the returned pointer.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getPosition", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getPosition(void* emitter);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setPosition", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setPosition(void* emitter, ref Vec3 position);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getDirection", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getDirection(void* emitter);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setDirection", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setDirection(void* emitter, ref Vec3 direction);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getAngle", CallingConvention = CallingConvention.Cdecl)]
		public static extern float getAngle(void* emitter);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setAngle", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setAngle(void* emitter, float angle);
		/// <summary>
		/// Every Range getter fills an out parameter and every Range setter takes it by ref, so
		/// Range must keep the same memory layout as the native struct.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getParticleVelocity", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getParticleVelocity(void* emitter, out Range range);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setParticleVelocity", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setParticleVelocity(void* emitter, ref Range range);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getEmissionRate", CallingConvention = CallingConvention.Cdecl)]
		public static extern float getEmissionRate(void* emitter);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setEmissionRate", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setEmissionRate(void* emitter, float emissionRate);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getTimeToLive", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getTimeToLive(void* emitter, out Range range);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setTimeToLive", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTimeToLive(void* emitter, ref Range range);
		/// <summary>
		/// Start and end colours travel together in one call each way, and ColorValue must match
		/// the native colour layout for both.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getColourRange", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getColourRange(void* emitter, out ColorValue start, out ColorValue end);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setColourRange", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setColourRange(void* emitter, ref ColorValue start, ref ColorValue end);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getDuration", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getDuration(void* emitter, out Range range);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setDuration", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setDuration(void* emitter, ref Range range);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getRepeatDelay", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getRepeatDelay(void* emitter, out Range range);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_setRepeatDelay", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setRepeatDelay(void* emitter, ref Range range);
		[DllImport("OgreMain", EntryPoint = "OgreParticleEmitter_getRepeatDelayRemain", CallingConvention = CallingConvention.Cdecl)]
		public static extern float getRepeatDelayRemain(void* emitter);
	}

	//ParticleEmitter -> RingEmitter
	internal unsafe struct RingEmitterNative
	{
		/// <summary>
		/// Maps one native emitter pointer to another through this entry point; the result is raw
		/// and unchecked, so a null or mismatched input is not caught on this side.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRingEmitter_castFromParticleEmitter", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* castFromParticleEmitter(void* ringEmitter);
		/// <summary>
		/// Inner size is written into an out Vec2 and set from a ref Vec2, so Vec2 must match the
		/// native layout it is copied to and from.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRingEmitter_getInnerSize", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getInnerSize(void* instance, out Vec2 result);
		[DllImport("OgreMain", EntryPoint = "OgreRingEmitter_setInnerSize", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setInnerSize(void* instance, ref Vec2 value);
	}
}
