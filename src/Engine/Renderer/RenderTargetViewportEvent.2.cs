/*
 * Carries the managed Viewport that a RenderTargetListener viewport callback refers to.
 */
using Engine.MathEx;
using Engine;

namespace Engine.Renderer
{
	public struct RenderTargetViewportEvent
	{
		internal Viewport viewport;

		public Viewport Source
		{
			get { return viewport; }
		}
	}
}
