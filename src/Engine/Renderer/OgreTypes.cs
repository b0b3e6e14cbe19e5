#pragma warning disable IDE0130 // Namespace does not match folder structure.

namespace Engine.Renderer
{
	[System.Flags]
	public enum Capabilities
	{
		AutoMipmap = 0x00000002,
		Blending = 0x00000004,
		Anisotropy = 0x00000008,
		Dot3 = 0x00000010,
		CubeMapping = 0x00000020,
		HardwareStencil = 0x00000040,
		VBO = 0x00000080,
		VertexProgram = 0x00000200,
		FragmentProgram = 0x00000400,
		TextureCompression = 0x00000800,
		TextureCompressionDXT = 0x00001000,
		TextureCompressionVTC = 0x00002000,
		ScissorTest = 0x00004000,
		TwoSidedStencil = 0x00008000,
		StencilWrap = 0x00010000,
		HardwareOcclusion = 0x00020000,
		UserClipPlanes = 0x00040000,
		VertexFormatUByte4 = 0x00080000,
		InfiniteFarPlane = 0x00100000,
		HardwareRenderToTexture = 0x00200000,
		TextureFloat = 0x00400000,
		NonPowerOf2Textures = 0x00800000,
		Texture3D = 0x01000000,
		PointSprites = 0x02000000,
		PointExtendedParameters = 0x04000000,
		VertexTextureFetch = 0x08000000,
		MipMapLODBias = 0x10000000,
	}


	public enum ProjectionTypes
	{
		Orthographic,
		Perspective,
	}


	/// <summary>
	/// Setup mode for shadow textures.
	/// </summary>
	public enum ShadowTextureCameraSetups
	{
		/// <summary>
		/// A uniform texture space will be used to locate shadow casters for each light.
		/// This is the fastest technique but also the one which will provide the
		/// lowest quality, since it does not attempt to optimize the texture space
		/// It can be a good technique to use with stencil shadows though, since
		/// the stencil approach requires extruded geometry and introduces it's own
		/// imprecision.
		/// </summary>
		Uniform = 0,
		/// <summary>
		/// This is more sophisticated than ShadowTextureModeUniform since is attempts
		/// to optimise the usage of the shadow texture space by only allocating as
		/// much space as is needed based on the size of the light, and it's attenuation.
		/// However, it does not eliminate wasted space from the square shadow texture.
		/// </summary>
		UniformFocused = 1,
		/// <summary>
		/// This technique additionally takes account of the fact that you can't
		/// view a whole spotlight at once, and only allocates shadow texture space
		/// for that part of the spotlight which can be seen. This takes more
		/// calculation to determine focus points and for ranges, and may not always
		/// give a benefit depending on camera settings.
		/// </summary>
		LiSPSM = 2,
	}
}
