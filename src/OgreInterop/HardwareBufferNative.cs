/*
 * Binds a native hardware buffer to C# through Cdecl P/Invoke calls into the OgreMain library:
 * locking it for access, unlocking it, and reading its size, usage and state flags. Each function
 * takes the raw buffer pointer first; the struct holds no fields and only groups the static
 * declarations.
 */
using System;
using System.Runtime.InteropServices;
using Engine.Renderer;

namespace OgreInterop
{
	internal struct HardwareBufferNative
	{
		/// <summary>
		/// Both C# overloads are named _lock but map to separate exports, lock and lock2. The
		/// second also takes an offset and a length, so the argument count picks the whole-buffer
		/// form or the ranged form. Each lock is paired with unlock on the same pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreHardwareBuffer_lock", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr _lock( void* buffer, HardwareBuffer.LockOptions options );

		[DllImport( "OgreMain", EntryPoint = "OgreHardwareBuffer_lock2", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr _lock( void* buffer, int offset, int length, HardwareBuffer.LockOptions options );

		[DllImport( "OgreMain", EntryPoint = "OgreHardwareBuffer_unlock", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void unlock( void* buffer );

		[DllImport( "OgreMain", EntryPoint = "OgreHardwareBuffer_getSizeInBytes", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getSizeInBytes( void* buffer );

		[DllImport( "OgreMain", EntryPoint = "OgreHardwareBuffer_getUsage", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe HardwareBuffer.Usage getUsage( void* buffer );

		/// <summary>
		/// MarshalAs U1 reads the return value as a one-byte bool instead of the four-byte default;
		/// the other bool returns in this file do the same.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreHardwareBuffer_isSystemMemory", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isSystemMemory( void* buffer );

		[DllImport( "OgreMain", EntryPoint = "OgreHardwareBuffer_hasShadowBuffer", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool hasShadowBuffer( void* buffer );

		[DllImport( "OgreMain", EntryPoint = "OgreHardwareBuffer_isLocked", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isLocked( void* buffer );
	}
}
