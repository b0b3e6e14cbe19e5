/*
 * Exposes a native compositor pass: its type, material name, numbered inputs and a numeric
 * identifier. Enum values cross as their underlying integers, so CompositionPass.PassType must
 * keep the same values as the native enum. Names are sent as wide strings but come back as raw
 * pointers that the caller converts.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct CompositionPassNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_getType", CallingConvention = CallingConvention.Cdecl )]// PassType getType() const;
		public static extern unsafe CompositionPass.PassType getType( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_setType", CallingConvention = CallingConvention.Cdecl )]// void setType(PassType type);
		public static extern unsafe void setType( void* thisObject, CompositionPass.PassType type );

		/// <summary>
		/// The returned pointer points to native string data, which the marshaller neither copies
		/// nor frees.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_getMaterialName", CallingConvention = CallingConvention.Cdecl )]//const String& getMaterialName() const
		public static extern unsafe IntPtr getMaterialName( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_setMaterialName", CallingConvention = CallingConvention.Cdecl )]// void setMaterialName(const String& matName);
		public static extern unsafe void setMaterialName( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )] string matName );

		/// <summary>
		/// index selects which input slot of the pass receives the named input.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_setInput", CallingConvention = CallingConvention.Cdecl )]// void setInput(size_t index, const String& input);
		public static extern unsafe void setInput( void* thisObject, int index, [MarshalAs( UnmanagedType.LPWStr )] string input );

		/// <summary>
		/// The identifier is an unsigned 32-bit value on both sides of the call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_getIdentifier", CallingConvention = CallingConvention.Cdecl )]//uint32 getIdentifier()
		public static extern unsafe uint getIdentifier( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreCompositionPass_setIdentifier", CallingConvention = CallingConvention.Cdecl )]//void setIdentifier( uint32 val );
		public static extern unsafe void setIdentifier( void* thisObject, uint value );
	}
}
