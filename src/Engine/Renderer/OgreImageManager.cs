/*
 * Binds native image loading, saving, scaling and freeing through the root pointer. Both loaders
 * report success as a one-byte bool and hand back a native pixel block with its size, dimensions,
 * format, face count and mipmap count, plus an error address. save takes the same description
 * back, and freeData returns a native pixel block to the native side.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreImageManager
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreImageManager_loadFromFile")]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static unsafe extern bool loadFromFile( void* root,
			[MarshalAs( UnmanagedType.LPWStr )] string fileName,
			out IntPtr data, out int dataSise, out int width,
			out int height, out int depth, out PixelFormat format,
			out int numFaces, out int numMipmaps, out IntPtr error );

		/// <summary>
		/// fileType has no MarshalAs, so it follows the DllImport default CharSet rather than the
		/// UTF-16 used by the other strings here.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreImageManager_loadFromBuffer")]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static unsafe extern bool loadFromBuffer( void* root,
			IntPtr sourceBuffer, int sourceBufferSize, string fileType,
			out IntPtr data, out int dataSise, out int width,
			out int height, out int depth, out PixelFormat format,
			out int numFaces, out int numMipmaps, out IntPtr error );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreImageManager_freeData")]
		public static unsafe extern void freeData( void* root, IntPtr data );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreImageManager_save")]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static unsafe extern bool save( void* root,
			[MarshalAs( UnmanagedType.LPWStr )] string fileName, IntPtr data,
			int width, int height, int depth, PixelFormat format,
			int numFaces, int numMipmaps, out IntPtr error );

		/// <summary>
		/// The caller supplies newData and no size travels with it, so it must already hold
		/// newWidth times newHeight pixels in format. For example, 64 by 64 at 4 bytes per pixel
		/// needs 16384 bytes.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreImageManager_scale")]
		public static unsafe extern void scale( void* root, IntPtr data,
			int width, int height, PixelFormat format, int newWidth,
			int newHeight, ImageManager.Filters filter, IntPtr newData );
	}
}
