/*
 * Binds the native calls on a billboard set, which creates billboards and holds their shared
 * settings: sorting, origin and rotation type, default size, material, per-billboard culling,
 * billboard type, common vectors, accurate facing and a bounds update. Each call takes the set as
 * an untyped pointer, and castToMovableObject gives the pointer to use with movable object
 * bindings. Getters either copy into out parameters, return raw pointers, or return raw string
 * pointers, depending on the member.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
namespace Engine.Renderer
{
	[StructLayout( LayoutKind.Sequential, Size = 1 )]
	unsafe struct OgreBillboardSet
	{
		/// <summary>
		/// The conversion is done natively, so use the result rather than _this where a movable
		/// object pointer is expected.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* castToMovableObject( void* _this );

		/// <summary>
		/// The position and colour go by reference, so the native side reads the caller's Vec3 and
		/// ColorValue in place, and the returned untyped pointer refers to the new billboard.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_createBillboard", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createBillboard( void* _this, ref Vec3 position, ref ColorValue color );

		/// <summary>
		/// U1 reads a one-byte bool instead of the default four-byte BOOL.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getSortingEnabled", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool getSortingEnabled( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setSortingEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSortingEnabled( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );

		/// <summary>
		/// Billboard.Origin crosses as its underlying integer, so its numbering must match the
		/// native enum.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getBillboardOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern Billboard.Origin getBillboardOrigin( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setBillboardOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setBillboardOrigin( void* _this, Billboard.Origin value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getBillboardRotationType", CallingConvention = CallingConvention.Cdecl )]
		public static extern Billboard.RotationType getBillboardRotationType( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setBillboardRotationType", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setBillboardRotationType( void* _this, Billboard.RotationType value );

		/// <summary>
		/// The size is copied into the caller's Vec2, while the setter takes one by reference.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getDefaultSize", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getDefaultSize( void* _this, out Vec2 value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setDefaultSize", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setDefaultSize( void* _this, ref Vec2 value );

		/// <summary>
		/// A raw IntPtr is returned, which the marshaller neither converts nor frees, so turning it
		/// into text is the caller's job.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getMaterialName( void* _this );

		/// <summary>
		/// The managed string is marshalled as a null-terminated UTF-16 buffer that lives only for
		/// the call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setMaterialName( void* _this, [ MarshalAs( UnmanagedType.LPWStr ) ] string value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getCullIndividually", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool getCullIndividually( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setCullIndividually", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setCullIndividually( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );

		/// <summary>
		/// Billboard.Type is passed as an integer, so its member values must line up with the
		/// native side.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getBillboardType", CallingConvention = CallingConvention.Cdecl )]
		public static extern Billboard.Type getBillboardType( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setBillboardType", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setBillboardType( void* _this, Billboard.Type value );

		/// <summary>
		/// This getter returns an untyped pointer instead of a Vec3 copy, so the caller
		/// dereferences it, while setCommonDirection takes a Vec3 by reference.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getCommonDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getCommonDirection( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setCommonDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setCommonDirection( void* _this, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getCommonUpVector", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getCommonUpVector( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setCommonUpVector", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setCommonUpVector( void* _this, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_getUseAccurateFacing", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool getUseAccurateFacing( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_setUseAccurateFacing", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setUseAccurateFacing( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );

		/// <summary>
		/// The managed name has a leading underscore while the entry point is
		/// OgreBillboardSet_updateBounds, so a search by either name must allow for the difference.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardSet_updateBounds", CallingConvention = CallingConvention.Cdecl )]
		public static extern void _updateBounds( void* _this );
	}
}
