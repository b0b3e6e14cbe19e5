/*
 * Declares native entry points for a light: its type, position, direction, colours, attenuation,
 * spotlight angles and falloff, static lighting flag and a custom shader parameter. Each pair of
 * get and set calls reaches the same native light through thisObject. Vector and colour setters
 * send a reference to the managed struct, while their getters hand back a raw pointer to native
 * data that the caller reads.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct Light2
	{
		/// <summary>
		/// Gives the light as a movable object; the returned pointer, not the light pointer, is the
		/// one to pass where a movable object is expected.
		/// </summary>
		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_castToMovableObject", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* castToMovableObject( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_getType", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe RenderLightType getType( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setType", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setType( void* thisObject, RenderLightType value );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_getPosition", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* getPosition( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setPosition", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setPosition( void* thisObject, ref Vec3 pos );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_getDirection", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* getDirection( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setDirection", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setDirection( void* thisObject, ref Vec3 vec );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_getDiffuseColour", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* getDiffuseColour( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setDiffuseColour", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setDiffuseColour( void* thisObject, ref ColorValue color );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_getSpecularColour", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* getSpecularColour( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setSpecularColour", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setSpecularColour( void* thisObject, ref ColorValue color );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setAttenuation", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setAttenuation( void* thisObject, float range, float constant,
			float linear, float quadratic, float innerFactor, float outerFactor );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_getSpotlightInnerAngle", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe float getSpotlightInnerAngle( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setSpotlightInnerAngle", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setSpotlightInnerAngle( void* thisObject, float value );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_getSpotlightOuterAngle", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe float getSpotlightOuterAngle( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setSpotlightOuterAngle", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setSpotlightOuterAngle( void* thisObject, float value );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_getSpotlightFalloff", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe float getSpotlightFalloff( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setSpotlightFalloff", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setSpotlightFalloff( void* thisObject, float value );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_getAllowStaticLighting", CallingConvention = NativeLibrary.convention )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getAllowStaticLighting( void* thisObject );
		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setAllowStaticLighting", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setAllowStaticLighting( void* thisObject,
			[MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreLight_setCustomShaderParameter", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setCustomShaderParameter( void* thisObject,
			ref Vec4 value );
	}
}
