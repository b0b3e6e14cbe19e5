/*
 * Binds the native settings of a billboard chain: the element and chain counts, the texture
 * coordinate direction and range, the vertex colour and texture coordinate flags, the dynamic flag
 * and the material name. Each call takes the chain as an untyped pointer, and castToMovableObject
 * converts that pointer on the native side for use with movable object bindings. Booleans cross as
 * single bytes, and the material name goes out as a UTF-16 string but comes back as a raw pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
namespace Engine.Renderer
{
	[StructLayout( LayoutKind.Sequential, Size = 1 )]
	unsafe struct OgreBillboardChain
	{
		/// <summary>
		/// The conversion is done on the native side, so use the result instead of _this wherever a
		/// movable object pointer is expected.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* castToMovableObject( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_getMaxChainElements", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getMaxChainElements( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_setMaxChainElements", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setMaxChainElements( void* _this, int value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_getNumberOfChains", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getNumberOfChains( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_setNumberOfChains", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setNumberOfChains( void* _this, int value );

		/// <summary>
		/// The enum crosses as its underlying integer, so BillboardChain.TexCoordDirection must
		/// number its members the same way the native side does.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_getTextureCoordDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern BillboardChain.TexCoordDirection getTextureCoordDirection( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_setTextureCoordDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setTextureCoordDirection( void* _this, BillboardChain.TexCoordDirection value );

		/// <summary>
		/// U1 reads a one-byte bool. The default four-byte BOOL marshalling would not match the
		/// native type.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_getUseTextureCoords", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool getUseTextureCoords( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_setUseTextureCoords", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setUseTextureCoords( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );

		/// <summary>
		/// This getter returns a typed pointer to native Range data instead of a copy, while the
		/// setter takes a Range by reference.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_getOtherTextureCoordRange", CallingConvention = CallingConvention.Cdecl )]
		public static extern Range* getOtherTextureCoordRange( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_setOtherTextureCoordRange", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setOtherTextureCoordRange( void* _this, ref Range value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_getUseVertexColours", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool getUseVertexColours( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_setUseVertexColours", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setUseVertexColours( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_getDynamic", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool getDynamic( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_setDynamic", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setDynamic( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );

		/// <summary>
		/// The name arrives as an IntPtr that the marshaller neither converts nor frees, so reading
		/// it is left to the caller.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_getMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getMaterialName( void* _this );

		/// <summary>
		/// LPWStr marshals the managed string as a null-terminated UTF-16 buffer that is valid only
		/// during the call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardChain_setMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setMaterialName( void* _this, [ MarshalAs( UnmanagedType.LPWStr ) ] string value );
	}
}
