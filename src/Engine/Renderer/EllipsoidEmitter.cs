using System;
using Engine.MathEx;
using Engine.Utils;
using System.Drawing.Design;

namespace Engine.Renderer
{
	/// <summary>
	/// A Particle Emitter based on randomly distributed within the surface/volume of a ellipse.
	/// </summary>
	public class EllipsoidEmitter : AreaEmitter
	{
		internal unsafe EllipsoidEmitter( ParticleSystem owner, IntPtr ptr )
			: base( owner, ptr )
		{
		}
	}
}
