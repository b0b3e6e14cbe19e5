/*
 * Creates and destroys a native dummy movable object through OgreMain and converts it to a
 * movable-object pointer. New takes the root pointer, and Delete releases the pointer that New
 * returned.
 */
using System.Runtime.InteropServices;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	unsafe struct OgreDummyMovableObject
	{
		[DllImport( "OgreMain", EntryPoint = "OgreDummyMovableObject_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			castToMovableObject( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreDummyMovableObject_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			New( void* root );

		[DllImport( "OgreMain", EntryPoint = "OgreDummyMovableObject_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			Delete( void* _this );
	}
}
