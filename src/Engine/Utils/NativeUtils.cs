using System;
using System.Runtime.InteropServices;

namespace Engine.Utils
{
	/// <summary>
	/// What a block of native memory is allocated for.
	/// </summary>
	public enum NativeMemoryAllocationType
	{
		Normal,
		General,
		//compiled GPU programs
		Program,
	}

	/// <summary>
	/// Native memory blocks and operations on them.
	/// </summary>
	public static class NativeUtils
	{
		/// <summary>
		/// Allocates a block from the process heap (malloc on Unix); free it with Free. Blocks of all
		/// allocation types come from the same heap.
		/// </summary>
		public static IntPtr Alloc( NativeMemoryAllocationType allocationType, int size )
		{
			return Marshal.AllocHGlobal( size );
		}

		public static void Free( IntPtr pointer )
		{
			Marshal.FreeHGlobal( pointer );
		}

		public static unsafe void CopyMemory( IntPtr destination, IntPtr source, int size )
		{
			Buffer.MemoryCopy( (void*)source, (void*)destination, size, size );
		}

		/// <summary>
		/// The 32-bit FNV-1a hash of the bytes.
		/// </summary>
		public static unsafe int CalculateHash( IntPtr data, int size )
		{
			byte* pointer = (byte*)data;
			uint hash = 2166136261;
			for( int n = 0; n < size; n++ )
			{
				hash ^= pointer[ n ];
				hash *= 16777619;
			}
			return (int)hash;
		}
	}
}
