/*
 * Declares the native functions through which managed code reads and changes a rendering pass in
 * OgreMain.dll, with the pass pointer as the first argument of every call. Texture unit states and
 * GPU program parameter sets come back as raw pointers for other interop code to use. Program
 * names come back as unmanaged string pointers, and colours come back as pointers to native colour
 * data. Values passed by value, such as engine enums, floats, ints and bytes, depend on the
 * managed types having the same size and numbering as the native ones, and each bool is marshaled
 * as a single byte.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;

namespace OgrePassInterop
{
	/// <summary>
	/// Holds only static extern declarations. No EntryPoint is set, so each method name must stay
	/// exactly as the symbol exported by OgreMain.dll.
	/// </summary>
	internal unsafe struct PassNative
	{
		//NumTextureUnitStates
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern int OgrePass_getNumTextureUnitStates( void* thisPtr );

		/// <summary>
		/// Returns the texture unit state at index with no managed bounds check;
		/// OgrePass_getNumTextureUnitStates above gives the count to stay under.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgrePass_getTextureUnitState( void* thisPtr, int index );

		/// <summary>
		/// texName crosses as a null-terminated ANSI string, texCoordSet is passed through
		/// unchanged, and the result is a raw pointer to the created texture unit state.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgrePass_createTextureUnitState( void* thisPtr,
			[MarshalAs( UnmanagedType.LPStr )] string texName, int texCoordSet );

		//VertexProgram

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_hasVertexProgram( void* thisPtr );

		/// <summary>
		/// The result is read as one byte because of I1; a four-byte read would pick up whatever
		/// native code left in the upper bytes of the return register.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_hasFragmentProgram( void* thisPtr );

		/// <summary>
		/// Each of these returns a raw pointer to the parameter set of the pass's program. The
		/// has-program queries above report whether the pass has that program at all.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgrePass_getVertexProgramParameters( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgrePass_getFragmentProgramParameters( void* thisPtr );

		/// <summary>
		/// The name is returned as IntPtr, so the marshaler leaves the native buffer alone and the
		/// caller converts it to a managed string.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr OgrePass_getVertexProgramName( void* thisPtr );
		/// <summary>
		/// name is marshaled as ANSI text for the duration of the call, and resetParams is passed
		/// straight through as a one-byte bool.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setVertexProgram( void* thisPtr,
			[MarshalAs( UnmanagedType.LPStr )] string name,
			[MarshalAs( UnmanagedType.I1 )] bool resetParams );

		//FragmentProgram

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr OgrePass_getFragmentProgramName( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setFragmentProgram( void* thisPtr,
			[MarshalAs( UnmanagedType.LPStr )] string name,
			[MarshalAs( UnmanagedType.I1 )] bool resetParams );


		/// <summary>
		/// Colour getters return a pointer into native colour data rather than a copy, so the
		/// caller reads the ColorValue through it. Colour setters pass the managed value by ref,
		/// which gives native code the address of the caller's struct for the length of the call.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgrePass_getAmbient( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setAmbient( void* thisPtr, ref ColorValue value );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgrePass_getDiffuse( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setDiffuse( void* thisPtr, ref ColorValue value );


		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgrePass_getSpecular( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSpecular( void* thisPtr, ref ColorValue value );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgrePass_getSelfIllumination( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSelfIllumination( void* thisPtr, ref ColorValue value );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern float OgrePass_getShininess( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setShininess( void* thisPtr, float val );

		/// <summary>
		/// The blend factors are returned by value as SceneBlendFactor, so the managed enum
		/// numbering must match the native one.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern SceneBlendFactor OgrePass_getSourceBlendFactor( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern SceneBlendFactor OgrePass_getDestBlendFactor( void* thisPtr );
		/// <summary>
		/// The source and destination factors are written together in one call, so changing only
		/// one of them means passing the current value of the other, which the getters above read
		/// back.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSceneBlending( void* thisPtr, SceneBlendFactor sourceFactor,
			SceneBlendFactor destFactor );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getDepthCheckEnabled( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setDepthCheckEnabled( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool depthCheck );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getDepthWriteEnabled( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setDepthWriteEnabled( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool depthWrite );

		/// <summary>
		/// This getter and the two below read back, one at a time, the three values that
		/// OgrePass_setIteratePerLight writes in a single call.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getIteratePerLight( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getRunOnlyForOneLightType( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern RenderLightType OgrePass_getOnlyLightType( void* thisPtr );
		/// <summary>
		/// enabled, onlyForOneLight and onlyLightType are written together. To change one of them,
		/// first read the other two with the getters above and pass their current values back.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setIteratePerLight( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool enabled, [MarshalAs( UnmanagedType.I1 )] bool onlyForOneLight,
			RenderLightType onlyLightType );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getLightingEnabled( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setLightingEnabled( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool enabled );

		/// <summary>
		/// All fog settings are written in one call, and the colour is passed by ref. The getters
		/// below read each setting separately, so changing a single value means reading the rest
		/// and passing them back unchanged.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setFog( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool overrideScene, FogMode mode, ref ColorValue colour,
			float linearStart, float linearEnd, float expDensity );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getFogOverride( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern FogMode OgrePass_getFogMode( void* thisPtr );
		/// <summary>
		/// Like the material colours, the fog colour is returned as a pointer to native data rather
		/// than as a ColorValue copy.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgrePass_getFogColour( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern float OgrePass_getFogStart( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern float OgrePass_getFogEnd( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern float OgrePass_getFogDensity( void* thisPtr );


		//RenderObjectListener

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern int OgrePass_getRenderObjectPassEventCounter( void* thisPtr );
		/// <summary>
		/// The counter is passed straight through as an int in both directions; no range is
		/// enforced on the managed side.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setRenderObjectPassEventCounter( void* thisPtr, int counter );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern CullingMode OgrePass_getCullingMode( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setCullingMode( void* thisPtr, CullingMode mode );

		/// <summary>
		/// The compare function and the byte threshold read by OgrePass_getAlphaRejectValue are
		/// separate settings, each with its own getter and setter.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern CompareFunction OgrePass_getAlphaRejectFunction( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setAlphaRejectFunction( void* thisPtr, CompareFunction func );

		/// <summary>
		/// The threshold crosses as an unsigned byte, so the values that can be passed lie in 0 to
		/// 255.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern byte OgrePass_getAlphaRejectValue( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setAlphaRejectValue( void* thisPtr, byte val );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_isAlphaToCoverageEnabled( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setAlphaToCoverageEnabled( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool enabled );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern PolygonMode OgrePass_getPolygonMode( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setPolygonMode( void* thisPtr, PolygonMode mode );

		/// <summary>
		/// This flag and the SpecialRendering settings after it each have their own getter and
		/// setter, so they can be changed one at a time, unlike fog or per-light iteration.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getSpecialRendering( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSpecialRendering( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool enabled );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSpecialRenderingLightType( void* thisPtr, RenderLightType value );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern RenderLightType OgrePass_getSpecialRenderingLightType( void* thisPtr );

		/// <summary>
		/// The maximum and skip light counts are plain ints passed straight through, with no
		/// managed check on sign or range.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern int OgrePass_getSpecialRenderingMaxLightCount( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSpecialRenderingMaxLightCount( void* thisPtr, int value );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getSpecialRenderingIteratePerLight( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSpecialRenderingIteratePerLight( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool value );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern int OgrePass_getSpecialRenderingSkipLightCount( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSpecialRenderingSkipLightCount( void* thisPtr, int value );

		/// <summary>
		/// The names are used exactly as exported, because each one is also the symbol looked up in
		/// the DLL.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getSpecialRenderingAllowOnlyExistsSpecificLigths( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSpecialRenderingAllowOnlyExistsSpecificLigths( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool value );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getSpecialRenderingAllowOnlyNotExistsSpecificLights( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setSpecialRenderingAllowOnlyNotExistsSpecificLights( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool value );

		/// <summary>
		/// index selects a custom GPU parameter slot and is passed through with no managed check;
		/// the result is read as a one-byte bool.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_isCustomGpuParameterInitialized( void* thisPtr, int index );
		/// <summary>
		/// parameters is passed by ref, so native code receives the address of the caller's Vec4
		/// for the call rather than a copy on the stack.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setCustomGpuParameter( void* thisPtr, int index, ref Vec4 parameters );

		/// <summary>
		/// The constant and slope-scale parts are read by separate getters but written together by
		/// OgrePass_setDepthBias, so changing one means passing the current value of the other.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern float OgrePass_getDepthBiasConstant( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern float OgrePass_getDepthBiasSlopeScale( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setDepthBias( void* thisPtr, float constantBias, float slopeScaleBias );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgrePass_getNormaliseNormals( void* thisPtr );
		/// <summary>
		/// value is passed as a one-byte bool, and its getter above reads it back the same way.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgrePass_setNormaliseNormals( void* thisPtr,
			[MarshalAs( UnmanagedType.I1 )] bool value );
	}
}
