namespace Engine.Renderer
{
	/// <summary>
	/// The shadow technique as the native scene manager takes it: the detail-type bits
	/// (additive 0x01, modulative 0x02, integrated 0x04) joined with the kind (stencil 0x10,
	/// texture 0x20).
	/// </summary>
	internal enum NativeShadowType
	{
		SHADOWTYPE_NONE = 0x00,
		SHADOWTYPE_STENCIL_ADDITIVE = 0x11,
		SHADOWTYPE_TEXTURE_MODULATIVE = 0x22,
		SHADOWTYPE_TEXTURE_MODULATIVE_INTEGRATED = 0x26,
	}
}
