/*
 * Wraps a native cylinder particle emitter, adding nothing to the area emitter base it passes its
 * arguments to.
 */
namespace Engine.Renderer;

using System;
using Engine.MathEx;

/// <summary>
/// Cylinder-shaped emitter implementation.
/// </summary>
public class CylinderEmitter : AreaEmitter
{
	internal CylinderEmitter( ParticleSystem system, IntPtr nativeParticle )
		: base( system, nativeParticle )
	{ }
}
