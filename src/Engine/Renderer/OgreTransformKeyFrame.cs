/*
 * Declares bindings for a native transform key frame: a cast to a base key frame pointer, plus
 * getters and setters for translation, rotation and scale. The getters return untyped native
 * pointers that the caller must read. The setters pass managed values by reference: Vec3 for
 * translation and scale, and the OgreQuaternion alias of OgreInterop2.QuaternionData for rotation.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;
using OgreQuaternion = OgreInterop2.QuaternionData;

namespace Engine.Renderer
{
	struct OgreTransformKeyFrame
	{
		/// <summary>
		/// Returns a pointer to pass wherever a base key frame handle is expected.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_castToKeyFrame",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* castToKeyFrame(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_getTranslate",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getTranslate(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_setTranslate",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTranslate(
			void* _this,
			ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_getRotation",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getRotation(
			void* _this );

		/// <summary>
		/// OgreQuaternion is the alias set by the using directive, so rotation is marshaled with
		/// QuaternionData's layout.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_setRotation",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setRotation(
			void* _this,
			ref OgreQuaternion value );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_getScale",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getScale(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTransformKeyFrame_setScale",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setScale(
			void* _this,
			ref Vec3 value );
	}
}
