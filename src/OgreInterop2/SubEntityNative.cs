/*
 * Declares cdecl bindings into the native OgreMain library for a sub-entity's material name,
 * custom parameters, lightmap, vertex data and clip-plane flag. Each one takes the native object
 * as a raw pointer with no managed checking.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace OgreInterop2
{
	internal struct SubEntityNative
	{
		/// <summary>
		/// The material name comes back as an IntPtr that the marshaller leaves unconverted and
		/// unfreed, while setMaterialName sends a UTF-16 copy that lives only for the call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_getMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getMaterialName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_setMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setMaterialName( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_setCustomParameter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setCustomParameter( void* _this, int index, ref Vec4 value );

		/// <summary>
		/// Takes a second raw pointer for the texture unit alongside the Vec4 passed by reference;
		/// neither pointer is checked before it reaches native code.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_setLightmap", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setLightmap( void* _this, void* textureUnit, ref Vec4 tileOffsetScale );

		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_getVertexDataForBinding", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getVertexDataForBinding( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_getAllowFrustumGlobalClipPlanes", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getAllowFrustumGlobalClipPlanes( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_setAllowFrustumGlobalClipPlanes", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAllowFrustumGlobalClipPlanes( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );
	}
}
