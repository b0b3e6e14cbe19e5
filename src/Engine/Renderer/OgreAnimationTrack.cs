/*
 * Binds three native calls on an animation track that is passed as an untyped pointer: one reads
 * its integer handle, one runs an optimise step, and one counts its key frames.
 */
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
namespace Engine.Renderer
{
	[StructLayout( LayoutKind.Sequential, Size = 1 )]
	unsafe struct OgreAnimationTrack
	{
		[DllImport( "OgreMain", EntryPoint = "OgreAnimationTrack_getHandle", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getHandle( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimationTrack_optimise", CallingConvention = CallingConvention.Cdecl )]
		public static extern void optimise( void* _this );

		/// <summary>
		/// The count is a 16-bit unsigned value, so it lies between 0 and 65535 and never arrives
		/// negative.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAnimationTrack_getNumKeyFrames", CallingConvention = CallingConvention.Cdecl )]
		public static extern ushort getNumKeyFrames( void* _this );
	}
}
