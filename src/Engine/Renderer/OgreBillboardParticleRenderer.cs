/*
 * Binds the native settings of a billboard-based particle renderer: accurate facing, billboard
 * type, origin and rotation type, the common direction and up vector, and point rendering.
 * castFromParticleSystemRenderer turns a generic renderer pointer into the one these calls expect
 * as _this. Enum settings cross as integers taken from the managed Billboard types. Vectors are
 * set by reference but read back as raw pointers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
namespace Engine.Renderer
{
	[StructLayout( LayoutKind.Sequential, Size = 1 )]
	unsafe struct OgreBillboardParticleRenderer
	{
		/// <summary>
		/// The cast runs natively, so the returned pointer, not source, must be passed as _this to
		/// the other calls in this struct.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_castFromParticleSystemRenderer", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* castFromParticleSystemRenderer( void* source );

		/// <summary>
		/// U1 matches the native one-byte bool, where the default marshalling would expect four
		/// bytes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getUseAccurateFacing", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool getUseAccurateFacing( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setUseAccurateFacing", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setUseAccurateFacing( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );

		/// <summary>
		/// Billboard.Type, Billboard.Origin and Billboard.RotationType are passed as integers, so
		/// their member values must match the native enums one for one.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getBillboardType", CallingConvention = CallingConvention.Cdecl )]
		public static extern Billboard.Type getBillboardType( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setBillboardType", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setBillboardType( void* _this, Billboard.Type value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getBillboardOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern Billboard.Origin getBillboardOrigin( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setBillboardOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setBillboardOrigin( void* _this, Billboard.Origin value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getBillboardRotationType", CallingConvention = CallingConvention.Cdecl )]
		public static extern Billboard.RotationType getBillboardRotationType( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setBillboardRotationType", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setBillboardRotationType( void* _this, Billboard.RotationType value );

		/// <summary>
		/// This getter returns an untyped pointer to the direction instead of a Vec3 copy. The
		/// setter takes a Vec3 by reference, so reads and writes use different forms.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getCommonDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getCommonDirection( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setCommonDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setCommonDirection( void* _this, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_getCommonUpVector", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getCommonUpVector( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setCommonUpVector", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setCommonUpVector( void* _this, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_isPointRenderingEnabled", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool isPointRenderingEnabled( void* _this );

		/// <summary>
		/// The flag is sent as one byte to match the native bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboardParticleRenderer_setPointRenderingEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setPointRenderingEnabled( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );
	}
}
