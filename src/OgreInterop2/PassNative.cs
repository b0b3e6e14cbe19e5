/*
 * Declares static P/Invoke bindings into the native OgreMain library for reading and changing a
 * render pass: texture unit states, GPU programs, colours, blending, depth, lighting, fog,
 * culling, alpha and a group of special-rendering light settings. Every method takes the native
 * pass as a raw void* first argument and calls a cdecl export by explicit entry-point name, so the
 * C# method names can differ from the exports. Bools are marshalled as one byte, input strings as
 * UTF-16, and enums by their integer value. No state is held on the managed side; it all lives in
 * the native object.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct PassNative
	{
		/// <summary>
		/// The count comes back as a plain int, and the index arguments of the get and remove calls
		/// below are passed through with no managed range check.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getNumTextureUnitStates", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumTextureUnitStates( void* _this );

		/// <summary>
		/// Hands back a raw native pointer; nothing on the managed side keeps the pointed-to object
		/// alive or learns when native code releases it.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getTextureUnitState", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getTextureUnitState( void* _this, int index );

		/// <summary>
		/// The name is marshalled as a null-terminated UTF-16 copy that lives only for this call;
		/// the new state is returned as a bare pointer with no managed wrapper.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_createTextureUnitState", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createTextureUnitState( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, int set );

		/// <summary>
		/// Any pointer obtained earlier from getTextureUnitState is neither cleared nor tracked
		/// here, so code holding one is not told of the removal.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_removeTextureUnitState", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeTextureUnitState( void* _this, int index );

		/// <summary>
		/// The U1 return attribute reads a one-byte bool; without it P/Invoke would fall back to
		/// its default four-byte BOOL and could misread a function that returns a single byte.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_hasVertexProgram", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool hasVertexProgram( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_hasFragmentProgram", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool hasFragmentProgram( void* _this );

		/// <summary>
		/// The parameters object comes back as untyped void*, so any use of it needs another native
		/// binding that accepts that pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getVertexProgramParameters", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getVertexProgramParameters( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFragmentProgramParameters", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getFragmentProgramParameters( void* _this );

		/// <summary>
		/// Returning IntPtr instead of string means the marshaller neither converts nor frees the
		/// native text; turning it into a string is left to the caller.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getVertexProgramName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getVertexProgramName( void* _this );

		/// <summary>
		/// resetParams is pushed as a single byte, matching the U1 marshalling used for every bool
		/// in this struct.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setVertexProgram", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setVertexProgram( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, [MarshalAs( UnmanagedType.U1 )] bool resetParams );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFragmentProgramName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getFragmentProgramName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setFragmentProgram", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setFragmentProgram( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, [MarshalAs( UnmanagedType.U1 )] bool resetParams );

		/// <summary>
		/// The colour getters return a pointer to native storage rather than a ColorValue, so the
		/// caller reads it in place. The setters pass a ColorValue by ref, which native code
		/// receives as an address. Both depend on ColorValue's layout matching the native one.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getAmbient", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getAmbient( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setAmbient", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAmbient( void* _this, ref ColorValue value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDiffuse", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getDiffuse( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setDiffuse", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDiffuse( void* _this, ref ColorValue value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecular", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getSpecular( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecular", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpecular( void* _this, ref ColorValue value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSelfIllumination", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getSelfIllumination( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSelfIllumination", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSelfIllumination( void* _this, ref ColorValue value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getShininess", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getShininess( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setShininess", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShininess( void* _this, float value );

		/// <summary>
		/// Enum results are read as their underlying integer, so SceneBlendFactor's managed values
		/// must line up with the native enumeration. The same holds for FogMode, CullingMode,
		/// CompareFunction, PolygonMode, RenderLightType and IlluminationStage below.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSourceBlendFactor", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe SceneBlendFactor getSourceBlendFactor( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDestBlendFactor", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe SceneBlendFactor getDestBlendFactor( void* _this );

		/// <summary>
		/// Source and destination factors are written together in one call, though they are read
		/// back through the two separate getters above.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSceneBlending", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSceneBlending( void* _this, SceneBlendFactor sourceFactor, SceneBlendFactor destFactor );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDepthCheckEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getDepthCheckEnabled( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setDepthCheckEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDepthCheckEnabled( void* _this, [MarshalAs( UnmanagedType.U1 )] bool enabled );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDepthWriteEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getDepthWriteEnabled( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setDepthWriteEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDepthWriteEnabled( void* _this, [MarshalAs( UnmanagedType.U1 )] bool enabled );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getIteratePerLight", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getIteratePerLight( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getRunOnlyForOneLightType", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getRunOnlyForOneLightType( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getOnlyLightType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe RenderLightType getOnlyLightType( void* _this );

		/// <summary>
		/// One call sets three values that getIteratePerLight, getRunOnlyForOneLightType and
		/// getOnlyLightType read back separately. onlyLightType must be supplied even when both
		/// flags are false, and changing only one value means reading the other two first and
		/// passing them back.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setIteratePerLight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setIteratePerLight( void* _this, [MarshalAs( UnmanagedType.U1 )] bool enabled, [MarshalAs( UnmanagedType.U1 )] bool onlyForOneLightType, RenderLightType onlyLightType );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getLightingEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getLightingEnabled( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setLightingEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setLightingEnabled( void* _this, [MarshalAs( UnmanagedType.U1 )] bool enabled );

		/// <summary>
		/// All fog settings go in through this one call, with the colour passed by reference, yet
		/// each has its own getter below. Changing a single setting therefore means reading the
		/// rest and resupplying them.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setFog", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setFog( void* _this, [MarshalAs( UnmanagedType.U1 )] bool overrideScene, FogMode mode, ref ColorValue colour, float density, float start, float end );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogOverride", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getFogOverride( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe FogMode getFogMode( void* _this );

		/// <summary>
		/// Like the material colour getters, this yields a pointer into native storage, not a copy.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getFogColour( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogStart", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getFogStart( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogEnd", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getFogEnd( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogDensity", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getFogDensity( void* _this );

		/// <summary>
		/// Get and set are separate native calls, so changing the counter relative to its current
		/// value takes a read followed by a write.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getRenderObjectPassEventCounter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getRenderObjectPassEventCounter( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setRenderObjectPassEventCounter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setRenderObjectPassEventCounter( void* _this, int counter );

		/// <summary>
		/// The managed enum is passed by its integer value with no validation, so a value cast from
		/// an arbitrary int reaches native code unchanged.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getCullingMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe CullingMode getCullingMode( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setCullingMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setCullingMode( void* _this, CullingMode mode );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getAlphaRejectFunction", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe CompareFunction getAlphaRejectFunction( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setAlphaRejectFunction", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAlphaRejectFunction( void* _this, CompareFunction func );

		/// <summary>
		/// The alpha reject value is one byte, so only 0 to 255 fit; a larger int must be narrowed
		/// by the caller first (an unchecked cast of 300 gives 44).
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getAlphaRejectValue", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe byte getAlphaRejectValue( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setAlphaRejectValue", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAlphaRejectValue( void* _this, byte value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_isAlphaToCoverageEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isAlphaToCoverageEnabled( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setAlphaToCoverageEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAlphaToCoverageEnabled( void* _this, [MarshalAs( UnmanagedType.U1 )] bool enabled );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getPolygonMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe PolygonMode getPolygonMode( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setPolygonMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setPolygonMode( void* _this, PolygonMode mode );

		/// <summary>
		/// Each special-rendering setting below has its own getter and setter, unlike the per-light
		/// iteration above, so they can be changed one at a time.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRendering", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getSpecialRendering( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRendering", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpecialRendering( void* _this, [MarshalAs( UnmanagedType.U1 )] bool enabled );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingLightType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpecialRenderingLightType( void* _this, RenderLightType value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingLightType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe RenderLightType getSpecialRenderingLightType( void* _this );

		/// <summary>
		/// Counts are plain ints with no managed check, so a negative value reaches native code
		/// unchanged.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingMaxLightCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getSpecialRenderingMaxLightCount( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingMaxLightCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpecialRenderingMaxLightCount( void* _this, int value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingIteratePerLight", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getSpecialRenderingIteratePerLight( void* _this );

		/// <summary>
		/// These flags are independent one-byte bools, and the managed side does nothing to relate
		/// the two AllowOnly flags below to each other.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingIteratePerLight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpecialRenderingIteratePerLight( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingSkipLightCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getSpecialRenderingSkipLightCount( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingSkipLightCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpecialRenderingSkipLightCount( void* _this, int value );

		/// <summary>
		/// EntryPoint strings must match the native export names character for character, including
		/// spelling, so they cannot be renamed without the native library changing too.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingAllowOnlyExistsSpecificLigths", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getSpecialRenderingAllowOnlyExistsSpecificLigths( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingAllowOnlyExistsSpecificLigths", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpecialRenderingAllowOnlyExistsSpecificLigths( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingAllowOnlyNotExistsSpecificLights", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getSpecialRenderingAllowOnlyNotExistsSpecificLights( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingAllowOnlyNotExistsSpecificLights", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpecialRenderingAllowOnlyNotExistsSpecificLights( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// The index selects a custom GPU parameter slot and is not range-checked here;
		/// setCustomGpuParameter below sends its Vec4 by reference, so Vec4's layout must match the
		/// native one.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_isCustomGpuParameterInitialized", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isCustomGpuParameterInitialized( void* _this, int index );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setCustomGpuParameter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setCustomGpuParameter( void* _this, int index, ref Vec4 value );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDepthBiasConstant", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getDepthBiasConstant( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDepthBiasSlopeScale", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getDepthBiasSlopeScale( void* _this );

		/// <summary>
		/// Both bias terms are set in one call but read by the two getters above, so changing one
		/// means reading the other first and passing it back unchanged.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setDepthBias", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDepthBias( void* _this, float depthBiasConstant, float depthBiasSlopeScale );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getNormaliseNormals", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getNormaliseNormals( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setNormaliseNormals", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setNormaliseNormals( void* _this, [MarshalAs( UnmanagedType.U1 )] bool normalise );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSupportHardwareInstancing", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getSupportHardwareInstancing( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSupportHardwareInstancing", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSupportHardwareInstancing( void* _this, [MarshalAs( UnmanagedType.U1 )] bool enabled );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getColourWriteEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getColourWriteEnabled( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setColourWriteEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setColourWriteEnabled( void* _this, [MarshalAs( UnmanagedType.U1 )] bool enabled );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_getIlluminationStage", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IlluminationStage getIlluminationStage( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgrePass_setIlluminationStage", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setIlluminationStage( void* _this, IlluminationStage stage );
	}
}
