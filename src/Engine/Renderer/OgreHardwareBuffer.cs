/*
 * Declares cdecl P/Invoke entry points into the native OgreMain library for a generic hardware
 * buffer, and each one takes the native buffer pointer as _this. A caller locks the buffer with
 * one of the _lock overloads, works through the returned address, and then calls unlock. isLocked
 * reports which of those two states the buffer is in.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreHardwareBuffer
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBuffer_lock")]
		public static unsafe extern IntPtr _lock( void* _this,
			HardwareBuffer.LockOptions lockOptions );

		/// <summary>
		/// Locks only a byte range that starts at offset and spans length bytes. For example,
		/// offset 64 with length 128 covers bytes 64 through 191, so offset plus length should stay
		/// within getSizeInBytes.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBuffer_lock2")]
		public static unsafe extern IntPtr _lock( void* _this, int offset,
			int length, HardwareBuffer.LockOptions lockOptions );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBuffer_unlock")]
		public static unsafe extern void unlock( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBuffer_getSizeInBytes")]
		public static unsafe extern int getSizeInBytes( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBuffer_getUsage")]
		public static unsafe extern HardwareBuffer.Usage getUsage( void* _this );

		/// <summary>
		/// U1 marshals the return as a single byte to match a C++ bool; without it the runtime
		/// reads a four-byte BOOL.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBuffer_isSystemMemory")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe extern bool isSystemMemory( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBuffer_hasShadowBuffer")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe extern bool hasShadowBuffer( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBuffer_isLocked")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe extern bool isLocked( void* _this );
	}
}
