/*
 * Exposes native calls on a material handle from the OgreMain library. They read its name and
 * origin, add, fetch and remove techniques, load and touch it, answer transparency, shadow and
 * lighting queries, and clone it under a new name. Delete releases the handle. Each function takes
 * the handle as an untyped pointer. createTechnique, getTechnique, getBestTechnique and clone
 * return raw native pointers.
 */
using System;
using System.Runtime.InteropServices;
using Engine.Renderer;

namespace OgreInterop2
{
	unsafe struct MaterialPtrInterop
	{
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_Delete" )]
		public static extern void Delete( void* self );

		/// <summary>
		/// getName and getOrigin both return pointers to native text, which the caller turns into
		/// managed strings.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_getName" )]
		public static extern IntPtr getName( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_getOrigin" )]
		public static extern IntPtr getOrigin( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_createTechnique" )]
		public static extern void* createTechnique( void* self );

		/// <summary>
		/// removeTechnique takes the same index as getTechnique, with getNumTechniques giving the
		/// count. No check happens on the managed side.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_removeTechnique" )]
		public static extern void removeTechnique( void* self, int index );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_load" )]
		public static extern void load( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_getBestTechnique" )]
		public static extern void* getBestTechnique( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_touch" )]
		public static extern void touch( void* self );

		/// <summary>
		/// U1 reads the result as a one-byte bool, as in the other bool-returning calls here.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_isTransparent" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isTransparent( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_getReceiveShadows" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool getReceiveShadows( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_setReceiveShadows" )]
		public static extern void setReceiveShadows( void* self, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// type passes the RenderLightType value as its integer, and material is another raw
		/// material pointer. This sets the caster material separately for each light type.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_setShadowTextureCasterMaterial" )]
		public static extern void setShadowTextureCasterMaterial( void* self, RenderLightType type, void* material );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_getNumTechniques" )]
		public static extern int getNumTechniques( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_getTechnique" )]
		public static extern void* getTechnique( void* self, int index );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_isManuallyLoaded" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isManuallyLoaded( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_removeAllTechniques" )]
		public static extern void removeAllTechniques( void* self );

		/// <summary>
		/// The new name is sent as UTF-16, and the result is a raw pointer with no managed
		/// ownership attached.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_clone" )]
		public static extern void* clone( void* self, [MarshalAs( UnmanagedType.LPWStr )] string newName );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreMaterialPtr_isExistsPassWithEnabledLighting" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isExistsPassWithEnabledLighting( void* self );
	}
}
