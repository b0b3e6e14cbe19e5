/*
 * Declares the native functions that read and change one billboard's rotation, position, size,
 * colour and texture coordinates, and each takes the native object pointer as its first argument.
 * Every call goes through DllImport to the OgreMain library with the Cdecl convention, so each
 * managed signature has to match its exported function argument for argument. The struct holds no
 * state, and callers supply the pointer on every call.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace OgreInterop2
{
	unsafe struct BillboardNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_getRotation", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getRotation( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_setRotation", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setRotation( void* _this, float a );
		/// <summary>
		/// Returns an untyped native pointer instead of a copied value, so the caller decides how
		/// to read it.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_getPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getPosition( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_setPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setPosition( void* _this, ref Vec3 position );
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_setDimensions", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setDimensions( void* _this, ref Vec2 dimensions );
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_resetDimensions", CallingConvention = CallingConvention.Cdecl )]
		public static extern void resetDimensions( void* _this );
		/// <summary>
		/// MarshalAs U1 reads the native result as a single byte, where default bool marshalling
		/// would read a four-byte value.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_hasOwnDimensions", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool hasOwnDimensions( void* _this );
		/// <summary>
		/// The call returns nothing itself: native code writes the size into result through the out
		/// parameter.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_getOwnDimensions", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getOwnDimensions( void* _this, out Vec2 result );
		/// <summary>
		/// Dereferencing the returned pointer copies the colour into a managed value as it stands
		/// at that moment.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_getColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern ColorValue* getColour( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_setColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setColour( void* _this, ref ColorValue colour );
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_getTexcoordIndex", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getTexcoordIndex( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_setTexcoordIndex", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setTexcoordIndex( void* _this, int texcoordIndex );
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_getTexcoordRect", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getTexcoordRect( void* _this );
		/// <summary>
		/// The rectangle is passed by ref, so native code reads it from the caller's memory during
		/// the call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_setTexcoordRect", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setTexcoordRect( void* _this, ref Rect uvRect );
		[DllImport( "OgreMain", EntryPoint = "OgreBillboard_isUseTexcoordRect", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isUseTexcoordRect( void* _this );
	}
}
