#region Using directives

using System;
using System.Drawing.Design;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Emits particles from a rectangular outline.
	/// </summary>
	public class BoxEmitter : AreaEmitter
	{
		internal BoxEmitter( ParticleSystem particleSystem, IntPtr nativePtr )
			: base( particleSystem, nativePtr )
		{
		}
	}
}
