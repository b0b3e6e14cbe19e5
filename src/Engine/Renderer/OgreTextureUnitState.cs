/*
 * Declares the managed bindings to native texture unit state functions in OgreMain. Every call
 * takes the native texture unit pointer as _this and forwards to a Cdecl export with the
 * OgreTextureUnitState_ prefix. Booleans cross the boundary as single bytes through U1, and enums
 * cross as their underlying integers. Vectors and colours are passed by reference to managed
 * structs, whose layout must match what the native side reads. The struct holds no state, and most
 * getters and setters come in pairs that read and write the native object directly.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Has no fields; it only groups the imported functions.
	/// </summary>
	struct OgreTextureUnitState
	{
		/// <summary>
		/// Returns a raw pointer to the name, and converting it to a managed string is left to the
		/// caller.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getTextureName",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern IntPtr getTextureName(
			void* _this );

		/// <summary>
		/// The name goes across as a null-terminated UTF-16 string (LPWStr). noNotifyNeedsRecompile
		/// goes as one byte because U1 matches a one-byte native bool rather than the default
		/// four-byte BOOL.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setTextureName",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTextureName(
			void* _this,
			[MarshalAs( UnmanagedType.LPWStr )]String name,
			Texture.Type type,
			[MarshalAs( UnmanagedType.U1 )]Boolean noNotifyNeedsRecompile );

		/// <summary>
		/// forUVW and noNotifyNeedsRecompile are each sent as one byte, as in setTextureName.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setCubicTextureName",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setCubicTextureName(
			void* _this,
			[MarshalAs( UnmanagedType.LPWStr )]String name,
			[MarshalAs( UnmanagedType.U1 )]Boolean forUVW,
			[MarshalAs( UnmanagedType.U1 )]Boolean noNotifyNeedsRecompile );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getNumMipmaps",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getNumMipmaps(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setNumMipmaps",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setNumMipmaps(
			void* _this,
			Int32 value );

		/// <summary>
		/// The U1 return attribute makes the marshaler read a single byte; without it the marshaler
		/// would read a four-byte BOOL.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getIsAlpha",
			CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static unsafe extern Boolean getIsAlpha(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setIsAlpha",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setIsAlpha(
			void* _this,
			[MarshalAs( UnmanagedType.U1 )]Boolean value );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setTextureAddressingMode",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTextureAddressingMode(
			void* _this,
			TextureAddressingMode value );

		/// <summary>
		/// Returns an untyped pointer rather than a ColorValue, so the caller reads the colour from
		/// native memory, whereas the setter below takes a managed ColorValue.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getTextureBorderColour",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getTextureBorderColour(
			void* _this );

		/// <summary>
		/// ref passes the address of the caller's ColorValue, so that struct's field layout must
		/// match the colour the native export reads.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setTextureBorderColour",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTextureBorderColour(
			void* _this,
			ref ColorValue value );

		/// <summary>
		/// projectionSettings is passed through as an untyped native pointer, and enabled is passed
		/// as one byte.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setProjectiveTexturing",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setProjectiveTexturing(
			void* _this,
			[MarshalAs( UnmanagedType.U1 )]Boolean enabled,
			void* projectionSettings );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setColourOperation",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setColourOperation(
			void* _this,
			LayerBlendOperation value );

		/// <summary>
		/// Both colour arguments are passed by reference to managed ColorValue structs, and
		/// manualBlend is passed as a 32-bit float.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setColourOperationEx",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setColourOperationEx(
			void* _this,
			LayerBlendOperationEx operation,
			LayerBlendSource source1,
			LayerBlendSource source2,
			ref ColorValue argument1,
			ref ColorValue argument2,
			Single manualBlend );

		/// <summary>
		/// Unlike setColourOperationEx, the two arguments here are passed by value as plain floats,
		/// not as ColorValue references.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setAlphaOperation",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setAlphaOperation(
			void* _this,
			LayerBlendOperationEx operation,
			LayerBlendSource source1,
			LayerBlendSource source2,
			Single argument1,
			Single argument2,
			Single manualBlend );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setColourOpMultipassFallback",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setColourOpMultipassFallback(
			void* _this,
			SceneBlendFactor sourceFactor,
			SceneBlendFactor destFactor );

		/// <summary>
		/// The three FilterOptions are passed in the order minFilter, magFilter, mipFilter, and
		/// callers must keep that order because all three share one enum type.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setTextureFiltering",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTextureFiltering(
			void* _this,
			FilterOptions minFilter,
			FilterOptions magFilter,
			FilterOptions mipFilter );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getTextureCoordSet",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getTextureCoordSet(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setTextureCoordSet",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTextureCoordSet(
			void* _this,
			Int32 value );

		/// <summary>
		/// Like getTextureName, this returns a raw pointer that the caller converts.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getTextureNameAlias",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern IntPtr getTextureNameAlias(
			void* _this );

		/// <summary>
		/// With no MarshalAs and no CharSet on the import, value is marshaled with the DllImport
		/// default character set rather than the LPWStr used by setTextureName and
		/// setCubicTextureName.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setTextureNameAlias",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTextureNameAlias(
			void* _this,
			String value );

		/// <summary>
		/// ref Vec2 passes the caller's vector by address, so Vec2's layout must match what the
		/// native export reads.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setScrollAnimation",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setScrollAnimation(
			void* _this,
			ref Vec2 value );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setRotateAnimation",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setRotateAnimation(
			void* _this,
			Single value );

		/// <summary>
		/// Scroll is read back into an out Vec2 rather than returned, and scale below works the
		/// same way.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getTextureScroll",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void getTextureScroll(
			void* _this,
			out Vec2 value );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setTextureScroll",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTextureScroll(
			void* _this,
			ref Vec2 value );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getTextureRotate",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Single getTextureRotate(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setTextureRotate",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTextureRotate(
			void* _this,
			Single value );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getTextureScale",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void getTextureScale(
			void* _this,
			out Vec2 value );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setTextureScale",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setTextureScale(
			void* _this,
			ref Vec2 value );

		/// <summary>
		/// The content type comes back as the underlying integer of TextureUnitState.ContentTypes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getContentType",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern TextureUnitState.ContentTypes getContentType(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setContentType",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setContentType(
			void* _this,
			TextureUnitState.ContentTypes value );

		/// <summary>
		/// The U1 return attribute reads the result as a one-byte bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_getFetch4",
			CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static unsafe extern Boolean getFetch4(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureUnitState_setFetch4",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setFetch4(
			void* _this,
			[MarshalAs( UnmanagedType.U1 )]Boolean value );
	}
}
