/*
 * Reads a native keyframe's time value through a single cdecl import.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreKeyFrame
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreKeyFrame_getTime")]
		public static unsafe extern float getTime( void* _this );
	}
}
