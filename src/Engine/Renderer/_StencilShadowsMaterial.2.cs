/*
 * A hidden material template for stencil shadows that adds one technique with one pass to its base
 * material. When the render system supports shader model 2, the pass gets vertex and fragment
 * programs compiled from one shader file. A define built from the light type selects the code
 * path, and profiles are chosen by API and shader model. Both programs get the same two auto
 * constants bound.
 */
using System;
using System.Text;
using System.ComponentModel;

namespace Engine.Renderer
{
	/// <summary>
	/// Implements a material template for stencil shadows.
	/// </summary>
	[Browsable( false )]
	public class _StencilShadowsMaterial : HighLevelMaterial
	{
		/// <summary>
		/// Selects the LIGHTTYPE_ define passed to both programs; copied when the material is
		/// cloned.
		/// </summary>
		RenderLightType lightType;

		/////////////////////////////////////////

		public _StencilShadowsMaterial()
		{
		}

		/// <summary>
		/// The type of the light for which this material will use.
		/// </summary>
		public RenderLightType LightType
		{
			get { return lightType; }
			set { lightType = value; }
		}

		/// <summary>
		/// The source is cast to this type, so it must be a _StencilShadowsMaterial.
		/// </summary>
		protected internal override void OnClone( HighLevelMaterial sourceMaterial )
		{
			base.OnClone( sourceMaterial );

			//the light type will be same
			_StencilShadowsMaterial source = (_StencilShadowsMaterial)sourceMaterial;
			LightType = source.LightType;
		}

		/// <summary>
		/// Applied to both programs' default parameters with the same constant names.
		/// </summary>
		void SetParameters( GpuProgramParameters parameters )
		{
			parameters.SetNamedAutoConstant( "worldViewProjMatrix", GpuProgramParameters.AutoConstantType.WorldViewProjMatrix );
			parameters.SetNamedAutoConstant( "lightPositionObjectSpace", GpuProgramParameters.AutoConstantType.LightPositionObjectSpace );
		}

		protected internal override bool OnInitBaseMaterial()
		{
			if( !base.OnInitBaseMaterial() )
				return false;

			const string shaderFile = "Materials\\Common\\StencilShadows.cg_hlsl";

			string profileVS;
			string profilePS;

			// Direct3D uses shader model 3 profiles when available and model 2 otherwise; any
			// other render system uses arbvp1 and arbfp1.
			if( RenderSystem.Instance.IsDirect3D() )
			{
				if( RenderSystem.Instance.HasShaderModel3() )
				{
					profileVS = "vs_3_0";
					profilePS = "ps_3_0";
				}
				else
				{
					profileVS = "vs_2_0";
					profilePS = "ps_2_0";
				}
			}
			else
			{
				profileVS = "arbvp1";
				profilePS = "arbfp1";
			}



			Technique technique = BaseMaterial.CreateTechnique();
			Pass pass = technique.CreatePass();
			{
				// Without shader model 2 the pass gets no programs, yet initialization still
				// returns true.
				if( RenderSystem.Instance.HasShaderModel2() )
				{
					StringBuilder defines = new StringBuilder();
					// The define is "LIGHTTYPE_" plus the enum value's name in capitals, with a
					// leading space that separates it from other options.
					defines.AppendFormat( " -DLIGHTTYPE_{0}", lightType.ToString().ToUpper() );

					//vertex program
					string errors;
					// Compile errors are passed to Log.Fatal and initialization returns false; the
					// fragment program below follows the same rule.
					GpuProgram vp = GpuProgramCacheManager.Instance.AddProgram( "StencilShadows_Vertex_", GpuProgramType.Vertex, shaderFile, "main_vp", profileVS, defines.ToString(), out errors );
					if( vp == null )
					{
						Log.Fatal( errors );
						return false;
					}
					SetParameters( vp.DefaultParameters );
					pass.VertexProgramName = vp.Name;

					//fragment program
					GpuProgram fp = GpuProgramCacheManager.Instance.AddProgram( "StencilShadows_Fragment_", GpuProgramType.Fragment, shaderFile, "main_fp", profilePS, defines.ToString(), out errors );
					if( fp == null )
					{
						Log.Fatal( errors );
						return false;
					}
					SetParameters( fp.DefaultParameters );
					pass.FragmentProgramName = fp.Name;
				}
			}

			return true;
		}

		protected internal override void OnClearBaseMaterial()
		{
			// Removes the techniques this material added before the base class clears its own
			// state.
			BaseMaterial.RemoveAllTechniques();

			base.OnClearBaseMaterial();
		}
	}
}
