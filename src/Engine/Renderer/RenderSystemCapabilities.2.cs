/*
 * Takes a one-time snapshot of the native render system's capability data. The constructor
 * receives a native capabilities pointer and fills every field through a single getData call with
 * out parameters, after which the object is read-only. RenderSystem builds it in
 * InitializeCapabilities and exposes it as Capabilities. RenderSystem also reads
 * MaxVertexProgramInstructions from it to decide shader model 3 on non-Direct3D back ends. The
 * values describe the device as it was at construction time, and a new instance is needed to see
 * fresh values.
 */
using System;
using System.Runtime.CompilerServices;
using Engine.MathEx;
using Engine;
using Engine.Utils;
using RenderSystemCapabilitiesInterop = OgreInterop.RenderSystemCapabilitiesInterop;

namespace Engine.Renderer
{
	/// <summary>
	/// Rendering capabilities.
	/// </summary>
	public sealed class RenderSystemCapabilities
	{
		//Matrices

		int numWorldMatrices;
		/// <summary>
		/// The counts here and below are copied once from native data and never change on the
		/// managed side.
		/// </summary>
		int numTextureUnits;
		int stencilBufferBitDepth;
		int numVertexBlendMatrices;

		//General

		bool autoMipmap;
		/// <summary>
		/// Each support flag is a plain boolean from the same snapshot, true when the native
		/// capabilities report the feature.
		/// </summary>
		bool blending;
		bool anisotropy;
		bool dot3;
		bool cubeMapping;
		bool hardwareStencil;
		bool vbo;

		//Vertex Programs

		bool vertexProgram;
		/// <summary>
		/// Constant register counts for vertex programs, reported separately for float, int and
		/// bool constants.
		/// </summary>
		int vertexProgramConstantFloatCount;
		int vertexProgramConstantIntCount;
		int vertexProgramConstantBoolCount;
		/// <summary>
		/// RenderSystem reads this on non-Direct3D back ends: 512 or more instructions counts as
		/// shader model 3 there.
		/// </summary>
		int maxVertexProgramInstructions;

		//Fragment Programs

		bool fragmentProgram;
		/// <summary>
		/// Constant register counts for fragment programs, matching the vertex program counts
		/// above.
		/// </summary>
		int fragmentProgramConstantFloatCount;
		int fragmentProgramConstantIntCount;
		int fragmentProgramConstantBoolCount;
		int maxFragmentProgramInstructions;

		//Texture Compression

		bool textureCompression;
		bool textureCompressionDXT;
		bool textureCompressionVTC;

		//Scissor Test
		bool scissorTest;

		//Two Sided Stencil
		bool twoSidedStencil;
		bool stencilWrap;

		//Hardware Occlusion Query
		bool hardwareOcclusion;

		//User Clip Planes
		bool userClipPlanes;
		/// <summary>
		/// Number of simultaneous render targets the device reports.
		/// </summary>
		int numMultiRenderTargets;

		//VertexFormatUByte4
		bool vertexFormatUByte4;

		//Infinite Far Plane
		bool infiniteFarPlane;

		//Hardware render-to-texture
		bool hardwareRenderToTexture;
		/// <summary>
		/// The only floating-point value in the snapshot; getData fills it as a float.
		/// </summary>
		float maxPointSize;
		int maxTextureSize;

		/// <summary>
		/// Filled by getData in their own slots but given no getter here. They must keep their
		/// position in the getData call, because the out arguments are matched to the native
		/// signature by position.
		/// </summary>
		bool unexposedFlag1;
		int unexposedCount;
		bool unexposedFlag2;

		//Floating point textures
		bool textureFloat;

		//Non-POW2 textures
		bool nonPowerOf2Textures;

		//3d textures
		bool texture3D;

		//Point Sprites
		bool pointSprites;

		//Extended point parameters
		bool pointExtendedParameters;

