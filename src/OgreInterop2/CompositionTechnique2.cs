/*
 * Declares native entry points for working with a composition technique: creating texture
 * definitions and target passes, counting them and fetching them by index, and getting the output
 * target pass. Every call passes the native technique as thisObject and returns raw native
 * pointers, so the managed side never owns what these calls return or create.
 */
using System.Runtime.InteropServices;

namespace OgreInterop2
{
	internal struct CompositionTechnique2
	{
		[DllImport( NativeLibrary.library, EntryPoint = "OgreCompositionTechnique_createTextureDefinition", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* createTextureDefinition( void* thisObject,
			[MarshalAs( UnmanagedType.LPWStr )] string name );
		[DllImport( NativeLibrary.library, EntryPoint = "OgreCompositionTechnique_createTargetPass", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* createTargetPass( void* thisObject );

		/// <summary>
		/// Each count function goes with the index getter below it, so callers can walk texture
		/// definitions and target passes by position.
		/// </summary>
		[DllImport( NativeLibrary.library, EntryPoint = "OgreCompositionTechnique_getNumTextureDefinitions", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe int getNumTextureDefinitions( void* thisObject );
		[DllImport( NativeLibrary.library, EntryPoint = "OgreCompositionTechnique_getTextureDefinition", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* getTextureDefinition( void* thisObject, int index );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreCompositionTechnique_getNumTargetPasses", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe int getNumTargetPasses( void* thisObject );
		[DllImport( NativeLibrary.library, EntryPoint = "OgreCompositionTechnique_getTargetPass", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* getTargetPass( void* thisObject, int index );
		[DllImport( NativeLibrary.library, EntryPoint = "OgreCompositionTechnique_getOutputTargetPass", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* getOutputTargetPass( void* thisObject );
	}
}
