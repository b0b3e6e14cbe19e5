/*
 * Reads and writes one bone of a native skeleton through its raw pointer. Local and derived
 * position and scale come back as pointers to native vectors that the caller must read.
 * Orientations, by contrast, are copied into an out QuaternionData, and the setters take their
 * values by reference. Manual control and the parent and child links let managed code pose bones
 * directly and walk or extend the hierarchy.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.MathEx;

namespace OgreInterop2
{
	internal struct NativeBone
	{
		/// <summary>
		/// Returns a raw pointer to the native name; the marshaller neither copies nor frees it, so
		/// the caller converts it to a string.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getName( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgreBone_getHandle", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe UInt16 getHandle( void* thisObject );


		/// <summary>
		/// Returns the address of the native local position rather than a copy, so read it at once
		/// instead of keeping the pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getPosition( void* thisObject );//const Vec3& getPosition() const;
		[DllImport( "OgreMain", EntryPoint = "OgreBone_setPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setPosition( void* thisObject, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreBone_getOrientation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getOrientation( void* thisObject, out QuaternionData returnValue );//! local orientation relative to parent 
		[DllImport( "OgreMain", EntryPoint = "OgreBone_setOrientation", CallingConvention = CallingConvention.Cdecl )]//     void setOrientation(const Quat& value);
		public static extern unsafe void setOrientation( void* thisObject, ref QuaternionData value );

		[DllImport( "OgreMain", EntryPoint = "OgreBone_getScale", CallingConvention = CallingConvention.Cdecl )]//const Vec3& getScale() const;
		public static extern unsafe void* getScale( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreBone_setScale", CallingConvention = CallingConvention.Cdecl )]//   void setScale(const Vec3& value);
		public static extern unsafe void setScale( void* thisObject, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreBone_isManuallyControlled", CallingConvention = CallingConvention.Cdecl )]//bool isManuallyControlled() const;
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool isManuallyControlled( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreBone_setManuallyControlled", CallingConvention = CallingConvention.Cdecl )]//void setManuallyControlled(bool controlled);
		public static extern unsafe void setManuallyControlled( void* thisObject, [MarshalAs( UnmanagedType.I1 )]bool controlled );

		/// <summary>
		/// The native camera-relative flag is not passed, so only the form without it can be called
		/// from here.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_getDerivedPosition", CallingConvention = CallingConvention.Cdecl )]//const Vec3& getDerivedPosition(bool cameraRelativeRendering = false) const;
		public static extern unsafe void* getDerivedPosition( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgreBone_getDerivedOrientation", CallingConvention = CallingConvention.Cdecl )]//const Quat& getDerivedOrientation() const;
		public static extern unsafe void getDerivedOrientation( void* thisObject, out QuaternionData returnValue );

		[DllImport( "OgreMain", EntryPoint = "OgreBone_getDerivedScale", CallingConvention = CallingConvention.Cdecl )]//const Vec3& getDerivedScale() const;
		public static extern unsafe void* getDerivedScale( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgreBone_getParent", CallingConvention = CallingConvention.Cdecl )]//const Node*
		public static extern unsafe void* getParent( void* thisObject );

		/// <summary>
		/// child is passed as a raw native node pointer, of the same kind that getParent returns.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreBone_addChild", CallingConvention = CallingConvention.Cdecl )]//virtual void addChild(Node* child);
		public static extern unsafe void addChild( void* thisObject, void* child );
	}
}
