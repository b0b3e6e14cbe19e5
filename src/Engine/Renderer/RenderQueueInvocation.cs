#region Using directives
using Engine.Utils;
using OgreInterop2;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// A 'script' of compositor passes which will be executed
	/// for a given render queue group.
	/// </summary>
	public sealed class RenderQueueInvocation
	{
		unsafe RenderQueueInvocationNative* ObjectPointer;

		internal unsafe RenderQueueInvocation( RenderQueueInvocationNative* ptr )
		{
			ObjectPointer = ptr;
		}

		/// <summary>
		/// Suppress shadows in this render queue group.
		/// </summary>
		/// <remarks>
		/// If you set this on a group which is doing the main rendering step,
		/// it will instruct ShadowCompositors to render depth buffers rather
		/// than full shadow maps, if you're using a technique which does that.
		/// By default render queues which have this set will not render shadows
		/// at all, which increases performance but means that there will be gaps
		/// in the shadow maps where shadow receiving occurs.
		/// If you want to suppress shadows receiving in another pass, for example
		/// a special alpha effect pass which looks better without being in shadow,
		/// use setShadowParam with the 'receiver' value on the RQ invocation for that
		/// compositor pass instead.
		/// </remarks>
		public unsafe bool SuppressShadows
		{
			get
			{
				return RenderQueueInvocationNative.getSuppressShadows( ObjectPointer );
			}
			set
			{
				RenderQueueInvocationNative.setSuppressShadows( ObjectPointer, value );
			}
		}
	}
}
