/*
 * Base for managed renderer wrappers. It holds the native renderer pointer, which
 * ParticleSystem.Dispose sets to null; after that, ToString returns a placeholder instead of the
 * native type name.
 */
#region Using directives
using Engine.MathEx;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// A class defines a way set of particles are rendered by the engine.
	/// </summary>
	public abstract class ParticleSystemRenderer
	{
		internal unsafe NativeParticleSystemRenderer* nativeParticleSystemRenderer;

		internal unsafe ParticleSystemRenderer( NativeParticleSystemRenderer* renderer )
		{
			this.nativeParticleSystemRenderer = renderer;
		}

		public override unsafe string ToString()
		{
			if( nativeParticleSystemRenderer == null )
				return "(Not initialized)";
			return NativeUtils.GetString(
				NativeParticleSystemRenderer.getType( nativeParticleSystemRenderer ) );
		}
	}
}
