/*
 * Holds a fixed snapshot of the native render system's capabilities. The internal constructor
 * copies every value out of the native capabilities object in a single getData call into private
 * fields. The public properties only return those copies, so the snapshot never changes after
 * construction. RenderSystem creates it once in Initialize2. Its MaxVertexProgramInstructions and
 * HardwareRenderToTexture values feed the Shader Model 3 and depth shadow map checks there.
 */
namespace Engine.Renderer
{
	/// <summary>
	/// Describes the capabilities of the render system.
	/// </summary>
	public sealed class RenderSystemCapabilities
	{
		/// <summary>
		/// Integer limits as reported by native: world and blend matrices, texture units, stencil
		/// bits, shader constant registers per type, and render targets.
		/// </summary>
		int numWorldMatrices;
		int numTextureUnits;
		int stencilBufferBitDepth;
		int numVertexBlendMatrices;
		int vertexProgramConstantFloatCount;
		int vertexProgramConstantIntCount;
		int vertexProgramConstantBoolCount;
		int fragmentProgramConstantFloatCount;
		int fragmentProgramConstantIntCount;
		int fragmentProgramConstantBoolCount;
		int numMultiRenderTargets;
		float maxPointSize;
		/// <summary>
		/// These three are filled by getData like the rest, but no property exposes them.
		/// </summary>
		bool reservedFlag1;
		int reservedValue;
		bool reservedFlag2;
		/// <summary>
		/// Instruction and texture size limits. RenderSystem.Initialize2 compares
		/// maxVertexProgramInstructions with 512 on back ends other than Direct3D and OpenGL ES.
		/// </summary>
		int maxVertexProgramInstructions;
		int maxFragmentProgramInstructions;
		int maxTextureSize;
		GPUVendors vendor;
		/// <summary>
		/// Feature flags, each true when native reports that feature.
		/// </summary>
		bool autoMipmap;
		bool blending;
		bool anisotropy;
		bool dot3;
		bool cubeMapping;
		bool hardwareStencil;
		bool vbo;
		bool vertexProgram;
		bool fragmentProgram;
		bool textureCompression;
		bool textureCompressionDXT;
		bool textureCompressionVTC;
		bool scissorTest;
		bool twoSidedStencil;
		bool stencilWrap;
		bool hardwareOcclusion;
		bool userClipPlanes;
		bool vertexFormatUByte4;
		bool infiniteFarPlane;
		bool hardwareRenderToTexture;
		bool textureFloat;
		bool nonPowerOf2Textures;
		bool texture3D;
		bool pointSprites;
		bool pointExtendedParameters;
		bool vertexTextureFetch;
		bool mipMapLODBias;
		bool mrTDifferentBitDepths;
		bool alphaToCoverage;
		bool fetch4;
		bool hardwareInstancing;
		bool textureCompression3Dc;
		bool intZ;

		/// <summary>
		/// The out arguments must stay in exactly the order getData declares, because values are
		/// matched by position. Swapping two of the same type would exchange their values without
		/// any error. The native pointer is read only here and is not stored, so the object holds
		/// no native reference afterwards.
		/// </summary>
		internal unsafe RenderSystemCapabilities( Ogre.RenderSystemCapabilities* native )
		{
			Ogre.RenderSystemCapabilities.getData( native, out numWorldMatrices, out numTextureUnits,
				out stencilBufferBitDepth, out numVertexBlendMatrices, out vertexProgramConstantFloatCount,
				out vertexProgramConstantIntCount, out vertexProgramConstantBoolCount,
				out fragmentProgramConstantFloatCount, out fragmentProgramConstantIntCount,
				out fragmentProgramConstantBoolCount, out numMultiRenderTargets, out maxPointSize,
				out reservedFlag1, out reservedValue, out reservedFlag2, out maxVertexProgramInstructions,
				out maxFragmentProgramInstructions, out maxTextureSize, out vendor, out autoMipmap,
				out blending, out anisotropy, out dot3, out cubeMapping, out hardwareStencil, out vbo,
				out vertexProgram, out fragmentProgram, out textureCompression, out textureCompressionDXT,
				out textureCompressionVTC, out scissorTest, out twoSidedStencil, out stencilWrap,
				out hardwareOcclusion, out userClipPlanes, out vertexFormatUByte4, out infiniteFarPlane,
				out hardwareRenderToTexture, out textureFloat, out nonPowerOf2Textures, out texture3D,
				out pointSprites, out pointExtendedParameters, out vertexTextureFetch, out mipMapLODBias,
				out mrTDifferentBitDepths, out alphaToCoverage, out fetch4, out hardwareInstancing,
				out textureCompression3Dc, out intZ );
		}