		//Vertex texture fetching
		bool vertexTextureFetch;

		//mipmap LOD biasing?
		bool mipmapLODBias;

		//MRT
		bool mrtDifferentBitDepths;

		//float4 fetch?
		bool fetch4;

		//AlphaToCoverage?
		bool alphaToCoverage;

		/// <summary>
		/// Vendor as reported in the native capabilities. RenderSystem's vendor flags come from the
		/// GPU code name instead, so the two are separate sources.
		/// </summary>
		GPUVendors vendor;

		//Hardware instancing
		bool hardwareInstancing;

		bool intZ;

		//3Dc texture compression
		bool textureCompression3dc;

		//Nicer Get methods

		/// <summary>
		/// Gets number of world matrices available.
		/// </summary>
		public int NumWorldMatrices
		{
			get { return numWorldMatrices; }
		}

		/// <summary>
		/// Gets number of texture units available for multitexturing.
		/// </summary>
		public int NumTextureUnits
		{
			get { return numTextureUnits; }
		}

		/// <summary>
		/// Gets how many stencil bits are available in stencil buffer.
		/// </summary>
		public int StencilBufferBitDepth
		{
			get { return stencilBufferBitDepth; }
		}

		/// <summary>
		/// Gets number of matrices available for vertex blend.
		/// </summary>
		public int NumVertexBlendMatrices
		{
			get { return numVertexBlendMatrices; }
		}

		/// <summary>
		/// Gets number of floating-point constants available for vertex programs.
		/// </summary>
		public int VertexProgramConstantFloatCount
		{
			get { return vertexProgramConstantFloatCount; }
		}

		/// <summary>
		/// Gets number of integer constants available for vertex programs.
		/// </summary>
		public int VertexProgramConstantIntCount
		{
			get { return vertexProgramConstantIntCount; }
		}

		/// <summary>
		/// Gets number of boolean constants available for vertex programs.
		/// </summary>
		public int VertexProgramConstantBoolCount
		{
			get { return vertexProgramConstantBoolCount; }
		}

		/// <summary>
		/// Gets number of floating-point constants available for fragment programs.
		/// </summary>
		public int FragmentProgramConstantFloatCount
		{
			get { return fragmentProgramConstantFloatCount; }
		}

		/// <summary>
		/// Gets number of integer constants available for fragment programs.
		/// </summary>
		public int FragmentProgramConstantIntCount
		{
			get { return fragmentProgramConstantIntCount; }
		}

		/// <summary>
		/// Gets number of boolean constants available for fragment programs.
		/// </summary>
		public int FragmentProgramConstantBoolCount
		{
			get { return fragmentProgramConstantBoolCount; }
		}

		/// <summary>
		/// Gets number of simultaneous render targets.
		/// </summary>
		public int NumMultiRenderTargets
		{
			get { return numMultiRenderTargets; }
		}

		/// <summary>
		/// Gets maximum point size.
		/// </summary>
		public float MaxPointSize
		{
			get { return maxPointSize; }
		}

		/// <summary>
		/// Gets maximum number of vertex program instructions.
		/// </summary>
		public int MaxVertexProgramInstructions
		{
			get { return maxVertexProgramInstructions; }
		}

		/// <summary>
		/// Gets maximum number of fragment program instructions.
		/// </summary>
		public int MaxFragmentProgramInstructions
		{
			get { return maxFragmentProgramInstructions; }
		}

		/// <summary>
		/// Gets maximum texture size.
		/// </summary>
		public int MaxTextureSize
		{
			get { return maxTextureSize; }
		}

		/// <summary>
		/// Indicates whether the device supports automatic mipmap generation.
		/// </summary>
		public bool AutoMipmap
		{
			get { return autoMipmap; }
		}

		/// <summary>
		/// Gets whether the device supports blending among texture units.
		/// </summary>
		public bool Blending
		{
			get { return blending; }
		}

