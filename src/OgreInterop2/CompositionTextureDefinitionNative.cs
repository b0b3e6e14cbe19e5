/*
 * Edits a native compositor texture definition: its name, its size and its list of pixel formats.
 * Width and height are read together through two out parameters. The format list is read in two
 * steps: getFormatListCount gives the length, then getFormatListData fills a caller buffer of that
 * many entries. setFormatList takes such a buffer along with its count.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct CompositionTextureDefinitionNative
	{
		/// <summary>
		/// Returns a raw pointer to the native name, which the caller converts to a string and does
		/// not free.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getName( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_setName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setName( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string value );

		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_getWidthAndHeight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getWidthAndHeight( void* thisObject, out int width, out int height );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_setWidthAndHeight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setWidthAndHeight( void* thisObject, int width, int height );

		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_getFormatListCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getFormatListCount( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_getFormatListData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getFormatListData( void* thisObject, void* outList );
		/// <summary>
		/// pf points to format_count formats; for example, a definition with two formats passes a
		/// two-entry buffer and 2.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionTechnique_TextureDefinition_setFormatList", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setFormatList( void* thisObject, void* pf, int format_count );
	}
}
