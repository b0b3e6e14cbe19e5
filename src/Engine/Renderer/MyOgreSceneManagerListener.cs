/*
 * Binds a native listener that calls managed code back with a light, a camera and an iteration
 * number; New builds it around that one callback and Delete frees it.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Engine.Renderer
{
	internal struct MyOgreSceneManagerListener
	{
		/// <summary>
		/// The callback delegate must stay referenced on the managed side until Delete, because
		/// native code keeps only its function pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManagerListener_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* New( shadowTextureCasterPreViewProjDelegate shadowTextureCasterPreViewProj );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManagerListener_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void Delete( void* _this );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void shadowTextureCasterPreViewProjDelegate( void* light, void* camera, int iteration );

	}

}
