/*
 * Declares the native entry points in the OgreMain library that act on a billboard set, for calls
 * from unsafe managed code. Every function uses the Cdecl convention and takes the native object
 * as an untyped pointer A in first position, so the caller owns that handle and passes it to each
 * call. Setters and getters come in pairs over the same property. Vector, colour and size values
 * cross by reference, so their managed layouts must match what the native side reads and writes.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace OgreInterop2
{
	/// <summary>
	/// Holds only static extern methods and no fields, so it carries no state of its own.
	/// </summary>
	internal struct BillboardSetNative
	{
		/// <summary>
		/// Returns a pointer for use with movable-object functions. Any pointer conversion happens
		/// on the native side, not by reinterpreting A in managed code.
		/// </summary>
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_castToMovableObject", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void* castToMovableObject( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_createBillboard", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void* createBillboard( void* A, ref Vec3 a, ref ColorValue B );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getSortingEnabled", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool getSortingEnabled( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setSortingEnabled", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setSortingEnabled( void* A, [MarshalAs(UnmanagedType.U1)] bool a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getBillboardOrigin", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe Engine.Renderer.Billboard.Origin getBillboardOrigin( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setBillboardOrigin", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setBillboardOrigin( void* A, Engine.Renderer.Billboard.Origin a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getBillboardRotationType", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe Engine.Renderer.Billboard.RotationType getBillboardRotationType( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setBillboardRotationType", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setBillboardRotationType( void* A, Engine.Renderer.Billboard.RotationType a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getDefaultSize", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void getDefaultSize( void* A, out Vec2 a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setDefaultSize", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setDefaultSize( void* A, ref Vec2 a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getMaterialName", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe IntPtr getMaterialName( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setMaterialName", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setMaterialName( void* A, [MarshalAs(UnmanagedType.LPWStr)] string a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setCustomParameter", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setCustomParameter( void* A, int a, ref Vec4 B );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getCullIndividually", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool getCullIndividually( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setCullIndividually", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setCullIndividually( void* A, [MarshalAs(UnmanagedType.U1)] bool a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getBillboardType", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe Engine.Renderer.Billboard.Type getBillboardType( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setBillboardType", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setBillboardType( void* A, Engine.Renderer.Billboard.Type a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getCommonDirection", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void* getCommonDirection( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setCommonDirection", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setCommonDirection( void* A, ref Vec3 a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getCommonUpVector", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void* getCommonUpVector( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setCommonUpVector", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setCommonUpVector( void* A, ref Vec3 a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_getUseAccurateFacing", CallingConvention=CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool getUseAccurateFacing( void* A );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_setUseAccurateFacing", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void setUseAccurateFacing( void* A, [MarshalAs(UnmanagedType.U1)] bool a );
		[DllImport("OgreMain", EntryPoint="OgreBillboardSet_updateBounds", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void _updateBounds( void* A );
	}
}