		/// <summary>
		/// Gets whether the device supports anisotropy for texture filtering.
		/// </summary>
		public bool Anisotropy
		{
			get { return anisotropy; }
		}

		/// <summary>
		/// Gets whether the device has a dot3 product.
		/// </summary>
		public bool DOT3
		{
			get { return dot3; }
		}

		/// <summary>
		/// Gets whether the device supports cube mapping.
		/// </summary>
		public bool CubeMapping
		{
			get { return cubeMapping; }
		}

		/// <summary>
		/// Gets whether the device supports hardware stencil buffers.
		/// </summary>
		public bool HardwareStencil
		{
			get { return hardwareStencil; }
		}

		/// <summary>
		/// Gets whether the device support Vertex Buffer Objects.
		/// </summary>
		public bool VBO
		{
			get { return vbo; }
		}

		/// <summary>
		/// Gets whether the device supports vertex programming.
		/// </summary>
		public bool VertexProgram
		{
			get { return vertexProgram; }
		}

		/// <summary>
		/// Gets whether the device supports fragment programming.
		/// </summary>
		public bool FragmentProgram
		{
			get { return fragmentProgram; }
		}

		/// <summary>
		/// Gets whether the device supports texture compression.
		/// </summary>
		public bool TextureCompression
		{
			get { return textureCompression; }
		}

		/// <summary>
		/// Gets whether the device supports DXT texture compression.
		/// </summary>
		public bool TextureCompressionDXT
		{
			get { return textureCompressionDXT; }
		}

		/// <summary>
		/// Gets whether the device supports VTC texture compression.
		/// </summary>
		public bool TextureCompressionVTC
		{
			get { return textureCompressionVTC; }
		}

		/// <summary>
		/// Gets whether scissor test can be used.
		/// </summary>
		public bool ScissorTest
		{
			get { return scissorTest; }
		}

		/// <summary>
		/// Gets whether two side stencil be used.
		/// </summary>
		public bool TwoSidedStencil
		{
			get { return twoSidedStencil; }
		}

		/// <summary>
		/// Gets whether the device support wrap stencil value at the boundary of the
		/// value range.
		/// </summary>
		public bool StencilWrap
		{
			get { return stencilWrap; }
		}

		/// <summary>
		/// Gets whether the device supports hardware occlusion.
		/// </summary>
		public bool HardwareOcclusion
		{
			get { return hardwareOcclusion; }
		}

		/// <summary>
		/// Gets whether the device supports user clip planes.
		/// </summary>
		public bool UserClipPlanes
		{
			get { return userClipPlanes; }
		}

		/// <summary>
		/// Gets whether is supports the rendering system specific vertex format ubyte4.
		/// </summary>
		public bool VertexFormatUByte4
		{
			get { return vertexFormatUByte4; }
		}

		/// <summary>
		/// Gets whether or not the rendersystem supports an infinite far plane.
		/// </summary>
		public bool InfiniteFarPlane
		{
			get { return infiniteFarPlane; }
		}

		/// <summary>
		/// Gets whether the device supports hardware render-to-texture.
		/// </summary>
		public bool HardwareRenderToTexture
		{
			get { return hardwareRenderToTexture; }
		}

		/// <summary>
		/// Gets whether floating point texture formats are supported.
		/// </summary>
		public bool TextureFloat
		{
			get { return textureFloat; }
		}

		/// <summary>
		/// Gets whether non-power-of-2 textures are supported.
		/// </summary>
		public bool NonPowerOf2Textures
		{
			get { return nonPowerOf2Textures; }
		}

		/// <summary>
		/// Gets whether 3d textures supported.
		/// </summary>
		public bool Texture3D
		{
			get { return texture3D; }
		}

		/// <summary>
		/// Gets whether point sprites supported.
		/// </summary>
		public bool PointSprites
		{
			get { return pointSprites; }
		}

