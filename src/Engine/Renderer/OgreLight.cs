/*
 * Binds the native light object, which can be cast to its movable-object base. Its type, position,
 * direction, colours, attenuation, spotlight cone, static-lighting flag and a custom shader vector
 * can be read or written. Vector and colour setters pass the caller's struct by reference, so its
 * layout must match the native type. The matching getters return a raw address, and the caller has
 * to read the value from it.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreLight
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_castToMovableObject")]
		public static unsafe extern void* castToMovableObject( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_getType")]
		public static unsafe extern RenderLightType getType( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setType")]
		public static unsafe extern void setType( void* _this,
			RenderLightType value );

		/// <summary>
		/// Returns a native address to read the position from, not a Vec3, so the caller converts
		/// it.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_getPosition")]
		public static unsafe extern void* getPosition( void* _this );

		/// <summary>
		/// ref passes the Vec3 by address, so native code reads the caller's struct directly.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setPosition")]
		public static unsafe extern void setPosition( void* _this,
			ref Vec3 value );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_getDirection")]
		public static unsafe extern void* getDirection( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setDirection")]
		public static unsafe extern void setDirection( void* _this,
			ref Vec3 value );

		/// <summary>
		/// Like the position getter, returns an address to read a colour from instead of a
		/// ColorValue.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_getDiffuseColour")]
		public static unsafe extern void* getDiffuseColour( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setDiffuseColour")]
		public static unsafe extern void setDiffuseColour( void* _this,
			ref ColorValue value );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_getSpecularColour")]
		public static unsafe extern void* getSpecularColour( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setSpecularColour")]
		public static unsafe extern void setSpecularColour( void* _this,
			ref ColorValue value );

		/// <summary>
		/// All six parameters are floats, so arguments in the wrong order still compile. Callers
		/// must follow the declared sequence exactly.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setAttenuation")]
		public static unsafe extern void setAttenuation( void* _this,
			float near, float far, float power, float constant,
			float linear, float quadratic );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_getSpotlightInnerAngle")]
		public static unsafe extern float getSpotlightInnerAngle(
			void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setSpotlightInnerAngle")]
		public static unsafe extern void setSpotlightInnerAngle(
			void* _this, float value );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_getSpotlightOuterAngle")]
		public static unsafe extern float getSpotlightOuterAngle(
			void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setSpotlightOuterAngle")]
		public static unsafe extern void setSpotlightOuterAngle(
			void* _this, float value );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_getSpotlightFalloff")]
		public static unsafe extern float getSpotlightFalloff( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setSpotlightFalloff")]
		public static unsafe extern void setSpotlightFalloff( void* _this,
			float value );

		/// <summary>
		/// The getter's return and the setter's argument are both marshalled as one byte to match a
		/// C++ bool.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_getAllowStaticLighting")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe extern bool getAllowStaticLighting( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setAllowStaticLighting")]
		public static unsafe extern void setAllowStaticLighting( void* _this,
			[MarshalAs(UnmanagedType.U1)]bool value );

		/// <summary>
		/// The Vec4 is handed over by reference and there is no getter for it here, so the managed
		/// side must keep its own copy if it needs the value again.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLight_setCustomShaderParameter")]
		public static unsafe extern void setCustomShaderParameter(
			void* _this, ref Vec4 value );
	}
}
