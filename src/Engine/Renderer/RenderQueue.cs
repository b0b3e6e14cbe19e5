/*
 * Wraps a native render queue pointer. ApplyToAllGroups calls the native ApplyToGroup once for
 * each RenderQueueGroupID value, passing that pointer each time.
 */
using System;
using Engine.Utils;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a render queue.
	/// </summary>
	public sealed class RenderQueue
	{
		/// <summary>
		/// This is a raw pointer that only the constructor sets, and nothing here frees it.
		/// </summary>
		internal unsafe OgreRenderQueueInterop.RenderQueueNative* NativeObject;

		///<summary>Framework use only.</summary>
		internal unsafe RenderQueue( OgreRenderQueueInterop.RenderQueueNative* realObject )
		{
			this.NativeObject = realObject;
		}

		internal unsafe void ApplyToAllGroups()
		{
			foreach( RenderQueueGroupID value in Enum.GetValues( typeof( RenderQueueGroupID ) ) )
			{
				OgreRenderQueueInterop.RenderQueueNative.ApplyToGroup( (void*)NativeObject, value );
			}
		}
	}
}
