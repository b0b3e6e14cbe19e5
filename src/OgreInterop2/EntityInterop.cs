/*
 * Binds native functions of the OgreMain library that act on an entity passed as an untyped
 * pointer. They cast it to its movable-object base and reach its sub-entities, skeleton, animation
 * states, vertex data and manual LOD levels. They also set its material, LOD bias and custom
 * bounds, and let one entity share a skeleton instance with another. Returned objects come back as
 * raw void pointers with no managed wrapping.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace OgreInterop2
{
	unsafe struct EntityInterop
	{
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_castToMovableObject" )]
		public static extern void* castToMovableObject( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_setMaterialName" )]
		public static extern void setMaterialName( void* self, [MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_getNumSubEntities" )]
		public static extern int getNumSubEntities( void* self );

		/// <summary>
		/// index is forwarded unchecked, and getNumSubEntities gives the count to pair it with.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_getSubEntity" )]
		public static extern void* getSubEntity( void* self, int index );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_getMeshLodIndex" )]
		public static extern int getMeshLodIndex( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_setMeshLodBias" )]
		public static extern void setMeshLodBias( void* self, float factor, int maximum, int minimum );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_getSkeleton" )]
		public static extern void* getSkeleton( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_updateAnimation" )]
		public static extern void _updateAnimation( void* self, [MarshalAs( UnmanagedType.U1 )] bool autoFrameCountZeroCheck );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_shareSkeletonInstanceWith" )]
		public static extern void shareSkeletonInstanceWith( void* self, void* entity );

		/// <summary>
		/// Native code calls this with one pointer per animation state. The marshaller keeps the
		/// delegate passed to getAnimationStates alive only for that call, so if native code kept
		/// the pointer, the caller would have to hold a reference to the delegate.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getAnimationStatesDelegete( IntPtr animationState );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_getAnimationStates" )]
		public static extern void getAnimationStates( void* self, getAnimationStatesDelegete callback );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_RemoveLightFromIrrandianceVolumeLists" )]
		public static extern void RemoveLightFromIrrandianceVolumeLists( void* self, void* light );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_getVertexDataForBinding" )]
		public static extern void* getVertexDataForBinding( void* self );

		/// <summary>
		/// box and center are passed by reference, so native code reads the Vec3 fields in place.
		/// Their managed layout must match what the native function expects.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_setCustomBoundsAndRadius" )]
		public static extern void setCustomBoundsAndRadius( void* self, ref Vec3 box, ref Vec3 center,
			float radius );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_getManualLodLevel" )]
		public static extern void* getManualLodLevel( void* self, int lodLevel );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreEntity_getNumManualLodLevels" )]
		public static extern int getNumManualLodLevels( void* self );
	}
}
