/*
 * Binds the native accessors of an animation state: its name, length, enabled and loop flags, time
 * position, weight, an end test and a time advance. Every function takes the state as an untyped
 * pointer first. The getter and setter pairs are independent calls, and addTime takes a delta
 * where setTimePosition takes an absolute value.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
namespace Engine.Renderer
{
	[StructLayout( LayoutKind.Sequential, Size = 1 )]
	unsafe struct OgreAnimationState
	{
		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_getAnimationName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getAnimationName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_getLength", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getLength( void* _this );

		/// <summary>
		/// MarshalAs U1 reads the result as a one-byte bool. Without it the marshaller would expect
		/// a four-byte Win32 BOOL and could read bytes the native side never set.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_getEnabled", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool getEnabled( void* _this );

		/// <summary>
		/// The argument is sent as a single byte, which matches the one-byte bool that the getters
		/// read.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_setEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setEnabled( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_getLoop", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool getLoop( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_setLoop", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setLoop( void* _this, [ MarshalAs( UnmanagedType.U1 ) ] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_getTimePosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getTimePosition( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_setTimePosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setTimePosition( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_getWeight", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getWeight( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_setWeight", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setWeight( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_hasEnded", CallingConvention = CallingConvention.Cdecl )]
		[ return: MarshalAs( UnmanagedType.U1 ) ]
		public static extern bool hasEnded( void* _this );

		/// <summary>
		/// The float is an amount added to the current position, unlike setTimePosition, which
		/// replaces the position outright.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAnimationState_addTime", CallingConvention = CallingConvention.Cdecl )]
		public static extern void addTime( void* _this, float time );
	}
}