		public int NumWorldMatrices
		{
			get { return numWorldMatrices; }
		}

		public int NumTextureUnits
		{
			get { return numTextureUnits; }
		}

		public int StencilBufferBitDepth
		{
			get { return stencilBufferBitDepth; }
		}

		public int NumVertexBlendMatrices
		{
			get { return numVertexBlendMatrices; }
		}

		public int VertexProgramConstantFloatCount
		{
			get { return vertexProgramConstantFloatCount; }
		}

		public int VertexProgramConstantIntCount
		{
			get { return vertexProgramConstantIntCount; }
		}

		public int VertexProgramConstantBoolCount
		{
			get { return vertexProgramConstantBoolCount; }
		}

		public int FragmentProgramConstantFloatCount
		{
			get { return fragmentProgramConstantFloatCount; }
		}

		public int FragmentProgramConstantIntCount
		{
			get { return fragmentProgramConstantIntCount; }
		}

		public int FragmentProgramConstantBoolCount
		{
			get { return fragmentProgramConstantBoolCount; }
		}

		public int NumMultiRenderTargets
		{
			get { return numMultiRenderTargets; }
		}

		/// <summary>
		/// Max Point Size
		/// </summary>
		public float MaxPointSize
		{
			get { return maxPointSize; }
		}

		/// <summary>
		/// Max number of instructions for vertex programs
		/// </summary>
		public int MaxVertexProgramInstructions
		{
			// Read by RenderSystem.Initialize2: below 512, the non-Direct3D, non-ES path reports
			// no Shader Model 3.
			get { return maxVertexProgramInstructions; }
		}

		/// <summary>
		/// Max number of instructions for fragment programs
		/// </summary>
		public int MaxFragmentProgramInstructions
		{
			get { return maxFragmentProgramInstructions; }
		}

		/// <summary>
		/// Max supported texture size
		/// </summary>
		public int MaxTextureSize
		{
			get { return maxTextureSize; }
		}

		/// <summary>
		/// Hardware automatic mipmap
		/// </summary>
		public bool AutoMipmap
		{
			get { return autoMipmap; }
		}

		/// <summary>
		/// Blending between stages
		/// </summary>
		public bool Blending
		{
			get { return blending; }
		}

		/// <summary>
		/// Anisotropic texture filtering
		/// </summary>
		public bool Anisotropy
		{
			get { return anisotropy; }
		}

		/// <summary>
		/// Dot product (DOT3) blending between stages
		/// </summary>
		public bool DOT3
		{
			get { return dot3; }
		}

		/// <summary>
		/// Cube mapping
		/// </summary>
		public bool CubeMapping
		{
			get { return cubeMapping; }
		}

		/// <summary>
		/// Hardware stencil buffer
		/// </summary>
		public bool HardwareStencil
		{
			get { return hardwareStencil; }
		}

		/// <summary>
		/// Support for hardware (GPU) vertex/index buffers
		/// </summary>
		public bool VBO
		{
			get { return vbo; }
		}

		/// <summary>
		/// Vertex programs (ie vertex shaders)
		/// </summary>
		public bool VertexProgram
		{
			get { return vertexProgram; }
		}

		/// <summary>
		/// Fragment programs (ie fragment shaders)
		/// </summary>
		public bool FragmentProgram
		{
			get { return fragmentProgram; }
		}

		/// <summary>
		/// GPU compressed texture support (various formats, at least DXT)
		/// </summary>
		public bool TextureCompression
		{
			get { return textureCompression; }
		}

