using System.ComponentModel;

namespace Engine.Renderer
{
	/// <summary>
	/// Timer manager for Renderer.
	/// </summary>
#if !FREE_SDK
	[EditorBrowsable( EditorBrowsableState.Never )]
#endif
	public abstract unsafe class _RenderTimerManager
	{
		/// <summary>Returns system time.</summary>
		public abstract double GetSystemTime();

		/// <summary>Returns engine time.</summary>
		public abstract float GetEngineTime();

		public abstract bool IsSystemPause();
	}
}
