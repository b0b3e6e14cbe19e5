/*
 * Binds native calls that place and query a scene node: setting position, orientation, scale and
 * visibility, forcing an update, reading the world bounding box, and attaching or detaching
 * movable objects. Vectors cross by ref or out as Vec3 structs, and booleans cross as single
 * bytes.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Interop.SceneNode
{
	internal struct SceneNodeInterop
	{
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreSceneNode_setPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreSceneNode_setPosition( void* sceneNode, ref Vec3 position );

		/// <summary>
		/// Orientation is passed as OgreInterop2.QuaternionData, not as an engine math type, so
		/// callers convert it before making this call.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreSceneNode_setOrientation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreSceneNode_setOrientation( void* sceneNode, ref OgreInterop2.QuaternionData orientation );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreSceneNode_setScale", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreSceneNode_setScale( void* sceneNode, ref Vec3 scale );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreSceneNode_setVisible", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreSceneNode_setVisible( void* sceneNode, [MarshalAs( UnmanagedType.U1 )] bool visible );

		/// <summary>
		/// Both flags are sent as one byte each to match native one-byte bools.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreSceneNode_update", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreSceneNode_update( void* sceneNode, [MarshalAs( UnmanagedType.U1 )] bool updateChildren, [MarshalAs( UnmanagedType.U1 )] bool parentHasChanged );

		/// <summary>
		/// The native side writes all three outputs; check isNull before treating minimum and
		/// maximum as real bounds.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreSceneNode_getWorldAABB", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreSceneNode_getWorldAABB( void* sceneNode, out Vec3 minimum, out Vec3 maximum, [MarshalAs( UnmanagedType.U1 )] out bool isNull );

		/// <summary>
		/// Takes raw pointers to the node and the object; detachObject expects the same object
		/// pointer.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreSceneNode_attachObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreSceneNode_attachObject( void* sceneNode, void* movableObject );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreSceneNode_detachObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreSceneNode_detachObject( void* sceneNode, void* movableObject );
	}
}
