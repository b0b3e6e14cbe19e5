namespace Engine.Renderer;

using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Utils;
using OgreInterop2;
using OgreNative.Misc;

/// <summary>
/// Defines a compositor effect which can operate on render textures.
/// </summary>
/// <remarks>
/// A Compositor is a sequence of RenderTargetOperation objects, which can 
/// render to a texture and use that texture in a subsequent operation, thus 
/// allowing chains of operations to build composite effects. 
/// </remarks>
public sealed class Compositor
{
	unsafe CompositorPtrNative* nativePtr;
	string name;

	List<CompositionTechnique> techniques;

	bool supported;

	//

	internal unsafe Compositor( CompositorPtrNative* compPtr, string name )
	{
		nativePtr = compPtr;
		this.name = name;
		this.Load();
	}

	internal unsafe void Dispose()
	{
		if( (IntPtr)nativePtr != IntPtr.Zero )
		{
			if( RendererWorld.Instance == null )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

			if( techniques != null )
			{
				foreach( CompositionTechnique t in techniques )
					t.Dispose();
				techniques = null;
			}

			CompositorManager.Instance.Unregister( this );

			CompositorPtrNative.Delete( nativePtr );
			nativePtr = null;
		}
		GC.SuppressFinalize( this );
	}


	/// <summary>
	/// Gets the name of this compositor effect.
	/// </summary>
	public string Name { get { return name; } }

	/// <summary>
	/// Gets the list of techniques available with this effect.
	/// </summary>
	/// <remarks>
	/// A CompositorEffect can define multiple techniques for implementing the 
	/// effect. At least one technique is required, and it is advisable that 
	/// a fallback technique is always provided which is implemented with 
	/// basic, well supported capabilities. 
	/// </remarks>
	public unsafe List<CompositionTechnique> Techniques
	{
		get
		{
			if( techniques == null )
			{
				int numTechniques = CompositorPtrNative.getNumTechniques( nativePtr );
				techniques = new List<CompositionTechnique>( numTechniques );
				for( int n = 0; n < numTechniques; n++ )
				{
					CompositionTechnique2* tech = (CompositionTechnique2*)CompositorPtrNative.getTechnique( nativePtr, n );
					techniques.Add( new CompositionTechnique( tech ) );
				}
			}

			return techniques;
		}
	}

	//

	/// <summary>
	/// Create a new technique from scratch.
	/// </summary>
	public unsafe CompositionTechnique CreateTechnique()
	{
		List<CompositionTechnique> l = this.Techniques;

		CompositionTechnique ret =
			new CompositionTechnique( (CompositionTechnique2*)CompositorPtrNative.createTechnique( nativePtr ) );
		l.Add( ret );

		return ret;
	}

	unsafe void Load()
	{
		CompositorPtrNative.load( nativePtr );

		// check supported techniques
		if( CompositorPtrNative.getNumSupportedTechniques( nativePtr ) == 0 )
		{
			supported = false;
			return;
		}

		// check for MRT frame composition, which needs special casing
		bool mrtCheck = UsesAdditionalMRT();

		if( mrtCheck && !RendererWorld.InitializationOptions.AllowSceneMRTRendering )
		{
			supported = false;
			return;
		}

		supported = true;
	}

	bool UsesAdditionalMRT()
	{
		foreach( CompositionTechnique t in this.Techniques )
		{
			List<CompositionTargetPass> tps = new List<CompositionTargetPass>( t.TargetPasses );
			tps.Add( t.OutputTargetPass );

			foreach( CompositionTargetPass tp in tps )
			{
				foreach( CompositionPass p in tp.Passes )
				{
					Material mat =
						Renderer.MaterialManager.Instance.GetByName( p.MaterialName );
					if( mat != null )
					{
						foreach( Technique tr in mat.Techniques )
						{
							foreach( Pass ps in tr.Passes )
							{
								foreach( TextureUnitState tu in ps.TextureUnitStates )
								{
									if( tu.ContentType ==
										TextureUnitState.ContentTypes.AdditionalMRT )
									{
										return true;
									}
								}
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Check whether or not the compositor will be supported on the
	/// current hardware (based on the Material technique requirements).
	/// </summary>
	public bool IsSupported()
	{
		return supported;
	}
};
