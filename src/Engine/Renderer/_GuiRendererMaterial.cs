using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;
using Engine.Renderer;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Material for Gui.
	/// </summary>
#if !FREE_SDK
	[EditorBrowsable( EditorBrowsableState.Never )]
	[Browsable( false )]
#endif
	public class _GuiRendererMaterial : HighLevelMaterial
	{
		//General
		bool noDepthCheck;

		string sourceFileName;

		int textureCount;

		/// <summary>
		/// Shader file name.
		/// </summary>
		public string SourceFileName
		{
			get { return sourceFileName; }
		}

		/// <summary>
		/// Number of texture units.
		/// </summary>
		public int TextureCount
		{
			get { return textureCount; }
		}

		internal void Configure( bool noDepthCheck, string sourceFileName, int textureCount )
		{
			this.noDepthCheck = noDepthCheck;
			this.sourceFileName = sourceFileName;
			this.textureCount = textureCount;
		}

		void SharedVertexProgramInit( GpuProgramParameters parameters )
		{
			//Common
			parameters.SetNamedAutoConstant( "worldViewProjMatrix", GpuProgramParameters.AutoConstantType.WorldViewProjMatrix );
			parameters.SetNamedAutoConstant( "viewportSize", GpuProgramParameters.AutoConstantType.ViewportSize );

			parameters.SetNamedAutoConstant( "worldMatrix", GpuProgramParameters.AutoConstantType.WorldMatrix );
			parameters.SetNamedAutoConstant( "cameraPosition", GpuProgramParameters.AutoConstantType.CameraPosition );

			//Fog
			if( !noDepthCheck && SceneManager.Instance.GetFogMode() != FogMode.None )
			{
				parameters.SetNamedAutoConstant( "fogParams", GpuProgramParameters.AutoConstantType.FogParams );
				parameters.SetNamedAutoConstant( "fogColor", GpuProgramParameters.AutoConstantType.FogColor );
			}
		}

		protected override internal bool OnInitBaseMaterial()
		{
			if( !base.OnInitBaseMaterial() )
				return false;

			BaseMaterial.ReceiveShadows = false;

			Technique technique = BaseMaterial.CreateTechnique();
			Pass pass = technique.CreatePass();

			pass.DepthWrite = false;
			pass.CullingMode = CullingMode.None;
			pass.Lighting = false;
			pass.DepthCheck = !noDepthCheck;

			for( int n = 0; n < textureCount; n++ )
			{
				TextureUnitState textureUnitState = pass.CreateTextureUnitState();

				if( noDepthCheck )
				{
					//http://www.ogre3d.org/phpBB2addons/viewtopic.php?f=4&t=38496&p=266120#p266120
					textureUnitState.SetTextureFiltering( FilterOptions.Linear, FilterOptions.Linear,
						FilterOptions.None );
				}
			}

			pass.SetFogOverride( FogMode.None, new ColorValue( 0, 0, 0 ), 0, 0, 0 );

			//shader
			if( RenderSystem.Instance.HasShaderModel2() )
			{
				//defines
				StringBuilder allDefines = new StringBuilder();

				{
					FogMode mode = SceneManager.Instance.GetFogMode();

					if( !noDepthCheck && mode != FogMode.None )
					{
						allDefines.Append( " -DFOG_ENABLED" );
						allDefines.Append( " -DFOG_" + mode.ToString().ToUpper() );
					}
				}

				string vs, fs;
				if( RenderSystem.Instance.IsDirect3D() )
				{
					if( RenderSystem.Instance.HasShaderModel3() )
					{
						vs = "vs_3_0";
						fs = "ps_3_0";
					}
					else
					{
						vs = "vs_2_0";
						fs = "ps_2_0";
					}
				}
				else
				{
					vs = "arbvp1";
					fs = "arbfp1";
				}

				//vertex program

				string vertexAllErrors;
				GpuProgram vertex = GpuProgramCacheManager.Instance.AddProgram( "GuiRenderer_Vertex_",
					GpuProgramType.Vertex, sourceFileName, "main_vp",
					vs, allDefines.ToString(), out vertexAllErrors );
				if( !string.IsNullOrEmpty( vertexAllErrors ) )
					Log.Fatal( vertexAllErrors );

				if( vertex != null )
				{
					GpuProgramParameters parameters = vertex.DefaultParameters;
					SharedVertexProgramInit( parameters );

					pass.VertexProgramName = vertex.Name;
				}

				//fragment program

				string fragmentAllErrors;
				GpuProgram fragment = GpuProgramCacheManager.Instance.AddProgram( "GuiRenderer_Fragment_",
					GpuProgramType.Fragment, sourceFileName, "main_fp",
					fs, allDefines.ToString(), out fragmentAllErrors );
				if( !string.IsNullOrEmpty( fragmentAllErrors ) )
					Log.Fatal( fragmentAllErrors );

				if( fragment != null )
				{
					GpuProgramParameters parameters = fragment.DefaultParameters;
					SharedVertexProgramInit( parameters );

					pass.FragmentProgramName = fragment.Name;
				}
			}

			return true;
		}

		protected override internal void OnClearBaseMaterial()
		{
			BaseMaterial.RemoveAllTechniques();
			base.OnClearBaseMaterial();
		}

		public void SetGpuParameter( string name, Vec4 value )
		{
			foreach( Technique technique in BaseMaterial.Techniques )
			{
				foreach( Pass pass in technique.Passes )
				{
					GpuProgramParameters p;
					p = pass.VertexProgramParameters;
					if( p != null )
						p.SetNamedConstant( name, value );
					p = pass.FragmentProgramParameters;
					if( p != null )
						p.SetNamedConstant( name, value );
				}
			}
		}

		protected override internal void OnFogAndShadowSettingsChanged( bool fogModeChanged, bool shadowTechniqueChanged )
		{
			base.OnFogAndShadowSettingsChanged( fogModeChanged, shadowTechniqueChanged );

			if( IsBaseMaterialInitialized() )
			{
				if( !noDepthCheck )
				{
					if( fogModeChanged )
					{
						//need update shader
						UpdateBaseMaterial();
					}
				}
			}
		}
	}

}
