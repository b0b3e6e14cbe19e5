/*
 * Binds a native movable object's operations in the OgreMain library to managed code: visibility,
 * render queue group, bounds and radius, shadow casting, static lighting, render queue submission
 * and distance-based visibility checks. Every entry point takes the raw native object pointer as
 * its first argument. Nothing here holds or checks that pointer, so the caller must keep the
 * object alive for the call. Only GetName adds managed logic, turning the pointer from getName2
 * into a string.
 */
using System;
using System.Runtime.InteropServices;

using Engine;
using Engine.MathEx;
using Engine.Renderer;

namespace Interop
{
	/// <summary>
	/// Holds no fields and serves only as a container for static Cdecl imports; it is unsafe
	/// because every signature passes native objects and cameras as void*. Bool parameters and
	/// returns use UnmanagedType.U1 so they cross as a single byte instead of the default four-byte
	/// Win32 BOOL. In addToCurrentRenderQueue the cellLightsInfo struct goes by ref whatever
	/// useCellLightsInfo says, so callers must always pass a variable. getBoundingBox writes both
	/// corners through out parameters.
	/// </summary>
	unsafe struct NativeMovableObject
	{
		//String getName() const;
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getName", CallingConvention = CallingConvention.Cdecl )]
		extern static IntPtr getName2( void* obj );

		//void setVisible( bool visible );
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_setVisible", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setVisible( void* obj, [MarshalAs( UnmanagedType.U1 )] bool visible );

		//RenderQueueGroups getRenderQueueGroup()
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getRenderQueueGroup", CallingConvention = CallingConvention.Cdecl )]
		public extern static RenderQueueGroups getRenderQueueGroup( void* obj );
		//void setRenderQueueGroup( RenderQueueGroups queueID );
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_setRenderQueueGroup", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setRenderQueueGroup( void* obj, RenderQueueGroups queueID );

		//void getBoundingBox( Vec3& min, Vec3& max );
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getBoundingBox", CallingConvention = CallingConvention.Cdecl )]
		public extern static void getBoundingBox( void* obj, out Vec3 min, out Vec3 max );

		//bool getCastShadows();
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getCastShadows", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public extern static bool getCastShadows( void* obj );
		//void setCastShadows( bool enabled );
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_setCastShadows", CallingConvention = CallingConvention.Cdecl )]
		public extern static void setCastShadows( void* obj, [MarshalAs( UnmanagedType.U1 )] bool enabled );

		//void SetUseStaticLighting(bool enable);
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_SetUseStaticLighting", CallingConvention = CallingConvention.Cdecl )]
		public extern static void SetUseStaticLighting( void* obj, [MarshalAs( UnmanagedType.U1 )] bool enable );

		//bool addToCurrentRenderQueue( _IrradianceVolumeCellLightsInfo irradianceCellLightsInfoSource, bool allowLightlessQueue )
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_addToCurrentRenderQueue", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public extern static bool addToCurrentRenderQueue( void* obj, void* camera,
			[MarshalAs( UnmanagedType.U1 )] bool useCellLightsInfo, ref _IrradianceVolumeCellLightsInfo cellLightsInfo,
			[MarshalAs( UnmanagedType.U1 )] bool allowLightlessQueue, float value,
			[MarshalAs( UnmanagedType.U1 )] bool option );

		//float getBoundingRadius()
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_getBoundingRadius", CallingConvention = CallingConvention.Cdecl )]
		public extern static float getBoundingRadius( void* obj );

		//bool checkVisibilityByRenderingDistance( Camera camera, float renderingDistanceOverride )
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_checkVisibilityByRenderingDistance", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public extern static bool checkVisibilityByRenderingDistance( void* obj, void* camera, float renderingDistanceOverride );

		//bool isExistsPassWithEnabledLighting()
		[DllImport( "OgreMain", EntryPoint = "OgreMovableObject_isExistsPassWithEnabledLighting", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public extern static bool isExistsPassWithEnabledLighting( void* obj );

		////////////

		public static unsafe string GetName( void* obj )
		{
			// getName2 stays private, so callers get a managed string, which ReadOutString builds
			// from the raw native pointer.
			return OgreInterop2.NativeBridge.ReadOutString( getName2( obj ) );
		}
	}
}
