/*
 * Carries the managed render target that RenderTargetListener's update callbacks look up.
 */
namespace Engine.Renderer
{
	/// <summary>
	/// Event object for render target events.
	/// </summary>
	public struct RenderTargetEvent
	{
		internal RenderTarget source;

		/// <summary>
		/// Source render target
		/// </summary>
		public RenderTarget Source
		{
			get { return source; }
		}
	}
}
