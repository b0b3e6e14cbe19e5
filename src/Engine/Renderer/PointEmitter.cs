/*
 * A ParticleEmitter subtype that adds no members.
 */
using System;

namespace Engine.Renderer
{
	public class PointEmitter : ParticleEmitter
	{
		internal PointEmitter( ParticleSystem ownerSystem, IntPtr native )
			: base( ownerSystem, native )
		{
		}
	}
}
