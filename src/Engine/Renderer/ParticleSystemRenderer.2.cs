/*
 * Base wrapper that holds a native particle renderer pointer. ParticleSystem creates a
 * BillboardParticleRenderer for the native type "billboard", and ToString returns that native type
 * name.
 */
using OgreInterop;
using OgreInterop2;

namespace Engine.Renderer
{
	#region ParticleSystemRenderer (class)

	public abstract class ParticleSystemRenderer
	{
		internal unsafe NativeParticleRenderer* nativeRenderer;

		internal unsafe ParticleSystemRenderer( NativeParticleRenderer* nativeParticleRenderer )
		{
			nativeRenderer = nativeParticleRenderer;
		}

		public unsafe override string ToString()
		{
			return NativeBridge.ReadOutString( NativeParticleRenderer.getType( nativeRenderer ) );
		}
	}

	#endregion
}
