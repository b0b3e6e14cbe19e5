/*
 * Carries the managed viewport that RenderTargetListener's viewport callbacks look up.
 */
namespace Engine.Renderer
{
	/// <summary>
	/// Event object for viewport events.
	/// </summary>
	public struct RenderTargetViewportEvent
	{
		internal Viewport source;

		/// <summary>
		/// Source viewport
		/// </summary>
		public Viewport Source
		{
			get { return source; }
		}
	}
}
