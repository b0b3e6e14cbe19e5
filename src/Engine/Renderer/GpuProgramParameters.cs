/*
 * Wraps a native parameter object that feeds values to a GPU program, forwarding each call through
 * OgreInterop with the stored handle. Plain setters send floats, vectors, matrices and Vec4 arrays
 * under a constant name. Auto-constant setters bind a name to a value the engine fills in itself,
 * chosen from a public enum numbered the same as the internal one. Query methods check whether a
 * name is defined or list every defined name. Once the renderer code calling the internal Dispose
 * has run, the handle is null and the wrapper must not be used again.
 */
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines methods for setting the parameters of a GPU program (like a vertex or fragment program).
	/// </summary>
	public sealed class GpuProgramParameters
	{
		/// <summary>
		/// Native handle that every member passes to OgreInterop without a null check; it is set
		/// once by the constructor and cleared only by Dispose, which also deletes the native
		/// object.
		/// </summary>
		unsafe OgreInterop.GpuProgramParametersHandle* realObject;
		internal bool IsVertexProgramParameters;

		/// <summary>
		/// Internal, so only renderer code can wrap a handle; the wrapper takes over the pointer
		/// and is responsible for deleting it in Dispose.
		/// </summary>
		internal unsafe GpuProgramParameters( OgreInterop.GpuProgramParametersHandle* object2 )
		{
			this.realObject = object2;
		}

		/// <summary>
		/// Deletes the native parameter object once; later calls find the handle null and skip the
		/// delete, but still reach GC.SuppressFinalize.
		/// </summary>
		internal unsafe void Dispose()
		{
			if( realObject != null )
			{
				// A missing RendererWorld instance means the renderer has already shut down, so a
				// fatal message naming this method is logged before the native delete is
				// attempted.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				OgreInterop.GpuProgramParametersHandle.Delete( realObject );
				// Clearing the handle right after the delete is what makes a second Dispose call
				// skip the delete.
				realObject = null;
			}
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Sets a float constant by name.
		/// </summary>
		public unsafe void SetNamedConstant( string name, float value )
		{
			// The name goes to the native side as given; whether an unknown name is an error
			// depends on SetIgnoreMissingParams.
			OgreInterop.GpuProgramParametersHandle.setNamedConstantFloat( realObject, name, value );
		}

		/// <summary>
		/// Sets a Vec3 value by name.
		/// </summary>
		public unsafe void SetNamedConstant( string name, Vec3 value )
		{
			// The parameter is passed by ref so the native call reads the vector in place, without
			// a separate marshalling copy.
			OgreInterop.GpuProgramParametersHandle.setNamedConstantVec3( realObject, name, ref value );
		}

		/// <summary>
		/// Sets a Vec4 value by name.
		/// </summary>
		public unsafe void SetNamedConstant( string name, Vec4 value )
		{
			OgreInterop.GpuProgramParametersHandle.setNamedConstantVec4( realObject, name, ref value );
		}

		/// <summary>
		/// Sets a Mat4 value by name.
		/// </summary>
		public unsafe void SetNamedConstant( string name, Mat4 value )
		{
			// Mat4 is not handed to native code directly; it is first copied into the interop
			// matrix layout and passed by ref.
			OgreInterop2.Matrix4Data value2;
			OgreInterop2.Matrix4Data.CopyFromMat4( ref value, out value2 );
			OgreInterop.GpuProgramParametersHandle.setNamedConstantMatrix4( realObject, name, ref value2 );
		}

		/// <summary>
		/// Sets a bunch of Vec4 values by name.
		/// </summary>
		public unsafe void SetNamedConstant( string name, Vec4[] value )
		{
			// Pins the array so the garbage collector cannot move it while native code reads it.
			// An empty array yields a null pointer and a count of 0. A null array makes
			// value.Length throw a NullReferenceException.
			fixed( Vec4* valuePtr = value )
			{
				// The Vec4 pointer is reinterpreted as floats, and the count is given in elements
				// plus 4 floats per element, so 3 vectors send 12 floats. This relies on Vec4
				// being four consecutive floats in memory.
				OgreInterop.GpuProgramParametersHandle.setNamedConstantFloatArray( realObject, name, (float*)valuePtr, value.Length, 4 );
			}
		}

		/// <summary>
		/// Defines constant types.
		/// </summary>
		public enum AutoConstantType
		{
			/// <summary>
			/// The public numbering matches AutoConstantTypeInternal value for value, because
			/// SetNamedAutoConstant passes this enum to native code unconverted. Renumbering a
			/// member would bind a different engine value. Value 72 appears only in the internal
			/// list.
			/// </summary>
			WorldMatrix = 0,
			InverseWorldMatrix = 1,
			TransposeWorldMatrix = 2,
			InverseTransposeWorldMatrix = 3,
			WorldMatrixArray3x4 = 4,
			WorldMatrixArray = 5,
			ViewMatrix = 6,
			InverseViewMatrix = 7,
			TransposeViewMatrix = 8,
			InverseTransposeViewMatrix = 9,
			ProjectionMatrix = 10,
			InverseProjectionMatrix = 11,
			TransposeProjectionMatrix = 12,
			InverseTransposeProjectionMatrix = 13,
			ViewProjMatrix = 14,
			InverseViewProjMatrix = 15,
			TransposeViewProjMatrix = 16,
			InverseTransposeViewProjMatrix = 17,
			WorldViewMatrix = 18,
			InverseWorldViewMatrix = 19,
			TransposeWorldViewMatrix = 20,
			InverseTransposeWorldViewMatrix = 21,
			WorldViewProjMatrix = 22,
			InverseWorldViewProjMatrix = 23,
			TransposeWorldViewProjMatrix = 24,
			InverseTransposeWorldViewProjMatrix = 25,
			RenderTargetFlipping = 26,
			VertexWinding = 27,
			FogColor = 28,
			FogParams = 29,
			SufraceAmbientColor = 30,
			SufraceDiffuseColor = 31,
			SufraceSpecularColor = 32,
			SufraceEmissiveColor = 33,
			SufraceShininess = 34,
			LightCount = 35,
			AmbientLightColor = 36,
			LightDiffuseColor = 37,
			LightSpecularColor = 38,
			LightAttenuation = 39,
			SpotLightParams = 40,
			LightPosition = 41,
			LightPositionObjectSpace = 42,
			LightPositionViewSpace = 43,
			LightDirection = 44,
			LightDirectionObjectSpace = 45,
			LightDirectionViewSpace = 46,
			LightDistanceObjectSpace = 47,
			LightPowerScale = 48,
			LightDiffuseColorPowerScaled = 49,
			LightSpecularColorPowerScaled = 50,
			LightDiffuseColorArray = 51,
			LightSpecularColorArray = 52,
			LightDiffuseColorPowerScaledArray = 53,
			LightSpecularColorPowerScaledArray = 54,
			LightAttenuationArray = 55,
			LightPositionArray = 56,
			LightPositionObjectSpaceArray = 57,
			LightPositionViewSpaceArray = 58,
			LightDirectionArray = 59,
			LightDirectionObjectSpaceArray = 60,
			LightDirectionViewSpaceArray = 61,
			LightDistanceObjectSpaceArray = 62,
			LightPowerScaleArray = 63,
			SpotLightParamsArray = 64,
			DerivedAmbientLightColor = 65,
			DerivedSceneColor = 66,
			DerivedLightDiffuseColor = 67,
			DerivedLightSpecularColor = 68,
			DerivedLightColorArray = 69,
			DerivedLightSpecularColorArray = 70,
			LightNumber = 71,
			ShadowExtrusionDistance = 73,
			CameraPosition = 74,
			CameraPositionObjectSpace = 75,
			TextureViewProjMatrix = 76,
			TextureViewProjMatrixArray = 77,
			TextureWorldViewProjMatrix = 78,
			TextureWorldViewProjMatrixArray = 79,
			SpotLightViewProjMatrix = 80,
			SpotLightViewProjMatrixArray = 81,
			SpotLightWorldViewProjMatrix = 82,
			Custom = 83,
			Time = 84,
			Time0X = 85,
			CosTime0X = 86,
			SinTime0X = 87,
			TanTime0X = 88,
			Time0XPacked = 89,
			Time01 = 90,
			CosTime01 = 91,
			SinTime01 = 92,
			TanTime01 = 93,
			Time01Packed = 94,
			Time02PI = 95,
			CosTime02PI = 96,
			SinTime02PI = 97,
			TanTime02PI = 98,
			Time02PIPacked = 99,
			FrameTime = 100,
			FPS = 101,
			ViewportWidth = 102,
			ViewportHeight = 103,
			InverseViewportWidth = 104,
			InverseViewportHeight = 105,
			ViewportSize = 106,
			ViewDirection = 107,
			ViewSideVector = 108,
			ViewUpVector = 109,
			FOV = 110,
			NearClipDistance = 111,
			FarClipDistance = 112,
			PassNumber = 113,
			PassIterationNumber = 114,
			AnimationParametric = 115,
			TexelOffsets = 116,
			ShadowColor = 117,
			TextureSize = 118,
			InverseTextureSize = 119,
			PackedTextureSize = 120,
			TextureMatrix = 121,
			LodCameraPosition = 122,
			LodCameraPositionObjectSpace = 123,
			LightmapUVTransform = 124,
			LightCastShadows = 125,
			LightCastShadowsArray = 126,
			LightShadowFarClipDistance = 127,
			ShadowFarDistance = 128,
			ShadowColorIntensity = 129,
			ShadowTextureSizes = 130,
			ShadowDirectionalLightSplitDistances = 131,
			ClipPlane = 132,
			Instancing = 133,
			AlphaRejectValue = 134,
			LightCustomShaderParameter = 135,
			LightCustomShaderParameterArray = 136,
			DrawShadowDebugging = 137,
			ShadowDirectionalLightBias = 138,
			ShadowSpotLightBias = 139,
			ShadowPointLightBias = 140,
		}

		/// <summary>
		/// Private list used only for ACT_COUNT, one past the highest value, so the count covers
		/// every internal value from 0 to 140.
		/// </summary>
		enum AutoConstantTypeInternal
		{
			ACT_WORLD_MATRIX = 0,
			ACT_INVERSE_WORLD_MATRIX = 1,
			ACT_TRANSPOSE_WORLD_MATRIX = 2,
			ACT_INVERSE_TRANSPOSE_WORLD_MATRIX = 3,
			ACT_WORLD_MATRIX_ARRAY_3x4 = 4,
			ACT_WORLD_MATRIX_ARRAY = 5,
			ACT_VIEW_MATRIX = 6,
			ACT_INVERSE_VIEW_MATRIX = 7,
			ACT_TRANSPOSE_VIEW_MATRIX = 8,
			ACT_INVERSE_TRANSPOSE_VIEW_MATRIX = 9,
			ACT_PROJECTION_MATRIX = 10,
			ACT_INVERSE_PROJECTION_MATRIX = 11,
			ACT_TRANSPOSE_PROJECTION_MATRIX = 12,
			ACT_INVERSE_TRANSPOSE_PROJECTION_MATRIX = 13,
			ACT_VIEWPROJ_MATRIX = 14,
			ACT_INVERSE_VIEWPROJ_MATRIX = 15,
			ACT_TRANSPOSE_VIEWPROJ_MATRIX = 16,
			ACT_INVERSE_TRANSPOSE_VIEWPROJ_MATRIX = 17,
			ACT_WORLDVIEW_MATRIX = 18,
			ACT_INVERSE_WORLDVIEW_MATRIX = 19,
			ACT_TRANSPOSE_WORLDVIEW_MATRIX = 20,
			ACT_INVERSE_TRANSPOSE_WORLDVIEW_MATRIX = 21,
			ACT_WORLDVIEWPROJ_MATRIX = 22,
			ACT_INVERSE_WORLDVIEWPROJ_MATRIX = 23,
			ACT_TRANSPOSE_WORLDVIEWPROJ_MATRIX = 24,
			ACT_INVERSE_TRANSPOSE_WORLDVIEWPROJ_MATRIX = 25,
			ACT_RENDER_TARGET_FLIPPING = 26,
			ACT_VERTEX_WINDING = 27,
			ACT_FOG_COLOUR = 28,
			ACT_FOG_PARAMS = 29,
			ACT_SURFACE_AMBIENT_COLOUR = 30,
			ACT_SURFACE_DIFFUSE_COLOUR = 31,
			ACT_SURFACE_SPECULAR_COLOUR = 32,
			ACT_SURFACE_EMISSIVE_COLOUR = 33,
			ACT_SURFACE_SHININESS = 34,
			ACT_LIGHT_COUNT = 35,
			ACT_AMBIENT_LIGHT_COLOUR = 36,
			ACT_LIGHT_DIFFUSE_COLOUR = 37,
			ACT_LIGHT_SPECULAR_COLOUR = 38,
			ACT_LIGHT_ATTENUATION = 39,
			ACT_SPOTLIGHT_PARAMS = 40,
			ACT_LIGHT_POSITION = 41,
			ACT_LIGHT_POSITION_OBJECT_SPACE = 42,
			ACT_LIGHT_POSITION_VIEW_SPACE = 43,
			ACT_LIGHT_DIRECTION = 44,
			ACT_LIGHT_DIRECTION_OBJECT_SPACE = 45,
			ACT_LIGHT_DIRECTION_VIEW_SPACE = 46,
			ACT_LIGHT_DISTANCE_OBJECT_SPACE = 47,
			ACT_LIGHT_POWER_SCALE = 48,
			ACT_LIGHT_DIFFUSE_COLOUR_POWER_SCALED = 49,
			ACT_LIGHT_SPECULAR_COLOUR_POWER_SCALED = 50,
			ACT_LIGHT_DIFFUSE_COLOUR_ARRAY = 51,
			ACT_LIGHT_SPECULAR_COLOUR_ARRAY = 52,
			ACT_LIGHT_DIFFUSE_COLOUR_POWER_SCALED_ARRAY = 53,
			ACT_LIGHT_SPECULAR_COLOUR_POWER_SCALED_ARRAY = 54,
			ACT_LIGHT_ATTENUATION_ARRAY = 55,
			ACT_LIGHT_POSITION_ARRAY = 56,
			ACT_LIGHT_POSITION_OBJECT_SPACE_ARRAY = 57,
			ACT_LIGHT_POSITION_VIEW_SPACE_ARRAY = 58,
			ACT_LIGHT_DIRECTION_ARRAY = 59,
			ACT_LIGHT_DIRECTION_OBJECT_SPACE_ARRAY = 60,
			ACT_LIGHT_DIRECTION_VIEW_SPACE_ARRAY = 61,
			ACT_LIGHT_DISTANCE_OBJECT_SPACE_ARRAY = 62,
			ACT_LIGHT_POWER_SCALE_ARRAY = 63,
			ACT_SPOTLIGHT_PARAMS_ARRAY = 64,
			ACT_DERIVED_AMBIENT_LIGHT_COLOUR = 65,
			ACT_DERIVED_SCENE_COLOUR = 66,
			ACT_DERIVED_LIGHT_DIFFUSE_COLOUR = 67,
			ACT_DERIVED_LIGHT_SPECULAR_COLOUR = 68,
			ACT_DERIVED_LIGHT_DIFFUSE_COLOUR_ARRAY = 69,
			ACT_DERIVED_LIGHT_SPECULAR_COLOUR_ARRAY = 70,
			ACT_LIGHT_NUMBER = 71,
			ACT_LIGHT_CASTS_SHADOWS = 72,
			ACT_SHADOW_EXTRUSION_DISTANCE = 73,
			ACT_CAMERA_POSITION = 74,
			ACT_CAMERA_POSITION_OBJECT_SPACE = 75,
			ACT_TEXTURE_VIEWPROJ_MATRIX = 76,
			ACT_TEXTURE_VIEWPROJ_MATRIX_ARRAY = 77,
			ACT_TEXTURE_WORLDVIEWPROJ_MATRIX = 78,
			ACT_TEXTURE_WORLDVIEWPROJ_MATRIX_ARRAY = 79,
			ACT_SPOTLIGHT_VIEWPROJ_MATRIX = 80,
			ACT_SPOTLIGHT_VIEWPROJ_MATRIX_ARRAY = 81,
			ACT_SPOTLIGHT_WORLDVIEWPROJ_MATRIX = 82,
			ACT_CUSTOM = 83,
			ACT_TIME = 84,
			ACT_TIME_0_X = 85,
			ACT_COSTIME_0_X = 86,
			ACT_SINTIME_0_X = 87,
			ACT_TANTIME_0_X = 88,
			ACT_TIME_0_X_PACKED = 89,
			ACT_TIME_0_1 = 90,
			ACT_COSTIME_0_1 = 91,
			ACT_SINTIME_0_1 = 92,
			ACT_TANTIME_0_1 = 93,
			ACT_TIME_0_1_PACKED = 94,
			ACT_TIME_0_2PI = 95,
			ACT_COSTIME_0_2PI = 96,
			ACT_SINTIME_0_2PI = 97,
			ACT_TANTIME_0_2PI = 98,
			ACT_TIME_0_2PI_PACKED = 99,
			ACT_FRAME_TIME = 100,
			ACT_FPS = 101,
			ACT_VIEWPORT_WIDTH = 102,
			ACT_VIEWPORT_HEIGHT = 103,
			ACT_INVERSE_VIEWPORT_WIDTH = 104,
			ACT_INVERSE_VIEWPORT_HEIGHT = 105,
			ACT_VIEWPORT_SIZE = 106,
			ACT_VIEW_DIRECTION = 107,
			ACT_VIEW_SIDE_VECTOR = 108,
			ACT_VIEW_UP_VECTOR = 109,
			ACT_FOV = 110,
			ACT_NEAR_CLIP_DISTANCE = 111,
			ACT_FAR_CLIP_DISTANCE = 112,
			ACT_PASS_NUMBER = 113,
			ACT_PASS_ITERATION_NUMBER = 114,
			ACT_ANIMATION_PARAMETRIC = 115,
			ACT_TEXEL_OFFSETS = 116,
			ACT_SHADOW_COLOUR = 117,
			ACT_TEXTURE_SIZE = 118,
			ACT_INVERSE_TEXTURE_SIZE = 119,
			ACT_PACKED_TEXTURE_SIZE = 120,
			ACT_TEXTURE_MATRIX = 121,
			ACT_LOD_CAMERA_POSITION = 122,
			ACT_LOD_CAMERA_POSITION_OBJECT_SPACE = 123,
			ACT_LIGHTMAP_UV_TRANSFORM = 124,
			ACT_LIGHT_CAST_SHADOWS = 125,
			ACT_LIGHT_CAST_SHADOWS_ARRAY = 126,
			ACT_LIGHT_SHADOW_FAR_CLIP_DISTANCE = 127,
			ACT_SHADOW_FAR_DISTANCE = 128,
			ACT_SHADOW_COLOR_INTENSITY = 129,
			ACT_SHADOW_TEXTURE_SIZES = 130,
			ACT_SHADOW_DIRECTIONAL_LIGHT_SPLIT_DISTANCES = 131,
			ACT_CLIP_PLANE = 132,
			ACT_INSTANCING = 133,
			ACT_ALPHA_REJECT_VALUE = 134,
			ACT_LIGHT_CUSTOM_SHADER_PARAMETER = 135,
			ACT_LIGHT_CUSTOM_SHADER_PARAMETER_ARRAY = 136,
			ACT_DRAW_SHADOW_DEBUGGING = 137,
			ACT_SHADOW_DIRECTIONAL_LIGHT_BIAS = 138,
			ACT_SHADOW_SPOT_LIGHT_BIAS = 139,
			ACT_SHADOW_POINT_LIGHT_BIAS = 140,
			ACT_COUNT = 141,
		}

		/// <summary>
		/// Returns 141, which is ACT_COUNT: one more than the last value 140, so a table indexed by
		/// constant type needs 141 slots.
		/// </summary>
		internal static int GetAutoConstantCount()
		{
			return (int)AutoConstantTypeInternal.ACT_COUNT;
		}

		/// <summary>
		/// Sets a constant (uniform) to be automatically derived from other state or Ogre.
		/// </summary>
		public unsafe void SetNamedAutoConstant( string name, AutoConstantType constantType, int extraInfo )
		{
			// extraInfo is passed through unchanged; what it selects depends on the constant type
			// and is decided on the native side.
			OgreInterop.GpuProgramParametersHandle.setNamedAutoConstant( realObject, name, constantType, extraInfo );
		}

		/// <summary>
		/// Float form of the auto-constant binding: the float reaches the native real-valued setter
		/// instead of an integer extra value.
		/// </summary>
		public unsafe void SetNamedAutoConstantFloat( string name, AutoConstantType constantType, float data )
		{
			OgreInterop.GpuProgramParametersHandle.setNamedAutoConstantReal( realObject, name, constantType, data );
		}

		/// <summary>
		/// Sets a constant (uniform) to be automatically derived from other state or Ogre.
		/// </summary>
		public void SetNamedAutoConstant( string name, AutoConstantType constantType )
		{
			// Shorthand for auto constants that need no extra information; it always sends 0 as
			// extraInfo.
			SetNamedAutoConstant( name, constantType, 0 );
		}

		/// <summary>
		/// Determines whether the specific constant is defined.
		/// </summary>
		public unsafe bool IsConstantDefined( string name )
		{
			// The answer comes straight from the native object, so it reflects the constants the
			// current GPU program defines.
			return OgreInterop.GpuProgramParametersHandle.isConstantDefined( realObject, name );
		}

		/// <summary>
		/// Determines whether errors when setting constants that do not exist are ignored.
		/// </summary>
		internal unsafe void SetIgnoreMissingParams( bool state )
		{
			// Internal switch; when it is true, native code ignores setter calls naming constants
			// that do not exist instead of reporting an error.
			OgreInterop.GpuProgramParametersHandle.setIgnoreMissingParams( realObject, state );
		}

		/// <summary>
		/// Gets the names of all named constants that are currently defined.
		/// </summary>
		public unsafe string[] GetNamedConstantNames()
		{
			// The count is fetched first so the pointer array can be sized exactly for what the
			// native call will write.
			int count = OgreInterop.GpuProgramParametersHandle.getNamedConstantCount( realObject );
			// With no constants an empty array is returned early; this also avoids
			// &namePointers[0], which throws on a zero-length array.
			if( count == 0 )
				return new string[ 0 ];

			IntPtr[] namePointers = new IntPtr[ count ];
			// The pin covers only the native call, which fills the array with one string pointer
			// per constant. The plain block below runs after unpinning, which still works because
			// the pointers are stored as values in the managed array.
			fixed( IntPtr* namePointersPtr = &namePointers[ 0 ] )
				OgreInterop.GpuProgramParametersHandle.getNamedConstantNames( realObject, namePointersPtr );
			{
				// Each native pointer becomes a managed string through ReadOutString, in the order
				// native code wrote them.
				string[] result = new string[ namePointers.Length ];
				for( int n = 0; n < result.Length; n++ )
					result[ n ] = OgreInterop2.NativeBridge.ReadOutString( namePointers[ n ] );
				return result;
			}
		}
	}
}