		/// <summary>
		/// Gets whether device supports extended point parameters.
		/// </summary>
		public bool PointExtendedParameters
		{
			get { return pointExtendedParameters; }
		}

		/// <summary>
		/// Gets whether device supports vertex texture fetching.
		/// </summary>
		public bool VertexTextureFetch
		{
			get { return vertexTextureFetch; }
		}

		/// <summary>
		/// Gets whether mipmap LOD biasing is supported.
		/// </summary>
		public bool MipMapLODBias
		{
			get { return mipmapLODBias; }
		}

		/// <summary>
		/// Gets whether device supports different bit depths for each render target surfaces.
		/// </summary>
		public bool MRTDifferentBitDepths
		{
			get { return mrtDifferentBitDepths; }
		}

		/// <summary>
		/// Gets whether device supports alpha to coverage.
		/// </summary>
		public bool AlphaToCoverage
		{
			get { return alphaToCoverage; }
		}

		/// <summary>
		/// Gets whether device supports float4 fetching.
		/// </summary>
		public bool Fetch4
		{
			get { return fetch4; }
		}

		/// <summary>
		/// Gets whether device supports hardware instancing.
		/// </summary>
		public bool HardwareInstancing
		{
			get { return hardwareInstancing; }
		}

		/// <summary>
		/// Gets whether device supports 3Dc texture compression.
		/// </summary>
		public bool TextureCompression3Dc
		{
			get { return textureCompression3dc; }
		}

		/// <summary>
		/// Returns the vendor copied from native capabilities at construction.
		/// </summary>
		public GPUVendors Vendor
		{
			get { return vendor; }
		}

		/// <summary>
		/// Returns the intZ flag copied from native capabilities at construction.
		/// </summary>
		public bool IntZ
		{
			get { return intZ; }
		}

		/// <summary>
		/// The order of the out arguments must match the native getData signature exactly. Swapping
		/// two ints or two bools would still compile but would store each value under the wrong
		/// name.
		/// </summary>
		internal unsafe RenderSystemCapabilities( RenderSystemCapabilitiesInterop* nativeCapabilities )
		{
			// Every field is assigned in this one call. The native pointer is not kept, so it only
			// has to be valid while the constructor runs.
			RenderSystemCapabilitiesInterop.getData( (void*)nativeCapabilities,
				out numWorldMatrices,
				out numTextureUnits,
				out stencilBufferBitDepth,
				out numVertexBlendMatrices,
				out vertexProgramConstantFloatCount,
				out vertexProgramConstantIntCount,
				out vertexProgramConstantBoolCount, 
				out fragmentProgramConstantFloatCount, 
				out fragmentProgramConstantIntCount,
				out fragmentProgramConstantBoolCount,
				out numMultiRenderTargets,
				out maxPointSize,
				out unexposedFlag1,
				out unexposedCount,
				out unexposedFlag2,
				out maxVertexProgramInstructions, 
				out maxFragmentProgramInstructions,
				out maxTextureSize,
				out vendor, 
				out autoMipmap,
				out blending,
				out anisotropy,
				out dot3,
				out cubeMapping,
				out hardwareStencil, 
				out vbo,
				out vertexProgram,
				out fragmentProgram,
				out textureCompression,
				out textureCompressionDXT,
				out textureCompressionVTC, 
				out scissorTest,
				out twoSidedStencil,
				out stencilWrap,
				out hardwareOcclusion,
				out userClipPlanes,
				out vertexFormatUByte4, 
				out infiniteFarPlane,
				out hardwareRenderToTexture,
				out textureFloat,
				out nonPowerOf2Textures,
				out texture3D,
				out pointSprites,
				out pointExtendedParameters, 
				out vertexTextureFetch, 
				out mipmapLODBias,
				out mrtDifferentBitDepths, 
				out alphaToCoverage,
				out fetch4,
				out hardwareInstancing, 
				out textureCompression3dc,
				out intZ );
		}
	}
}
