/*
 * Base wrapper around a native particle affector belonging to a particle system. It keeps the
 * parent system and a raw pointer cast from the handle passed in, and ToString reports the
 * affector type read from native code.
 */
using System;
using System.ComponentModel;
using Engine.Utils;
using Engine.MathEx;
using Interop;
using OgreInterop2;

namespace Engine.Renderer
{
	/// <summary>
	/// Base class for particle system affectors.
	/// </summary>
	public abstract class ParticleAffector
	{
		internal ParticleSystem particleSystem;

		unsafe internal ParticleAffectorNative* nativeAffector;

		///////////////////////////////////////

		internal unsafe ParticleAffector( ParticleSystem parentParticleSystem, IntPtr nativeObject )
		{
			this.particleSystem = parentParticleSystem;
			this.nativeAffector = (ParticleAffectorNative*)(void*)nativeObject;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[Browsable( false )]
		public bool _CollectionEditorBugFix
		{
			get { return false; }
			// The setter discards its value and the getter always returns false.
			set { }
		}

		public override unsafe string ToString()
		{
			return NativeBridge.ReadOutString( ParticleAffectorNative.getType( nativeAffector ) );
		}
	}
}
