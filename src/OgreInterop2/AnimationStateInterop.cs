/*
 * Declares the native entry points of the OgreMain library for one animation state object, each
 * taking that object as an untyped pointer in its first argument. The struct holds no data and
 * only groups static extern methods, so every call passes straight through to native code with the
 * cdecl convention. Getter and setter pairs read and write the enabled flag, looping, time
 * position and weight. The blend-mask functions create, query, fill and remove per-bone weights on
 * the same object.
 */
using System;
using System.Runtime.InteropServices;

namespace OgreInterop2
{
	unsafe struct AnimationStateInterop
	{
		/// <summary>
		/// Returns a pointer to native text rather than a managed string, so the caller has to
		/// convert it. The declaration does not show who frees that text.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_getAnimationName" )]
		public static extern IntPtr getAnimationName( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_getLength" )]
		public static extern float getLength( void* self );

		/// <summary>
		/// U1 marshals the result as a single byte, matching a native one-byte bool. The default
		/// four-byte bool marshalling would read three bytes more than the native side returns.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_getEnabled" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool getEnabled( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_setEnabled" )]
		public static extern void setEnabled( void* self, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_getLoop" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool getLoop( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_setLoop" )]
		public static extern void setLoop( void* self, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_getTimePosition" )]
		public static extern float getTimePosition( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_setTimePosition" )]
		public static extern void setTimePosition( void* self, float value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_getWeight" )]
		public static extern float getWeight( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_setWeight" )]
		public static extern void setWeight( void* self, float value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_hasEnded" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool hasEnded( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_addTime" )]
		public static extern void addTime( void* self, float offset );

		/// <summary>
		/// numWeights sets how many per-bone entries the mask gets, and each starts at
		/// initialWeight. setBlendMaskEntry and getBlendMaskEntry then address entries by
		/// boneIndex, which is passed to native code as given with no managed check.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_createBlendMask" )]
		public static extern void createBlendMask( void* self, int numWeights, float initialWeight );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_destroyBlendMask" )]
		public static extern void destroyBlendMask( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_hasBlendMask" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool hasBlendMask( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_setBlendMaskEntry" )]
		public static extern void setBlendMaskEntry( void* self, int boneIndex, float weight );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreAnimationState_getBlendMaskEntry" )]
		public static extern float getBlendMaskEntry( void* self, int boneIndex );
	}
}
