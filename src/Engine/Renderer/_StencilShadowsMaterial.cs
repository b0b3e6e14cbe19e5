/*
 * Builds a one-pass material whose vertex and fragment programs both come from one shared shader
 * source and extrude geometry for stencil shadow volumes. OnInitBaseMaterial picks shader profiles
 * for the active render system and adds compile defines for the API and the LightType. It also
 * binds the world-view-projection matrix and the object-space light position as auto constants,
 * and OnClearBaseMaterial removes the techniques again. LightType is compiled into the programs,
 * so it must be set before initialization, and OnClone copies it.
 */
using System;
using System.Text;
using System.ComponentModel;
using Engine.MathEx;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Material that create for use with stencil shadows.
	/// </summary>
	[Browsable( false )]
	public class _StencilShadowsMaterial : HighLevelMaterial
	{
		/// <summary>
		/// Feeds the LIGHTTYPE define and takes effect only when OnInitBaseMaterial next runs;
		/// setting it afterwards leaves existing programs unchanged.
		/// </summary>
		RenderLightType lightType;

		/////////////////////////////////////////
		//constructor
		public _StencilShadowsMaterial()
		{
		}

		public RenderLightType LightType
		{
			get { return lightType; }
			set { lightType = value; }
		}

		/////////////////////////////////////////
		//Events

		protected internal override void OnClone( HighLevelMaterial sourceMaterial )
		{
			base.OnClone( sourceMaterial );

			_StencilShadowsMaterial source = (_StencilShadowsMaterial)sourceMaterial;
			LightType = source.LightType;
		}

		/// <summary>
		/// Both programs get the same two auto constants, so the engine fills the matrix and the
		/// light position itself at render time instead of the material setting them.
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

			string vertexFilePath = "Base\\Shaders\\StencilShadows.cg_hlsl";
			string fragmentFilePath = "Base\\Shaders\\StencilShadows.cg_hlsl";

			string vertexProfile;
			string fragmentProfile;
			// Direct3D gets shader model 3 profiles, OpenGL ES gets hlsl2glsl translation, and any
			// other system falls back to the ARB assembly profiles.
			if( RenderSystem.Instance.IsDirect3D() )
			{
				vertexProfile = "vs_3_0";
				fragmentProfile = "ps_3_0";
			}
			else if( RenderSystem.Instance.IsOpenGLES() )
			{
				vertexProfile = "hlsl2glsl";
				fragmentProfile = "hlsl2glsl";
			}
			else
			{
				vertexProfile = "arbvp1";
				fragmentProfile = "arbfp1";
			}

			Technique technique = BaseMaterial.CreateTechnique();
			Pass pass = technique.CreatePass();

			// Without shader model 3 the pass is left with no programs, yet the method still
			// returns true.
			if( RenderSystem.Instance.HasShaderModel3() )
			{
				StringBuilder defines = new StringBuilder();
				if( RenderSystem.Instance.IsDirect3D() )
					defines.Append( " -DDIRECT3D" );
				if( RenderSystem.Instance.IsOpenGL() )
					defines.Append( " -DOPENGL" );
				if( RenderSystem.Instance.IsOpenGLES() )
					defines.Append( " -DOPENGL_ES" );
				// The enum value name is upper-cased and appended after the API define, giving the
				// shader one LIGHTTYPE_ symbol to branch on.
				defines.AppendFormat( " -DLIGHTTYPE_{0}", lightType.ToString().ToUpper() );

				//vertex program
				string error;
				GpuProgram vertexProgram = GpuProgramCacheManager.Instance.AddProgram( "StencilShadows_Vertex_", GpuProgramType.Vertex, vertexFilePath, "main_vp", vertexProfile, defines.ToString(), out error );
				// A compile failure is logged as fatal and initialization returns false before the
				// program is attached to the pass.
				if( vertexProgram == null ) { Log.Fatal( error ); return false; }
				SetParameters( vertexProgram.DefaultParameters );
				pass.VertexProgramName = vertexProgram.Name;

				//fragment program
				GpuProgram fragmentProgram = GpuProgramCacheManager.Instance.AddProgram( "StencilShadows_Fragment_", GpuProgramType.Fragment, fragmentFilePath, "main_fp", fragmentProfile, defines.ToString(), out error );
				if( fragmentProgram == null ) { Log.Fatal( error ); return false; }
				SetParameters( fragmentProgram.DefaultParameters );
				pass.FragmentProgramName = fragmentProgram.Name;
			}

			return true;
		}

		protected internal override void OnClearBaseMaterial()
		{
			BaseMaterial.RemoveAllTechniques();

			base.OnClearBaseMaterial();
		}

		public override bool IsSupportsStaticBatching()
		{
			//can't because extrude position of geometry
			return false;
		}
	}
}
