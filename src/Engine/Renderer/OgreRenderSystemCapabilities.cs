/*
 * Reads the whole capability record of a native capabilities object in one call, filling fifty-one
 * out parameters instead of calling once per value. The pointer passed as _this is the one
 * OgreRenderSystem.getCapabilities returns.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRenderSystemCapabilities
	{
		/// <summary>
		/// P/Invoke matches arguments by position only, so the order and types here must stay
		/// identical to the native export. Inserting, dropping or reordering one out parameter
		/// shifts every later value into the wrong variable. Each bool is marshalled as a single
		/// byte and the vendor enum as its underlying integer, and maxPointSize is the only float.
		/// Because all are out parameters, the caller need not initialise them before the call.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystemCapabilities_getData", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void getData(
			void* _this,
			out int numWorldMatrices,
			out int numTextureUnits,
			out int stencilBufferBitDepth,
			out int numVertexBlendMatrices,
			out int vertexProgramConstantFloatCount,
			out int vertexProgramConstantIntCount,
			out int vertexProgramConstantBoolCount,
			out int fragmentProgramConstantFloatCount,
			out int fragmentProgramConstantIntCount,
			out int fragmentProgramConstantBoolCount,
			out int numMultiRenderTargets,
			out float maxPointSize,
			[MarshalAs(UnmanagedType.U1)]out bool nonPOW2TexturesLimited,
			out int numVertexTextureUnits,
			[MarshalAs(UnmanagedType.U1)]out bool vertexTextureUnitsShared,
			out int maxVertexProgramInstructions,
			out int maxFragmentProgramInstructions,
			out int maxTextureSize,
			out GPUVendors vendor,
			[MarshalAs(UnmanagedType.U1)]out bool autoMipmap,
			[MarshalAs(UnmanagedType.U1)]out bool blending,
			[MarshalAs(UnmanagedType.U1)]out bool anisotropy,
			[MarshalAs(UnmanagedType.U1)]out bool dot3,
			[MarshalAs(UnmanagedType.U1)]out bool cubeMapping,
			[MarshalAs(UnmanagedType.U1)]out bool hardwareStencil,
			[MarshalAs(UnmanagedType.U1)]out bool vbo,
			[MarshalAs(UnmanagedType.U1)]out bool vertexProgram,
			[MarshalAs(UnmanagedType.U1)]out bool fragmentProgram,
			[MarshalAs(UnmanagedType.U1)]out bool textureCompression,
			[MarshalAs(UnmanagedType.U1)]out bool textureCompressionDXT,
			[MarshalAs(UnmanagedType.U1)]out bool textureCompressionVTC,
			[MarshalAs(UnmanagedType.U1)]out bool scissorTest,
			[MarshalAs(UnmanagedType.U1)]out bool twoSidedStencil,
			[MarshalAs(UnmanagedType.U1)]out bool stencilWrap,
			[MarshalAs(UnmanagedType.U1)]out bool hardwareOcclusion,
			[MarshalAs(UnmanagedType.U1)]out bool userClipPlanes,
			[MarshalAs(UnmanagedType.U1)]out bool vertexFormatUByte4,
			[MarshalAs(UnmanagedType.U1)]out bool infiniteFarPlane,
			[MarshalAs(UnmanagedType.U1)]out bool hardwareRenderToTexture,
			[MarshalAs(UnmanagedType.U1)]out bool textureFloat,
			[MarshalAs(UnmanagedType.U1)]out bool nonPowerOf2Textures,
			[MarshalAs(UnmanagedType.U1)]out bool texture3D,
			[MarshalAs(UnmanagedType.U1)]out bool pointSprites,
			[MarshalAs(UnmanagedType.U1)]out bool pointExtendedParameters,
			[MarshalAs(UnmanagedType.U1)]out bool vertexTextureFetch,
			[MarshalAs(UnmanagedType.U1)]out bool mipMapLODBias,
			[MarshalAs(UnmanagedType.U1)]out bool mrtDifferentBitDepths,
			[MarshalAs(UnmanagedType.U1)]out bool alphaToCoverage,
			[MarshalAs(UnmanagedType.U1)]out bool fetch4,
			[MarshalAs(UnmanagedType.U1)]out bool hardwareInstancing,
			[MarshalAs(UnmanagedType.U1)]out bool textureCompression3Dc);
	}
}
