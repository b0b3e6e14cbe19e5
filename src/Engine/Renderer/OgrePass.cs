/*
 * Declares the managed entry points into the native OgreMain library for one render pass. They
 * cover its texture unit list, vertex and fragment programs, colours, blending, depth, lighting,
 * fog, culling, alpha tests and a set of special-rendering switches. The struct has no fields:
 * each method is a static extern that takes the native pass as the untyped pointer _this and
 * forwards the call with the Cdecl convention. Nothing on the managed side checks that pointer or
 * any index, so the caller must keep the pass alive. Several settings are written together by one
 * setter and read back by separate getters.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Ogre.Pass Wrapper.
	/// </summary>
	unsafe struct OgrePass
	{
		/// <summary>
		/// Returns the unit count as a 32-bit integer. Nothing here compares the index given to
		/// getTextureUnitState or removeTextureUnitState with this count, so an out-of-range index
		/// reaches native code unchanged.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getNumTextureUnitStates", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Int32 getNumTextureUnitStates( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getTextureUnitState", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getTextureUnitState( void* _this, System.Int32 index );
		/// <summary>
		/// The texture name is marshalled as LPWStr: the runtime copies it into a null-terminated
		/// UTF-16 buffer for the length of the call, and a null string arrives as a null pointer.
		/// The returned native pointer is handed back without any marshalling.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_createTextureUnitState", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createTextureUnitState( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string textureName, System.Int32 texCoordSet );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_removeTextureUnitState", CallingConvention = CallingConvention.Cdecl )]
		public static extern void removeTextureUnitState( void* _this, System.Int32 index );
		/// <summary>
		/// UnmanagedType.I1 makes the marshaller read a single byte. The default bool marshalling
		/// is a four-byte Win32 BOOL. Every bool return and bool parameter in this struct carries
		/// the same attribute.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_hasVertexProgram", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool hasVertexProgram( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_hasFragmentProgram", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool hasFragmentProgram( void* _this );
		/// <summary>
		/// Returns the parameter object as a raw pointer; the marshaller neither copies nor frees
		/// what it points to.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getVertexProgramParameters", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getVertexProgramParameters( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFragmentProgramParameters", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getFragmentProgramParameters( void* _this );
		/// <summary>
		/// Returning IntPtr instead of string means the marshaller neither converts nor frees the
		/// native text. The caller turns it into a string with the Marshal class, and this
		/// declaration frees nothing.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getVertexProgramName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getVertexProgramName( void* _this );
		/// <summary>
		/// The name crosses as a UTF-16 string and resetParams as one byte. setFragmentProgram
		/// below takes the same pair in the same order.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setVertexProgram", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setVertexProgram( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, [MarshalAs( UnmanagedType.I1 )] System.Boolean resetParams );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFragmentProgramName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getFragmentProgramName( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setFragmentProgram", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setFragmentProgram( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, [MarshalAs( UnmanagedType.I1 )] System.Boolean resetParams );
		/// <summary>
		/// The colour does not come back by value. The result points into native memory, and the
		/// caller reads the colour through it, for example as a ColorValue*. Reading it that way
		/// assumes ColorValue's managed layout matches the native colour. The diffuse, specular,
		/// self-illumination and fog colour getters work the same way.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getAmbient", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getAmbient( void* _this );
		/// <summary>
		/// ref passes the address of the caller's ColorValue, so the native side reads the fields
		/// directly in the struct's managed layout. setDiffuse, setSpecular and setSelfIllumination
		/// do the same.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setAmbient", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setAmbient( void* _this, ref ColorValue value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDiffuse", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getDiffuse( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setDiffuse", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setDiffuse( void* _this, ref ColorValue value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecular", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getSpecular( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecular", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSpecular( void* _this, ref ColorValue value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSelfIllumination", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getSelfIllumination( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSelfIllumination", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSelfIllumination( void* _this, ref ColorValue value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getShininess", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Single getShininess( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setShininess", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setShininess( void* _this, System.Single value );
		/// <summary>
		/// An enum result is the native integer reinterpreted as SceneBlendFactor, so the managed
		/// numbering must line up with the native one. A number with no named member still comes
		/// back, just unnamed.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSourceBlendFactor", CallingConvention = CallingConvention.Cdecl )]
		public static extern SceneBlendFactor getSourceBlendFactor( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDestBlendFactor", CallingConvention = CallingConvention.Cdecl )]
		public static extern SceneBlendFactor getDestBlendFactor( void* _this );
		/// <summary>
		/// Both factors are set in one call. To change only one, read the other with
		/// getSourceBlendFactor or getDestBlendFactor and pass it back; for example,
		/// setSceneBlending(p, newSource, getDestBlendFactor(p)) keeps the destination.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSceneBlending", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSceneBlending( void* _this, SceneBlendFactor sourceFactor, SceneBlendFactor destFactor );
		/// <summary>
		/// The depth check and depth write flags each have their own getter and setter, so either
		/// can change without touching the other.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDepthCheckEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getDepthCheckEnabled( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setDepthCheckEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setDepthCheckEnabled( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDepthWriteEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getDepthWriteEnabled( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setDepthWriteEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setDepthWriteEnabled( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		/// <summary>
		/// getIteratePerLight, getRunOnlyForOneLightType and getOnlyLightType read back, one by
		/// one, the three values that setIteratePerLight writes together.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getIteratePerLight", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getIteratePerLight( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getRunOnlyForOneLightType", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getRunOnlyForOneLightType( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getOnlyLightType", CallingConvention = CallingConvention.Cdecl )]
		public static extern RenderLightType getOnlyLightType( void* _this );
		/// <summary>
		/// All three per-light values go in one call, so changing one means passing the other two
		/// as read. For example, to turn iteration on while keeping the light-type filter, call
		/// setIteratePerLight(p, true, getRunOnlyForOneLightType(p), getOnlyLightType(p)).
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setIteratePerLight", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setIteratePerLight( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean enabled, [MarshalAs( UnmanagedType.I1 )] System.Boolean onlyForOneLightType, RenderLightType lightType );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getLightingEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getLightingEnabled( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setLightingEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setLightingEnabled( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		/// <summary>
		/// Six fog values are written in one call, while getFogOverride, getFogMode, getFogColour,
		/// getFogStart, getFogEnd and getFogDensity read them back separately. To change only the
		/// density, read the other five and pass them back unchanged. The colour is read through
		/// the pointer that getFogColour returns and passed here by ref.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setFog", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setFog( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean overrideScene, FogMode mode, ref ColorValue color, System.Single expDensity, System.Single linearStart, System.Single linearEnd );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogOverride", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getFogOverride( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern FogMode getFogMode( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getFogColour( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogStart", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Single getFogStart( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogEnd", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Single getFogEnd( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getFogDensity", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Single getFogDensity( void* _this );
		/// <summary>
		/// The counter crosses as a signed 32-bit integer in both directions, with no managed range
		/// check.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getRenderObjectPassEventCounter", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Int32 getRenderObjectPassEventCounter( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setRenderObjectPassEventCounter", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setRenderObjectPassEventCounter( void* _this, System.Int32 value );
		/// <summary>
		/// Culling, alpha-reject and polygon modes cross as the integer value of their enums, so
		/// each managed enum must number its members as the native side does.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getCullingMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern CullingMode getCullingMode( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setCullingMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setCullingMode( void* _this, CullingMode value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getAlphaRejectFunction", CallingConvention = CallingConvention.Cdecl )]
		public static extern CompareFunction getAlphaRejectFunction( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setAlphaRejectFunction", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setAlphaRejectFunction( void* _this, CompareFunction value );
		/// <summary>
		/// The threshold crosses as System.Byte, so it is limited to 0–255 at the managed boundary.
		/// A caller holding an int or float must convert it before calling setAlphaRejectValue,
		/// which takes the same type.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getAlphaRejectValue", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Byte getAlphaRejectValue( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setAlphaRejectValue", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setAlphaRejectValue( void* _this, System.Byte value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_isAlphaToCoverageEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool isAlphaToCoverageEnabled( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setAlphaToCoverageEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setAlphaToCoverageEnabled( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getPolygonMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern PolygonMode getPolygonMode( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setPolygonMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setPolygonMode( void* _this, PolygonMode value );
		/// <summary>
		/// Unlike the combined per-light setter above, each special-rendering value below has its
		/// own getter and setter and can be changed alone.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRendering", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getSpecialRendering( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRendering", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSpecialRendering( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingLightType", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSpecialRenderingLightType( void* _this, RenderLightType lightType );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingLightType", CallingConvention = CallingConvention.Cdecl )]
		public static extern RenderLightType getSpecialRenderingLightType( void* _this );
		/// <summary>
		/// The maximum and skip light counts cross as signed 32-bit integers; a negative value is
		/// not rejected on the managed side.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingMaxLightCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Int32 getSpecialRenderingMaxLightCount( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingMaxLightCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSpecialRenderingMaxLightCount( void* _this, System.Int32 value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingIteratePerLight", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getSpecialRenderingIteratePerLight( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingIteratePerLight", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSpecialRenderingIteratePerLight( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingSkipLightCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Int32 getSpecialRenderingSkipLightCount( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingSkipLightCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSpecialRenderingSkipLightCount( void* _this, System.Int32 value );
		/// <summary>
		/// Each EntryPoint string must match the native export exactly, character for character. A
		/// mismatch is found only at the first call, which throws EntryPointNotFoundException.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingAllowOnlyExistsSpecificLigths", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getSpecialRenderingAllowOnlyExistsSpecificLigths( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingAllowOnlyExistsSpecificLigths", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSpecialRenderingAllowOnlyExistsSpecificLigths( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSpecialRenderingAllowOnlyNotExistsSpecificLights", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getSpecialRenderingAllowOnlyNotExistsSpecificLights( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSpecialRenderingAllowOnlyNotExistsSpecificLights", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSpecialRenderingAllowOnlyNotExistsSpecificLights( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		/// <summary>
		/// The index picks one custom GPU parameter and is passed unchecked. This query lets a
		/// caller test that index before relying on a value set through setCustomGpuParameter.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_isCustomGpuParameterInitialized", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool isCustomGpuParameterInitialized( void* _this, System.Int32 index );
		/// <summary>
		/// The Vec4 is passed by reference, so its four components travel by address in the
		/// struct's managed layout.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setCustomGpuParameter", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setCustomGpuParameter( void* _this, System.Int32 index, ref Vec4 value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDepthBiasConstant", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Single getDepthBiasConstant( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getDepthBiasSlopeScale", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Single getDepthBiasSlopeScale( void* _this );
		/// <summary>
		/// Both biases are written at once, while getDepthBiasConstant and getDepthBiasSlopeScale
		/// read them separately. To keep a constant of 1.0 and set the slope scale to 2.0, call
		/// setDepthBias(p, getDepthBiasConstant(p), 2.0f), which passes 1.0 and 2.0.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setDepthBias", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setDepthBias( void* _this, System.Single constantBias, System.Single slopeScaleBias );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getNormaliseNormals", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getNormaliseNormals( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setNormaliseNormals", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setNormaliseNormals( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getSupportHardwareInstancing", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getSupportHardwareInstancing( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setSupportHardwareInstancing", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSupportHardwareInstancing( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getColourWriteEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool getColourWriteEnabled( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setColourWriteEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setColourWriteEnabled( void* _this, [MarshalAs( UnmanagedType.I1 )] System.Boolean value );
		/// <summary>
		/// The stage crosses as its enum's integer value in both directions, like the other enum
		/// getters and setters here.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePass_getIlluminationStage", CallingConvention = CallingConvention.Cdecl )]
		public static extern IlluminationStage getIlluminationStage( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePass_setIlluminationStage", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setIlluminationStage( void* _this, IlluminationStage value );
	}
}
