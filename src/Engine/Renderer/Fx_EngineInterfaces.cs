/*
 * Defines the shared rendering enumerations used across the engine, from text alignment and
 * blending to vertex formats, render queues and GPU identification. Several carry explicit values:
 * some start at 1, render queue groups are spaced by fives and tens, and the internal queue IDs
 * reuse those numbers with Background and Overlay added around them. GPUVendors and GPUCodeNames
 * cross into native code as integers through the render system bindings, so reordering their
 * members changes their meaning.
 */
using System;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines the alignment of a text area in the horizontal direction.
	/// </summary>
	public enum HorizontalAlign
	{
		Left,
		Center,
		Right,
	}

	/// <summary>
	/// Defines the alignment of a text area in the vertical direction.
	/// </summary>
	public enum VerticalAlign
	{
		Top,
		Center,
		Bottom,
	}

	/// <summary>
	/// Defines different events that can happen in a <see cref="Renderer"/>.
	/// </summary>
	public enum RenderSystemEvents
	{
		DeviceLost,
		DeviceRestored,
	}

	public enum RenderLightType
	{
		Point,
		Directional,
		Spot,
	}

	public enum CullingMode
	{
		/// <summary>
		/// Numbering starts at 1, so default(CullingMode) is 0 and matches no named member.
		/// PolygonMode and RenderOperationType start at 1 in the same way.
		/// </summary>
		None = 1,
		Clockwise,
		Anticlockwise,
	}

	public enum PolygonMode
	{
		Points = 1,
		Wireframe,
		Solid,
	}

	public enum FogMode
	{
		None,
		Exp,
		Exp2,
		Linear,
	}

	public enum CompareFunction
	{
		AlwaysFail,
		AlwaysPass,
		Less,
		LessEqual,
		Equal,
		NotEqual,
		GreaterEqual,
		Greater,
	}

	public enum SceneBlendFactor
	{
		One,
		Zero,
		DestColor,
		SourceColor,
		OneMinusDestColor,
		OneMinusSourceColor,
		DestAlpha,
		SourceAlpha,
		OneMinusDestAlpha,
		OneMinusSourceAlpha,
	}

	public enum TextureAddressingMode
	{
		Wrap,
		Mirror,
		Clamp,
		Border,
	}

	public enum FilterOptions
	{
		None,
		Point,
		Linear,
		Anisotropic,
	}

	public enum FilterType
	{
		Min,
		Mag,
		Mip,
	}

	public enum RenderOperationType
	{
		PointList = 1,
		LineList,
		LineStrip,
		TriangleList,
		TriangleStrip,
		TriangleFan,
	}

	public enum GpuProgramType
	{
		Vertex,
		Fragment,
	}

	public enum LayerBlendOperation
	{
		Replace,
		Add,
		Modulate,
		AlphaBlend,
	}

	public enum LayerBlendOperationEx
	{
		Source1,
		Source2,
		Modulate,
		ModulateX2,
		ModulateX4,
		Add,
		AddSigned,
		AddSmooth,
		Subtract,
		BlendDiffuseAlpha,
		BlendTextureAlpha,
		BlendCurrentAlpha,
		BlendManual,
		DotProduct,
		BlendDiffuseColor,
	}

	public enum LayerBlendSource
	{
		Current,
		Texture,
		Diffuse,
		Specular,
		Manual,
	}

	public enum GPUVendors
	{
		/// <summary>
		/// Declaration order fixes the integers passed to
		/// forceSetInitParametersForShaderCacheCompiler: Unknown is 0, NVidia 1, ATI 2, Intel 3,
		/// and so on up to Nokia at 10.
		/// </summary>
		Unknown,
		NVidia,
		ATI,
		Intel,
		S3,
		Matrox,
		_3DLabs,
		SIS,
		ImaginationTechnologies,
		Apple,
		Nokia,
	}

	public enum GPUCodeNames
	{
		/// <summary>
		/// Values run consecutively across the three families: GeForce_Unknown is 1, Radeon_Unknown
		/// 13, Intel_Unknown 22 and Intel_HDGraphics 23. Inserting a member therefore shifts every
		/// later value returned by getGPUCodeName.
		/// </summary>
		Unknown,
		GeForce_Unknown,
		GeForce_NV10,
		GeForce_NV20,
		GeForce_NV30,
		GeForce_NV40,
		GeForce_G70,
		GeForce_G80,
		GeForce_G90,
		GeForce_G100,
		GeForce_G200,
		GeForce_G300,
		GeForce_G400,

		Radeon_Unknown,
		Radeon_R100,
		Radeon_R200,
		Radeon_R300,
		Radeon_R400,
		Radeon_R500,
		Radeon_R600,
		Radeon_R700,
		Radeon_R800,

		Intel_Unknown,
		Intel_HDGraphics,
	}

	/// <summary>
	/// Defines the type of light shadowing technique.
	/// </summary>
	public enum ShadowTechniques
	{
		/// No shadows
		None,
		/// <summary>
		/// Members are implicitly numbered from None at 0 to Stencil at 7, with the three PSSM
		/// variants at 4 to 6.
		/// </summary>
		ShadowmapLow,
		ShadowmapMedium,
		ShadowmapHigh,
		/// PSSM
		ShadowmapLowPSSM,
		ShadowmapMediumPSSM,
		ShadowmapHighPSSM,
		Stencil
	}

	public enum IlluminationStage
	{
		Ambient,
		PerLight,
		Decal,
		Unknown,
	}

	public enum RenderQueueGroups
	{
		/// <summary>
		/// The values are unique and ascend from SkiesEarly at 5 to SkiesLate at 95, with the world
		/// geometry groups at 25 and 75 between the tens.
		/// </summary>
		SkiesEarly = 5,
		Queue1 = 10,
		Queue2 = 20,
		WorldGeometry1 = 25,
		Queue3 = 30,
		Queue4 = 40,
		Main = 50,
		Queue6 = 60,
		Queue7 = 70,
		WorldGeometry2 = 75,
		Queue8 = 80,
		Queue9 = 90,
		SkiesLate = 95,
	}

	public enum InternalRenderQueueGroupID
	{
		/// <summary>
		/// Background takes 0 implicitly, below every RenderQueueGroups value, and Overlay at 100
		/// sits above SkiesLate at 95. The middle members copy the RenderQueueGroups values, so a
		/// cast between the two enums keeps the number.
		/// </summary>
		Background,
		SkiesEarly = (int)RenderQueueGroups.SkiesEarly,
		Queue1 = (int)RenderQueueGroups.Queue1,
		Queue2 = (int)RenderQueueGroups.Queue2,
		WorldGeometry1 = (int)RenderQueueGroups.WorldGeometry1,
		Queue3 = (int)RenderQueueGroups.Queue3,
		Queue4 = (int)RenderQueueGroups.Queue4,
		Main = (int)RenderQueueGroups.Main,
		Queue6 = (int)RenderQueueGroups.Queue6,
		Queue7 = (int)RenderQueueGroups.Queue7,
		WorldGeometry2 = (int)RenderQueueGroups.WorldGeometry2,
		Queue8 = (int)RenderQueueGroups.Queue8,
		Queue9 = (int)RenderQueueGroups.Queue9,
		SkiesLate = (int)RenderQueueGroups.SkiesLate,

		Overlay = 100,
	}

	public enum TextureFilterOptions
	{
		None,
		Bilinear,
		Trilinear,
		Anisotropic,
	}

	public enum ProgressiveMeshVertexReductionQuota
	{
		Constant,
		Proportional,
	}

	/// <summary>
	/// Flags describing the type of frame buffers.
	/// </summary>
	[Flags]
	public enum FrameBufferType
	{
		/// <summary>
		/// These are powers of two, so Color | Depth | Stencil is 7 and each buffer bit can be
		/// tested separately.
		/// </summary>
		Color = 1,
		Depth = 2,
		Stencil = 4,
	}

	/// <summary>
	/// Implicit numbering starts with Float1 at 0, so Color is 4, UByte4 9, ColorARGB 10 and
	/// ColorABGR 11.
	/// </summary>
	public enum VertexElementType
	{
		/// <summary>
		/// Single-component, 32-bit floating point.
		/// </summary>
		Float1,
		/// <summary>
		/// Two-component, 32-bit floating point.
		/// </summary>
		Float2,
		/// <summary>
		/// Three-component, 32-bit floating point.
		/// </summary>
		Float3,
		/// <summary>
		/// Four-component, 32-bit floating point.
		/// </summary>
		Float4,

		/// <summary>
		/// An RGBA colour stored in integer bytes, deprecated in Direct3D9, stored in D3D-specific notation
		/// </summary>
		Color,

		/// <summary>
		/// Single-component, 16-bit signed integers.
		/// </summary>
		Short1,
		/// <summary>
		/// Two-component, 16-bit signed integers.
		/// </summary>
		Short2,
		/// <summary>
		/// Three-component, 16-bit signed integers.
		/// </summary>
		Short3,
		/// <summary>
		/// Four-component, 16-bit signed integers.
		/// </summary>
		Short4,

		/// <summary>
		/// Four-component, 8-bit unsigned bytes.
		/// </summary>
		UByte4,

		/// <summary>
		/// An RGBA colour stored in integer bytes, deprecated in Direct3D9, in ARGB notation
		/// </summary>
		ColorARGB,
		/// <summary>
		/// An RGBA colour stored in integer bytes, deprecated in Direct3D9, in ABGR notation
		/// </summary>
		ColorABGR,
	}

	/// <summary>
	/// Numbering starts at 1, so Diffuse is 5, Specular 6, TextureCoordinates 7 and Tangent 9, and
	/// default(VertexElementSemantic) names no member.
	/// </summary>
	public enum VertexElementSemantic
	{
		/// <summary>
		/// Position, 2 or 3 components
		/// </summary>
		Position = 1,
		/// <summary>
		/// Blending weights 
		/// </summary>
		BlendWeights,
		/// <summary>
		/// <see cref="Renderer.VertexElementType.UByte4"/> indices
		/// </summary>
		BlendIndices,
		/// <summary>
		/// Normal, 3 components
		/// </summary>
		Normal,
		/// <summary>
		/// Diffuse or Specular components, <see cref="Renderer.VertexElementType.ColorARGB"/> color, D3D colour.
		/// </summary>
		Diffuse,
		Specular,
		/// <summary>
		/// Texture coordinates, 1 to 3 components
		/// </summary>
		TextureCoordinates,
		Binormal,
		Tangent,
	}

	public enum VertexAnimationType
	{
		None,
		Morph,
		Pose,
	}

	public enum SkeletonAnimationBlendMode
	{
		Average,
		Cumulative,
	}

	public enum SceneGraphTypes
	{
		Simple,
		Quadtree,
		Octree,
	}
}
