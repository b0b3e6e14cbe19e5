/*
 * Moves raw image data between files or memory buffers and managed code through the native image
 * manager. A load returns a pixel buffer pointer along with its width, height, mip count, FSAA,
 * format, face count and bpp. freeData hands such a buffer pointer back to native code. Load and
 * save report success as one-byte bools and also return a further string pointer through
 * outStaticString.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct ImageManagerNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreImageManager_loadFromFile", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool loadFromFile( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string filePath, out IntPtr outDataPtr/*Buffer*/, out int outWidth, out int outHeight, out int outNumMipmaps, out int outFSAA, out PixelFormat outDataFormat, out int outFaceCount, out int outBpp, out IntPtr outStaticString );

		/// <summary>
		/// The file contents are read from fileBuffer, which holds fileBufferSize bytes, and
		/// fileName is passed with them.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreImageManager_loadFromBuffer", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool loadFromBuffer( void* thisObject, IntPtr fileBuffer, int fileBufferSize, string fileName, out IntPtr outDataPtr/*Buffer*/, out int outWidth, out int outHeight, out int outNumMipmaps, out int outFSAA, out PixelFormat outDataFormat, out int outFaceCount, out int outBpp, out IntPtr outStaticString );

		[DllImport( "OgreMain", EntryPoint = "OgreImageManager_freeData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void freeData( void* thisObject, IntPtr buffer );

		[DllImport( "OgreMain", EntryPoint = "OgreImageManager_save", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool save( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string fileName, IntPtr dataPtr/*Buffer*/, int width, int height, int bpp, PixelFormat inDataFormat, int faceCount, int numMipmaps, out IntPtr outStaticString );

		/// <summary>
		/// scale writes into outPtr, which the caller must allocate large enough for newWidth by
		/// newHeight pixels in inDataFormat; nLength and faceSize describe the source buffer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreImageManager_scale", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void scale( void* thisObject, IntPtr dataPtr/*Buffer*/, int nLength, int faceSize, PixelFormat inDataFormat, int newWidth, int newHeight, ImageManager.Filters filter, IntPtr outPtr/*Buffer*/ );
	};
}
