/*
 * Wraps one native material pass in a managed object, and most property gets and sets go straight
 * to PassNative calls on the held pointer. Texture unit states and GPU program parameter objects
 * are created lazily and cached, so the managed list must stay in step with the native pass as
 * units are added or removed. Subscribing to RenderObjectPass registers the pass with SceneManager
 * by its native handle, using a counter stored on the native side. InvokeRenderObjectPass then
 * raises the event with an object's world position. Release clears the render hooks, disposes the
 * cached parameter wrappers and detaches from the native pass and its Technique.
 */
using System;
using System.Reflection;
using Engine.MathEx;
using OgreInterop;
using OgreInterop2;

namespace Engine.Renderer
{
	public sealed class Pass
	{
		/// <summary>
		/// Native pass handle that every member dereferences; Release sets it to null.
		/// </summary>
		internal unsafe PassNative* nativePass;
		/// <summary>
		/// These wrappers are built on first access of VertexProgramParameters and
		/// FragmentProgramParameters, and Release disposes them.
		/// </summary>
		GpuProgramParameters vertexProgramParameters;
		GpuProgramParameters fragmentProgramParameters;
		/// <summary>
		/// Combined handlers for RenderObjectPass; it is null while nobody is subscribed.
		/// </summary>
		RenderObjectPassDelegate renderObjectPassDelegate;

