/*
 * Narrows a particle emitter pointer to a ring emitter, then reads or writes the ring's inner size
 * as a Vec2.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRingEmitter
	{
		/// <summary>
		/// The result is the pointer to pass as _this to getInnerSize and setInnerSize.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRingEmitter_castFromParticleEmitter", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* castFromParticleEmitter(
			void* source);

		/// <summary>
		/// The getter writes into an out Vec2, and setInnerSize passes its Vec2 by reference.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRingEmitter_getInnerSize", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void getInnerSize(
			void* _this,
			out Vec2 value);

		[DllImport("OgreMain", EntryPoint = "OgreRingEmitter_setInnerSize", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setInnerSize(
			void* _this,
			ref Vec2 value);
	}
}
