/*
 * Declares bindings to native helpers for vertex element types: byte size, component count,
 * building a multi-component type from a base type and count, recovering the base type, and
 * converting a colour. They take no _this handle and are not marked unsafe, because they pass only
 * enums, integers and a ref ColorValue.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	struct OgreVertexElement
	{
		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_getTypeSize",
			CallingConvention = CallingConvention.Cdecl )]
		public static extern Int32 getTypeSize(
			VertexElementType type );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_getTypeCount",
			CallingConvention = CallingConvention.Cdecl )]
		public static extern Int32 getTypeCount(
			VertexElementType type );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_multiplyTypeCount",
			CallingConvention = CallingConvention.Cdecl )]
		public static extern VertexElementType multiplyTypeCount(
			VertexElementType baseType,
			Int32 count );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_getBaseType",
			CallingConvention = CallingConvention.Cdecl )]
		public static extern VertexElementType getBaseType(
			VertexElementType multiType );

		/// <summary>
		/// src is passed by reference, and the converted colour comes back as a UInt32 for the
		/// given dst type.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexElement_convertColourValue",
			CallingConvention = CallingConvention.Cdecl )]
		public static extern UInt32 convertColourValue(
			ref ColorValue src, VertexElementType dst );
	}
}
