/*
 * Binds native entity operations in OgreMain: sub-entities, mesh LOD, skeleton and animation,
 * vertex data and custom bounds. Each call takes the native entity pointer first. Indexed getters
 * pair with count calls, getSubEntity with getNumSubEntities and getManualLodLevel with
 * getNumManualLodLevels. Animation states come back through a callback rather than as a return
 * value.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	unsafe struct OgreEntity
	{
		[DllImport( "OgreMain", EntryPoint = "OgreEntity_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			castToMovableObject( void* _this );

		/// <summary>
		/// LPWStr passes the material name as a null-terminated UTF-16 string.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreEntity_setMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setMaterialName( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string value );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_getNumSubEntities", CallingConvention = CallingConvention.Cdecl )]
		public static extern int
			getNumSubEntities( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_getSubEntity", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			getSubEntity( void* _this, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_getMeshLodIndex", CallingConvention = CallingConvention.Cdecl )]
		public static extern int
			getMeshLodIndex( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_setMeshLodBias", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setMeshLodBias( void* _this, float factor, int maxDetailIndex, int minDetailIndex );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_getSkeleton", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			getSkeleton( void* _this );

		/// <summary>
		/// The managed name differs from the exported symbol, and only EntryPoint decides which
		/// native function is bound. The flag crosses as one byte.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreEntity_updateAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			_updateAnimation( void* _this, [MarshalAs( UnmanagedType.U1 )] bool forceFullUpdate );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_shareSkeletonInstanceWith", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			shareSkeletonInstanceWith( void* _this, void* entity );

		/// <summary>
		/// Native code calls back with a raw animation-state pointer, and the Cdecl attribute makes
		/// the marshalled function pointer use the native calling convention.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void
			getAnimationStatesDelegete( IntPtr animationState );

		/// <summary>
		/// This call keeps the delegate reachable only until it returns, so the callback must do
		/// its work synchronously. A caller that wants the states afterwards has to collect them
		/// inside the callback.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreEntity_getAnimationStates", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			getAnimationStates( void* _this, getAnimationStatesDelegete callback );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_RemoveLightFromIrrandianceVolumeLists", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			RemoveLightFromIrrandianceVolumeLists( void* _this, void* light );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_getVertexDataForBinding", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			getVertexDataForBinding( void* _this );

		/// <summary>
		/// Both corners are passed by reference, so native code reads the caller's Vec3 values
		/// directly along with the radius.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreEntity_setCustomBoundsAndRadius", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setCustomBoundsAndRadius( void* _this, ref Vec3 boundsMin, ref Vec3 boundsMax, float radius );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_getManualLodLevel", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			getManualLodLevel( void* _this, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreEntity_getNumManualLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static extern int
			getNumManualLodLevels( void* _this );
	}
}