		/// <summary>
		/// GPU compressed texture (DXT) support
		/// </summary>
		public bool TextureCompressionDXT
		{
			get { return textureCompressionDXT; }
		}

		/// <summary>
		/// GPU compressed texture (VTC) support
		/// </summary>
		public bool TextureCompressionVTC
		{
			get { return textureCompressionVTC; }
		}

		/// <summary>
		/// Scissor test
		/// </summary>
		public bool ScissorTest
		{
			get { return scissorTest; }
		}

		/// <summary>
		/// Two-sided stencils
		/// </summary>
		public bool TwoSidedStencil
		{
			get { return twoSidedStencil; }
		}

		/// <summary>
		/// Stencil buffer wrapping
		/// </summary>
		public bool StencilWrap
		{
			get { return stencilWrap; }
		}

		/// <summary>
		/// Hardware occlusion query
		/// </summary>
		public bool HardwareOcclusion
		{
			get { return hardwareOcclusion; }
		}

		/// <summary>
		/// User clip planes
		/// </summary>
		public bool UserClipPlanes
		{
			get { return userClipPlanes; }
		}

		/// <summary>
		/// RSC_VET_UBYTE4 element type
		/// </summary>
		public bool VertexFormatUByte4
		{
			get { return vertexFormatUByte4; }
		}

		/// <summary>
		/// Infinite far plane projection
		/// </summary>
		public bool InfiniteFarPlane
		{
			get { return infiniteFarPlane; }
		}

		/// <summary>
		/// Hardware render-to-texture
		/// </summary>
		public bool HardwareRenderToTexture
		{
			// One of the three conditions checked in RenderSystem.IsDepthShadowmapSupported.
			get { return hardwareRenderToTexture; }
		}

		/// <summary>
		/// Floating point texture format
		/// </summary>
		public bool TextureFloat
		{
			get { return textureFloat; }
		}

		/// <summary>
		/// Non-power of two textures
		/// </summary>
		public bool NonPowerOf2Textures
		{
			get { return nonPowerOf2Textures; }
		}

		/// <summary>
		/// Volume textures
		/// </summary>
		public bool Texture3D
		{
			get { return texture3D; }
		}

		/// <summary>
		/// Point sprite rendering
		/// </summary>
		public bool PointSprites
		{
			get { return pointSprites; }
		}

		/// <summary>
		/// Extra point parameters
		/// </summary>
		public bool PointExtendedParameters
		{
			get { return pointExtendedParameters; }
		}

		/// <summary>
		/// Vertex texture fetching
		/// </summary>
		public bool VertexTextureFetch
		{
			get { return vertexTextureFetch; }
		}

		/// <summary>
		/// Mipmap LOD biasing
		/// </summary>
		public bool MipMapLODBias
		{
			get { return mipMapLODBias; }
		}

		/// <summary>
		/// Allows alternate bit depths for multiple render targets
		/// </summary>
		public bool MRTDifferentBitDepths
		{
			get { return mrTDifferentBitDepths; }
		}

		/// <summary>
		/// Alpha to coverage support
		/// </summary>
		public bool AlphaToCoverage
		{
			get { return alphaToCoverage; }
		}

		/// <summary>
		/// Fetch 4 support (per texture sample)
		/// </summary>
		public bool Fetch4
		{
			get { return fetch4; }
		}

		/// <summary>
		/// Hardware accelerated instancing
		/// </summary>
		public bool HardwareInstancing
		{
			get { return hardwareInstancing; }
		}

		/// <summary>
		/// 3Dc texture compression
		/// </summary>
		public bool TextureCompression3Dc
		{
			get { return textureCompression3Dc; }
		}

		/// <summary>
		/// GPU vendor
		/// </summary>
		public GPUVendors Vendor
		{
			// Copied from native like the rest. It is separate from RenderSystem's GPU code name,
			// which is derived from the description string.
			get { return vendor; }
		}

		/// <summary>
		/// Returned as reported by the last out argument of getData.
		/// </summary>
		public bool IntZ
		{
			get { return intZ; }
		}
	}
}
