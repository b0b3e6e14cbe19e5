/*
 * Wraps a native hardware buffer pointer and tracks one outstanding lock: Lock records the pointer
 * it returns, GetUnmanagedLockPointer reports it, and Unlock clears it, so Lock and Unlock must
 * alternate. The query methods forward straight to the native buffer. Subclasses hold a second,
 * typed pointer to the same native object. They delete the native object through it in their own
 * Dispose, then call this Dispose, which only drops the shared handle.
 */
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines an hardware buffer that may be used for frame buffer objects, PBuffer contents, etc 
	/// and is reference counted. 
	/// </summary>
	public abstract class HardwareBuffer : IDisposable
	{
		/// <summary>
		/// Shared base view of the native buffer, which subclasses set from a cast of their typed
		/// pointer; every query method below reads it.
		/// </summary>
		internal unsafe OgreInterop.HardwareBufferNative* NativeHandle;
		/// <summary>
		/// Nonzero from the moment a Lock call returns a pointer until Unlock clears it; Lock
		/// checks it to catch a second lock.
		/// </summary>
		IntPtr lockIntPtr;

		/////////////////////////////////////////

		internal unsafe HardwareBuffer( OgreInterop.HardwareBufferNative* nativePointer )
		{
			this.NativeHandle = nativePointer;
		}

		/////////////////////////////////////////
		// All that because can be used recursive references

		internal unsafe void ClearNativeHandle()
		{
			NativeHandle = null;
		}
		
		internal unsafe void SetNativeHandle( OgreInterop.HardwareBufferNative* nativePointer )
		{
			this.NativeHandle = nativePointer;
		}

		/////////////////////////////////////////

		public virtual unsafe void Dispose()
		{
			// A second Dispose finds the handle already null and goes straight to
			// SuppressFinalize.
			if( (IntPtr)NativeHandle != IntPtr.Zero )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				this.NativeHandle = null;
			}

			GC.SuppressFinalize( this );
		}

		/////////////////////////////////////////

		public enum LockOptions : int
		{
			Normal,
			Discard,
			ReadOnly,
			NoOverwrite,
		}

		public unsafe IntPtr Lock( LockOptions lockOptions )
		{
			if( lockIntPtr != IntPtr.Zero )
				Log.Fatal( "HardwareBuffer: Lock: Buffer already locked." );

			lockIntPtr = OgreInterop.HardwareBufferNative._lock( NativeHandle, lockOptions );

			return lockIntPtr;
		}

		public unsafe IntPtr Lock( LockOptions lockOptions, int offset, int length )
		{
			if( lockIntPtr != IntPtr.Zero )
				Log.Fatal( "HardwareBuffer: Lock: Buffer already locked." );

			lockIntPtr = OgreInterop.HardwareBufferNative._lock( NativeHandle, offset, length, lockOptions );

			return lockIntPtr;
		}

		public unsafe void Unlock()
		{
			// The cached pointer is cleared before the native unlock, so GetUnmanagedLockPointer
			// returns zero from here on.
			lockIntPtr = IntPtr.Zero;

			OgreInterop.HardwareBufferNative.unlock( NativeHandle );
		}

		/////////////////////////////////////////

		public IntPtr GetUnmanagedLockPointer()
		{
			return lockIntPtr;
		}

		/////////////////////////////////////////

		public enum Usage : int
		{
			Static = 1,
			Dynamic = 2,
			WriteOnly = 4,
			Discardable = 8,
			/// <summary>
			/// The combined values are bitwise ORs of the flags above: 5 = Static(1) |
			/// WriteOnly(4), 6 = Dynamic(2) | WriteOnly(4), and 14 = Dynamic(2) | WriteOnly(4) |
			/// Discardable(8).
			/// </summary>
			StaticWriteOnly = 5,
			DynamicWriteOnly = 6,
			DynamicWriteOnlyDiscardable = 14
		}

		/// <summary>
		/// Returns the size of this buffer in bytes.
		/// </summary>
		public unsafe int GetSizeInBytes()
		{
			return OgreInterop.HardwareBufferNative.getSizeInBytes( NativeHandle );
		}

		/// <summary>
		/// Returns the Usage flags with which this buffer was created.
		/// </summary>
		public unsafe Usage GetUsage()
		{
			return (Usage)OgreInterop.HardwareBufferNative.getUsage( NativeHandle );
		}

		public unsafe bool IsSystemMemory()
		{
			return OgreInterop.HardwareBufferNative.isSystemMemory( NativeHandle );
		}

		public unsafe bool HasShadowBuffer()
		{
			return OgreInterop.HardwareBufferNative.hasShadowBuffer( NativeHandle );
		}

		/// <summary>
		/// Is the buffer currently locked?
		/// </summary>
		public unsafe bool IsLocked()
		{
			return OgreInterop.HardwareBufferNative.isLocked( NativeHandle );
		}
	}
}