		internal unsafe Pass( PassNative* nativePass, Technique owner )
		{
			this.nativePass = nativePass;
			this.owner = owner;
		}
		/// <summary>
		/// The work runs only while nativePass is set, so a second call goes straight to
		/// GC.SuppressFinalize. SpecialRendering is switched off before the pointer is cleared
		/// because its setter needs the pointer.
		/// </summary>
		internal unsafe void Release()
		{
			if( nativePass != null )
			{
				// Calling this after the renderer world is gone is reported through Log.Fatal.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

				SpecialRendering = false;
				renderObjectPassDelegate = null;

				if( vertexProgramParameters != null )
				{
					vertexProgramParameters.Dispose();
					vertexProgramParameters = null;
				}
				if( fragmentProgramParameters != null )
				{
					fragmentProgramParameters.Dispose();
					fragmentProgramParameters = null;
				}

				nativePass = null;
				owner = null;
			}
			GC.SuppressFinalize( this );
		}
		/// <summary>
		/// Raises RenderObjectPass for one object and passes the position on by value. It does
		/// nothing when no handler is attached.
		/// </summary>
		internal void InvokeRenderObjectPass( ref Vec3 objectWorldPosition )
		{
			if( renderObjectPassDelegate != null )
				renderObjectPassDelegate( this, objectWorldPosition );
		}
		public delegate void RenderObjectPassDelegate( Pass pass, Vec3 objectWorldPosition );
		Technique owner;
		public Technique Parent
		{
			get { return owner; }
		}
		/// <summary>
		/// Managed mirror of the native texture unit list, null until first needed. Index n here is
		/// kept equal to native index n.
		/// </summary>
		TextureUnitState[] tuss;
		public TextureUnitState[] TextureUnitStates
		{
			get
			{
				CreateTextureUnitStates();
				return tuss;
			}
		}
		/// <summary>
		/// Builds the mirror once: it asks the native pass for the unit count and wraps each unit
		/// pointer in order. Later calls return at once because tuss is no longer null.
		/// </summary>
		unsafe void CreateTextureUnitStates()
		{
			if( tuss == null )
			{
				int num = PassNative.getNumTextureUnitStates( nativePass );
				tuss = textureUnitStatesAllocator.Alloc( num );
				for( int n = 0; n < num; n++ )
				{
					TextureUnitStateApi* ptr = (TextureUnitStateApi*)PassNative.getTextureUnitState( nativePass, n );
					TextureUnitState tus = new TextureUnitState( this, ptr );
					tuss[ n ] = tus;
				}
			}
		}
		/// <summary>
		/// Shared by every Pass to allocate and resize tuss arrays. AddElement and RemoveElementAt
		/// take the array by ref so they can replace it.
		/// </summary>
		static Utils.ArrayAllocator<TextureUnitState> textureUnitStatesAllocator = new Utils.ArrayAllocator<TextureUnitState>( 20, true, 4 );
		/// <summary>
		/// The mirror is built before the native unit is created, so it holds only the units that
		/// already existed, and the new wrapper is then appended to it.
		/// </summary>
		public unsafe TextureUnitState CreateTextureUnitState( string textureName, int texCoordSet )
		{
			CreateTextureUnitStates();
			TextureUnitStateApi* ptr = (TextureUnitStateApi*)PassNative.createTextureUnitState( nativePass, textureName, texCoordSet );
			TextureUnitState tus = new TextureUnitState( this, ptr );
			textureUnitStatesAllocator.AddElement( ref tuss, tus );
			tus.TextureNameAlias = "";
			return tus;
		}
		/// <summary>
		/// Uses texture coordinate set 0; the parameterless overload also passes an empty texture
		/// name.
		/// </summary>
		public TextureUnitState CreateTextureUnitState( string textureName )
		{
			return CreateTextureUnitState( textureName, 0 );
		}
		public TextureUnitState CreateTextureUnitState()
		{
			return CreateTextureUnitState( "", 0 );
		}
		/// <summary>
		/// The mirror is built first so the same index is removed from both the native list and
		/// tuss. For example, removing index 1 of three units moves the unit from index 2 to index
		/// 1 on both sides.
		/// </summary>
		public unsafe void DestroyTextureUnitState( int index )
		{
			CreateTextureUnitStates();
			PassNative.removeTextureUnitState( nativePass, index );
			textureUnitStatesAllocator.RemoveElementAt( ref tuss, index );
		}
		/// <summary>
		/// Returns null when the pass has no vertex program or the native call returns no
		/// parameters. Otherwise it wraps them once, marks them as vertex parameters and returns
		/// that same object until Release disposes it.
		/// </summary>
		public unsafe GpuProgramParameters VertexProgramParameters
		{
			get
			{
				if( vertexProgramParameters == null && PassNative.hasVertexProgram( nativePass ) )
				{
					GpuProgramParametersHandle* parameters = (GpuProgramParametersHandle*)PassNative.getVertexProgramParameters( nativePass );
					if( parameters != null )
					{
						vertexProgramParameters = new GpuProgramParameters( parameters );
						vertexProgramParameters.IsVertexProgramParameters = true;
					}
				}
				return vertexProgramParameters;
			}
		}
		/// <summary>
		/// Uses the same lazy caching as VertexProgramParameters, but the wrapper is flagged as not
		/// vertex parameters.
		/// </summary>
		public unsafe GpuProgramParameters FragmentProgramParameters
		{
			get
			{
				if( fragmentProgramParameters == null && PassNative.hasFragmentProgram( nativePass ) )
				{
					GpuProgramParametersHandle* parameters = (GpuProgramParametersHandle*)PassNative.getFragmentProgramParameters( nativePass );
					if( parameters != null )
					{
						fragmentProgramParameters = new GpuProgramParameters( parameters );
						fragmentProgramParameters.IsVertexProgramParameters = false;
					}
				}
				return fragmentProgramParameters;
			}
		}
		public unsafe string VertexProgramName
		{
			get { return NativeBridge.ReadOutString( PassNative.getVertexProgramName( nativePass ) ); }
			set { PassNative.setVertexProgram( nativePass, value, true ); }
		}
		public unsafe string FragmentProgramName
		{
			get { return NativeBridge.ReadOutString( PassNative.getFragmentProgramName( nativePass ) ); }
			set { PassNative.setFragmentProgram( nativePass, value, true ); }
		}
		/// <summary>
		/// Colour getters copy the ColorValue found at the returned native pointer; setters pass
		/// the new value by reference.
		/// </summary>
		public unsafe ColorValue Ambient
		{
			get { return *(ColorValue*)PassNative.getAmbient( nativePass ); }
			set { PassNative.setAmbient( nativePass, ref value ); }
		}
		public unsafe ColorValue Diffuse
		{
			get { return *(ColorValue*)PassNative.getDiffuse( nativePass ); }
			set { PassNative.setDiffuse( nativePass, ref value ); }
		}
		public unsafe ColorValue Specular
		{
			get { return *(ColorValue*)PassNative.getSpecular( nativePass ); }
			set { PassNative.setSpecular( nativePass, ref value ); }
		}
		public unsafe ColorValue SelfIllumination
		{
			get { return *(ColorValue*)PassNative.getSelfIllumination( nativePass ); }
			set { PassNative.setSelfIllumination( nativePass, ref value ); }
		}
		public unsafe float Shininess
		{
			get { return PassNative.getShininess( nativePass ); }
			set { PassNative.setShininess( nativePass, value ); }
		}
		/// <summary>
		/// Native blending takes both factors in one call, so each setter reads the other factor's
		/// current value and passes it back unchanged. For example, setting SourceBlendFactor keeps
		/// the existing DestBlendFactor.
		/// </summary>
		public unsafe SceneBlendFactor SourceBlendFactor
		{
			get { return PassNative.getSourceBlendFactor( nativePass ); }
			set { PassNative.setSceneBlending( nativePass, value, DestBlendFactor ); }
		}
		public unsafe SceneBlendFactor DestBlendFactor
		{
			get { return PassNative.getDestBlendFactor( nativePass ); }
			set { PassNative.setSceneBlending( nativePass, SourceBlendFactor, value ); }
		}
		public unsafe bool DepthCheck
		{
			get { return PassNative.getDepthCheckEnabled( nativePass ); }
			set { PassNative.setDepthCheckEnabled( nativePass, value ); }
		}
		public unsafe bool DepthWrite
		{
			get { return PassNative.getDepthWriteEnabled( nativePass ); }
			set { PassNative.setDepthWriteEnabled( nativePass, value ); }
		}
		/// <summary>
		/// The three per-light settings share one native setter, so each setter re-reads the other
		/// two and passes them back, changing only its own value.
		/// </summary>
		public unsafe bool IteratePerLight
		{
			get { return PassNative.getIteratePerLight( nativePass ); }
			set { PassNative.setIteratePerLight( nativePass, value, RunOnlyForOneLightType, OnlyLightType ); }
		}
		public unsafe bool RunOnlyForOneLightType
		{
			get { return PassNative.getRunOnlyForOneLightType( nativePass ); }
			set { PassNative.setIteratePerLight( nativePass, IteratePerLight, value, OnlyLightType ); }
		}
		public unsafe RenderLightType OnlyLightType
		{
			get { return PassNative.getOnlyLightType( nativePass ); }
			set { PassNative.setIteratePerLight( nativePass, IteratePerLight, RunOnlyForOneLightType, value ); }
		}
		public unsafe bool Lighting
		{
			get { return PassNative.getLightingEnabled( nativePass ); }
			set { PassNative.setLightingEnabled( nativePass, value ); }
		}
		/// <summary>
		/// Turns the fog override on. Density and the linear start and end are always passed,
		/// whatever the mode.
		/// </summary>
		public unsafe void SetFogOverride( FogMode mode, ColorValue color,
			float expDensity, float linearStart, float linearEnd )
		{
			PassNative.setFog( nativePass, true, mode, ref color, expDensity, linearStart, linearEnd );
		}
		/// <summary>
		/// Turns the override off by passing false, with FogMode.None, white, density 0.001 and a
		/// range of 0 to 1 as the accompanying values.
		/// </summary>
		public unsafe void ResetFogOverride()
		{
			ColorValue color = new ColorValue( 1, 1, 1 );
			PassNative.setFog( nativePass, false, FogMode.None,
				ref color, 0.001f, 0.0f, 1.0f );
		}
		/// <summary>
		/// Reports whether the override from SetFogOverride is active. The getters below read the
		/// stored fog values.
		/// </summary>
		public unsafe bool GetFogOverride()
		{
			return PassNative.getFogOverride( nativePass );
		}
		public unsafe FogMode GetFogMode()
		{
			return PassNative.getFogMode( nativePass );
		}
		public unsafe ColorValue GetFogColor()
		{
			return *(ColorValue*)PassNative.getFogColour( nativePass );
		}
		public unsafe float GetFogStart()
		{
			return PassNative.getFogStart( nativePass );
		}
		public unsafe float GetFogEnd()
		{
			return PassNative.getFogEnd( nativePass );
		}
		public unsafe float GetFogDensity()
		{
			return PassNative.getFogDensity( nativePass );
		}
		/// <summary>
		/// The subscription count lives on the native pass. The pass stays in
		/// SceneManager.Instance.passesByHandle, keyed by its native pointer, while that count is
		/// above zero. For example, the first add sees 0, registers the pass and stores 1, and a
		/// second add stores 2. Two removes bring the count to 1 and then to 0, and the last remove
		/// unregisters the pass.
		/// </summary>
		public unsafe event RenderObjectPassDelegate RenderObjectPass
		{
			add
			{
				renderObjectPassDelegate += value;

				int counter = PassNative.getRenderObjectPassEventCounter( nativePass );
				if( counter == 0 )
					SceneManager.Instance.passesByHandle.Add( new IntPtr( nativePass ), this );
				counter++;
				PassNative.setRenderObjectPassEventCounter( nativePass, counter );
			}
			remove
			{
				int counter = PassNative.getRenderObjectPassEventCounter( nativePass );
				counter--;
				PassNative.setRenderObjectPassEventCounter( nativePass, counter );
				if( counter == 0 )
					SceneManager.Instance.passesByHandle.Remove( new IntPtr( nativePass ) );

				renderObjectPassDelegate -= value;
			}
		}
		public unsafe CullingMode CullingMode
		{
			get { return PassNative.getCullingMode( nativePass ); }
			set { PassNative.setCullingMode( nativePass, value ); }
		}
		public unsafe CompareFunction AlphaRejectFunction
		{
			get { return PassNative.getAlphaRejectFunction( nativePass ); }
			set { PassNative.setAlphaRejectFunction( nativePass, value ); }
		}
		public unsafe byte AlphaRejectValue
		{
			get { return PassNative.getAlphaRejectValue( nativePass ); }
			set { PassNative.setAlphaRejectValue( nativePass, value ); }
		}
		public unsafe bool AlphaToCoverage
		{
			get { return PassNative.isAlphaToCoverageEnabled( nativePass ); }
			set { PassNative.setAlphaToCoverageEnabled( nativePass, value ); }
		}
		public unsafe PolygonMode PolygonMode
		{
			get { return PassNative.getPolygonMode( nativePass ); }
			set { PassNative.setPolygonMode( nativePass, value ); }
		}
		public unsafe bool SpecialRendering
		{
			get { return PassNative.getSpecialRendering( nativePass ); }
			set { PassNative.setSpecialRendering( nativePass, value ); }
		}
		public unsafe RenderLightType SpecialRenderingLightType
		{
			get { return PassNative.getSpecialRenderingLightType( nativePass ); }
			set { PassNative.setSpecialRenderingLightType( nativePass, value ); }
		}
		public unsafe int SpecialRenderingMaxLightCount
		{
			get { return PassNative.getSpecialRenderingMaxLightCount( nativePass ); }
			set { PassNative.setSpecialRenderingMaxLightCount( nativePass, value ); }
		}
		public unsafe bool SpecialRenderingIteratePerLight
		{
			get { return PassNative.getSpecialRenderingIteratePerLight( nativePass ); }
			set { PassNative.setSpecialRenderingIteratePerLight( nativePass, value ); }
		}
		public unsafe int SpecialRenderingSkipLightCount
		{
			get { return PassNative.getSpecialRenderingSkipLightCount( nativePass ); }
			set { PassNative.setSpecialRenderingSkipLightCount( nativePass, value ); }
		}
		public unsafe bool SpecialRenderingAllowOnlyExistsSpecificLights
		{
			get { return PassNative.getSpecialRenderingAllowOnlyExistsSpecificLigths( nativePass ); }
			set { PassNative.setSpecialRenderingAllowOnlyExistsSpecificLigths( nativePass, value ); }
		}
		public unsafe bool SpecialRenderingAllowOnlyNotExistsSpecificLights
		{
			get { return PassNative.getSpecialRenderingAllowOnlyNotExistsSpecificLights( nativePass ); }
			set { PassNative.setSpecialRenderingAllowOnlyNotExistsSpecificLights( nativePass, value ); }
		}
		/// <summary>
		/// The index goes to the native pass without any managed range check.
		/// </summary>
		public unsafe bool IsCustomGpuParameterInitialized( int index )
		{
			return PassNative.isCustomGpuParameterInitialized( nativePass, index );
		}
		public unsafe void SetCustomGpuParameter( int index, Vec4 value )
		{
			PassNative.setCustomGpuParameter( nativePass, index, ref value );
		}
		/// <summary>
		/// Both bias values go through one setDepthBias call, so each setter passes the other's
		/// current value unchanged.
		/// </summary>
		public unsafe float DepthBiasConstant
		{
			get { return PassNative.getDepthBiasConstant( nativePass ); }
			set { PassNative.setDepthBias( nativePass, value, DepthBiasSlopeScale ); }
		}
		public unsafe float DepthBiasSlopeScale
		{
			get { return PassNative.getDepthBiasSlopeScale( nativePass ); }
			set { PassNative.setDepthBias( nativePass, DepthBiasConstant, value ); }
		}
		public unsafe bool NormalizeNormals
		{
			get { return PassNative.getNormaliseNormals( nativePass ); }
			set { PassNative.setNormaliseNormals( nativePass, value ); }
		}
		public unsafe bool SupportHardwareInstancing
		{
			get
			{
				return PassNative.getSupportHardwareInstancing( nativePass );
			}
			set
			{
				PassNative.setSupportHardwareInstancing( nativePass, value );
			}
		}
		public unsafe bool ColorWrite
		{
			get { return PassNative.getColourWriteEnabled( nativePass ); }
			set { PassNative.setColourWriteEnabled( nativePass, value ); }
		}
		public unsafe IlluminationStage StencilShadowsIlluminationStage
		{
			get { return PassNative.getIlluminationStage( nativePass ); }
			set { PassNative.setIlluminationStage( nativePass, value ); }
		}
	}
}
