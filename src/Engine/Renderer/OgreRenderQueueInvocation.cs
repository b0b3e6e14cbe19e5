/*
 * Declares the native OgreMain entry points that read and change whether a render queue invocation
 * suppresses shadows. The invocation pointer is the one that OgreRenderQueueInvocationSequence.add
 * returns.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRenderQueueInvocation
	{
		/// <summary>
		/// The flag crosses the boundary as a single byte in both directions because of U1
		/// marshalling.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderQueueInvocation_getSuppressShadows", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool getSuppressShadows(
			void* _this);

		[DllImport("OgreMain", EntryPoint = "OgreRenderQueueInvocation_setSuppressShadows", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setSuppressShadows(
			void* _this,
			[MarshalAs(UnmanagedType.U1)] bool value);
	}
}
