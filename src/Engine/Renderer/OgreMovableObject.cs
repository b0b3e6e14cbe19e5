/*
 * Binds functions exported by the native OgreMain library that act on a movable scene object. Each
 * function takes that object's native pointer as its first argument and uses the Cdecl calling
 * convention. Every boolean argument and result crosses the boundary as a one-byte value through
 * U1 marshalling. The name getter is the one member with managed code: it passes the native string
 * pointer to OgreNativeWrapper.GetOutString.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	internal unsafe struct OgreMovableObject
	{
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getName", CallingConvention = CallingConvention.Cdecl )]
		static extern IntPtr getName2( void* _this );
		/// <summary>
		/// The raw pointer from getName2 is freed inside GetOutString, so it is not kept or reused
		/// here.
		/// </summary>
		public static string getName( void* _this ) { return OgreNativeWrapper.GetOutString( getName2( _this ) ); }

		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_setVisible", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setVisible( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getRenderQueueGroup", CallingConvention = CallingConvention.Cdecl )]
		public static extern RenderQueueGroups getRenderQueueGroup( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_setRenderQueueGroup", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setRenderQueueGroup( void* _this, RenderQueueGroups value );

		/// <summary>
		/// The native call writes both corners of the box into the caller's variables through the
		/// out parameters.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getBoundingBox", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getBoundingBox( void* _this, out Vec3 boundsMin, out Vec3 boundsMax );

		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getCastShadows", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool getCastShadows( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_setCastShadows", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setCastShadows( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_SetUseStaticLighting", CallingConvention = CallingConvention.Cdecl )]
		public static extern void SetUseStaticLighting( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// The cell lights info is passed by reference, so native code works on the caller's own
		/// struct rather than a copy. The success flag comes back as a one-byte boolean.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_addToCurrentRenderQueue", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool addToCurrentRenderQueue( void* _this, void* camera, [MarshalAs( UnmanagedType.U1 )] bool irradianceVolume,
			ref _IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo, [MarshalAs( UnmanagedType.U1 )] bool needResetIrradianceVolumeLights,
			float irradianceVolumePowerStep, [MarshalAs( UnmanagedType.U1 )] bool isOgreEntity );

		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getBoundingRadius", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getBoundingRadius( void* _this );

		/// <summary>
		/// Sends the camera pointer and a distance to native code, which returns the visibility
		/// decision.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_checkVisibilityByRenderingDistance", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool checkVisibilityByRenderingDistance( void* _this, void* camera, float renderingDistance );

		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_isExistsPassWithEnabledLighting", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isExistsPassWithEnabledLighting( void* _this );
	}
}
