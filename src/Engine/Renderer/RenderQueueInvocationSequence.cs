#region Using directives
using System.Collections.Generic;
using Engine.Utils;
using OgreInterop2;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// A sequence of render queue groups which should be invoked
	/// for a category of objects which share some properties.
	/// </summary>
	/// <remarks>
	/// For example, consider ordinary scene geometry vs transparent
	/// materials. The former is rendered front-to-back, and opaque, and should generally
	/// be rendered before the latter. Compositors which add passes to the scene
	/// will need to know whether what they're passes are supposed to be applied before or
	/// after the transparency pass - this is expressible as an order in the queue group
	/// list (relative to a given identifier) via the addQueueInvocation method.
	/// The group of render queue groups is identified by a string so that
	/// custom scene managers can use different render queue groups if they
	/// have to for some reason.
	/// </remarks>
	public sealed class RenderQueueInvocationSequence
	{
		unsafe RenderQueueInvocationSequenceInterop* ObjectPointer;

		List<RenderQueueInvocation> invocations = new List<RenderQueueInvocation>();

		internal unsafe RenderQueueInvocationSequence( RenderQueueInvocationSequenceInterop* ptr )
		{
			ObjectPointer = ptr;
		}

		/// <summary>
		/// Add a static queue invocation to a specific point in the sequence.
		/// </summary>
		/// <param name="renderQueueGroupID">The id of the render queue group to invoke. </param>
		/// <param name="invocationName">Name of the invocation; allows the creator
		/// to query the invocation to specify further options. Must be unique
		/// within the sequence.</param>
		/// <returns>A RenderQueueInvocation instance which you can use to reconfigure
		/// the behaviour of this invocation.</returns>
		public unsafe RenderQueueInvocation Add( InternalRenderQueueGroupID renderQueueGroupID, string invocationName )
		{
			RenderQueueInvocationNative* ptr = (RenderQueueInvocationNative*)RenderQueueInvocationSequenceInterop.add( ObjectPointer, renderQueueGroupID, invocationName );
			RenderQueueInvocation invocation = new RenderQueueInvocation( ptr );
			invocations.Add( invocation );
			return invocation;
		}
	}
}
