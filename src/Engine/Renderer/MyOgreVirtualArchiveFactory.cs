/*
 * Binds a native archive factory whose file access is served by managed callbacks; New wraps a
 * root pointer and nine delegates, and Delete frees the result. Archive callbacks open a named
 * file into a stream handle and report its size, search by pattern and test existence, and stream
 * callbacks then read, skip, seek, tell and close against that handle.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Engine.Renderer
{
	internal struct MyOgreVirtualArchiveFactory
	{
		/// <summary>
		/// Every delegate must stay referenced on the managed side until Delete, because native
		/// code keeps only function pointers to them.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreVirtualArchiveFactory_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* New( void* root,
			openDelegate open, closeDelegate close, readDelegate read, skipDelegate skip, seekDelegate seek, tellDelegate tell,
			findDelegate find, findFileInfoDelegate findFileInfo, fileExistsDelegate fileExists );

		[DllImport( "OgreMain", EntryPoint = "MyOgreVirtualArchiveFactory_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void Delete( void* _this );

		//stream:
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void closeDelegate( void* stream );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate int readDelegate( void* stream, void* buf, int count );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void skipDelegate( void* stream, int count );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void seekDelegate( void* stream, int pos );
		/// <summary>
		/// Positions and counts are 32-bit ints, so stream offsets beyond int.MaxValue cannot be
		/// expressed.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate int tellDelegate( void* stream );
		//archive:
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public unsafe delegate bool openDelegate( void* stream, [MarshalAs( UnmanagedType.LPWStr )] string fileName, ref int streamSize );
		/// <summary>
		/// The bool return and flags are marshaled as single bytes (U1), matching a one-byte native
		/// bool rather than the default four-byte BOOL.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public unsafe delegate bool findDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string pattern, [MarshalAs( UnmanagedType.U1 )] bool recursive, [MarshalAs( UnmanagedType.U1 )] bool dirs, void* userData );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public unsafe delegate bool findFileInfoDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string pattern, [MarshalAs( UnmanagedType.U1 )] bool recursive, [MarshalAs( UnmanagedType.U1 )] bool dirs, void* userData );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public delegate bool fileExistsDelegate( [MarshalAs( UnmanagedType.LPWStr )] string fileName );

	}

}
