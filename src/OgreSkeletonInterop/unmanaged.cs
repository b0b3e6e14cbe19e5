/*
 * Declares P/Invoke bindings to a native wrapper library, grouped into interop structs, plus a
 * quaternion struct whose memory layout is passed to that library. Each interop struct is only a
 * container for static extern methods. Most take an opaque native pointer as their first argument,
 * and the caller has to supply that pointer and keep it valid. All calls use cdecl. Strings go in
 * as ANSI copies that live only for the call, and enums cross as their integer values, so their
 * numbering must match the native side.
 */
using System.Runtime.InteropServices;
using System;
using Engine.Utils;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreSkeletonInterop
{
    /// <summary>
    /// Holds no instance data and serves only as a holder for the extern below.
    /// </summary>
    unsafe struct SkeletonInstanceNative
    {
        /// <summary>
        /// Takes and returns untyped pointers, and nothing on the managed side checks that p0
        /// points at the expected native type.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreSkeletonInstance_castToSkeleton", CallingConvention = CallingConvention.Cdecl )]
        public static extern void* CastToSkeleton(void* p0);
    }
}

namespace OgreParticleInterop
{
    unsafe struct ParticleSystemRendererNative
    {
        /// <summary>
        /// Uses the same cast pattern as above: one opaque pointer goes in and another comes out.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreParticleSystemRenderer_castToStringInterface", CallingConvention = CallingConvention.Cdecl )]
        public static extern void* CastToStringInterface(void* p0);

        /// <summary>
        /// Returns IntPtr instead of string, so the marshaller neither copies nor frees the native
        /// buffer, and converting it to text is left to the caller.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreParticleSystemRenderer_getType", CallingConvention = CallingConvention.Cdecl )]
        public static extern IntPtr GetRendererType(void* p0);
    }
}

namespace OgreNameValuePairInterop
{
	unsafe struct NameValuePairListNative
	{
        /// <summary>
        /// Returns an opaque pointer, which is the handle Insert and Delete take as p0.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreNameValuePairList_New", CallingConvention = CallingConvention.Cdecl )]
        public static extern void* Create();

        /// <summary>
        /// This is the counterpart to Create, and a pointer passed here is not to be used
        /// afterwards.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreNameValuePairList_Delete", CallingConvention = CallingConvention.Cdecl )]
        public static extern void Delete(void* p0);

        /// <summary>
        /// Both strings are temporary ANSI copies freed when the call returns, so native code has
        /// to copy them if it keeps them.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreNameValuePairList_insert", CallingConvention = CallingConvention.Cdecl )]
        public static extern void Insert(void* p0, string p1, string p2);
	}
}

namespace OgreTextureUnitInterop
{
	/// <summary>
	/// Every getter and setter below takes the same kind of opaque handle as p0.
	/// </summary>
	unsafe struct TextureUnitStateNative
	{
        /// <summary>
        /// Like the renderer type getter, this returns a raw IntPtr that the caller converts.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getTextureName", CallingConvention = CallingConvention.Cdecl )]
        public static extern IntPtr GetTextureName(void* p0);

        /// <summary>
        /// The bool is marshalled as one byte (U1) to match a C++ bool rather than the four-byte
        /// default BOOL. Texture.Type crosses as its integer value.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setTextureName", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetTextureName(void* p0, string p1, Texture.Type p2, [MarshalAs( UnmanagedType.U1 )] bool p3);

        /// <summary>
        /// Two one-byte bools follow the name, and their order must match the native signature
        /// because nothing here names them.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setCubicTextureName", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetCubicTextureName(void* p0, string p1, [MarshalAs( UnmanagedType.U1 )] bool p2, [MarshalAs( UnmanagedType.U1 )] bool p3);

        /// <summary>
        /// The plain int return is not range-checked on the managed side.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getNumMipmaps", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetNumMipmaps(void* p0);

        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setNumMipmaps", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetNumMipmaps(void* p0, int p1);

        /// <summary>
        /// The return value also needs U1, or the marshaller would read four bytes for the bool.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getIsAlpha", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
        public static extern bool GetIsAlpha(void* p0);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setIsAlpha", CallingConvention = CallingConvention.Cdecl )]
		public static extern void SetIsAlpha(void* p0, [MarshalAs( UnmanagedType.U1 )] bool p1);

        /// <summary>
        /// TextureAddressingMode travels as its underlying integer, so adding or reordering enum
        /// members changes what native code receives.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setTextureAddressingMode", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetTextureAddressingMode(void* p0, TextureAddressingMode p1);

        /// <summary>
        /// Returns a pointer into native memory rather than a ColorValue copy, unlike the setter
        /// below, which passes the colour by reference.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getTextureBorderColour", CallingConvention = CallingConvention.Cdecl )]
        public static extern void* GetTextureBorderColour(void* p0);

        /// <summary>
        /// ref passes the address of the caller's ColorValue, so its field layout must match what
        /// native code reads.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setTextureBorderColour", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetTextureBorderColour(void* p0, ref ColorValue p1);

        /// <summary>
        /// p2 is a second opaque pointer, passed through unchanged next to the one-byte flag.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setProjectiveTexturing", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetProjectiveTexturing(void* p0, [MarshalAs( UnmanagedType.U1 )] bool p1, void* p2);

        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setColourOperation", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetColourOperation(void* p0, LayerBlendOperation p1);

        /// <summary>
        /// Three FilterOptions values each cross as an integer, in the order of the native
        /// parameters.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setTextureFiltering", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetTextureFiltering(void* p0, FilterOptions p1, FilterOptions p2, FilterOptions p3);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getTextureCoordSet", CallingConvention = CallingConvention.Cdecl )]
        public static extern int GetTextureCoordSet(void* p0);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setTextureCoordSet", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetTextureCoordSet(void* p0, int p1);

        /// <summary>
        /// Returns a raw pointer the same way GetTextureName does.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getTextureNameAlias", CallingConvention = CallingConvention.Cdecl )]
        public static extern IntPtr GetTextureNameAlias(void* p0);

        /// <summary>
        /// The alias is a temporary ANSI copy that is valid only during the call.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setTextureNameAlias", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetTextureNameAlias(void* p0, string p1);

        /// <summary>
        /// ref passes the caller's Vec2 as a pointer for the duration of the call.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setScrollAnimation", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetScrollAnimation(void* p0, ref Vec2 p1);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setRotateAnimation", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetRotateAnimation(void* p0, float p1);

        /// <summary>
        /// out lets native code write straight into the caller's Vec2, and the value it held before
        /// the call is not passed in.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getTextureScroll", CallingConvention = CallingConvention.Cdecl )]
        public static extern void GetTextureScroll(void* p0, out Vec2 p1);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setTextureScroll", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetTextureScroll(void* p0, ref Vec2 p1);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getTextureRotate", CallingConvention = CallingConvention.Cdecl )]
        public static extern float GetTextureRotate(void* p0);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setTextureRotate", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetTextureRotate(void* p0, float p1);

        /// <summary>
        /// Uses the same out pattern as GetTextureScroll.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getTextureScale", CallingConvention = CallingConvention.Cdecl )]
        public static extern void GetTextureScale(void* p0, out Vec2 p1);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setTextureScale", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetTextureScale(void* p0, ref Vec2 p1);

        /// <summary>
        /// The native integer is reinterpreted as TextureUnitState.ContentTypes, so an unknown
        /// value becomes an undefined enum member rather than an error.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_getContentType", CallingConvention = CallingConvention.Cdecl )]
        public static extern TextureUnitState.ContentTypes GetContentType(void* p0);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreTextureUnitState_setContentType", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetContentType(void* p0, TextureUnitState.ContentTypes p1);
	}
}

namespace OgreKeyFrameInterop
{
	unsafe struct KeyFrameNative
	{
        /// <summary>
        /// Returns a native float directly, with no conversion.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreKeyFrame_getTime", CallingConvention = CallingConvention.Cdecl )]
        public static extern float GetTime(void* p0);
	}
}

namespace OgreGpuProgramInterop
{
	unsafe partial struct GpuProgramManagerNative
	{
        /// <summary>
        /// These take only a name string and no object handle.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramManager_unload", CallingConvention = CallingConvention.Cdecl )]
        public static extern void Unload(string p0);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramManager_remove", CallingConvention = CallingConvention.Cdecl )]
        public static extern void Remove(string p0);

        /// <summary>
        /// The delegate becomes a native function pointer that stays valid only while the delegate
        /// object is reachable, so the caller has to keep a reference to it for as long as native
        /// code may invoke it.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramManager_getSupportedSyntax", CallingConvention = CallingConvention.Cdecl )]
        public static extern void GetSupportedSyntax(GpuProgramManagerNative.SupportedSyntaxDelegate p0);

        /// <summary>
        /// The same callback lifetime rule applies as for GetSupportedSyntax.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramManager_getProgramsNotEmptyNameAndNotManuallyLoaded", CallingConvention = CallingConvention.Cdecl )]
        public static extern void GetProgramsNotEmptyNameAndNotManuallyLoaded(GpuProgramManagerNative.ProgramNameDelegate p0);

        /// <summary>
        /// Three results come back through out parameters: a raw pointer, a one-byte bool and an
        /// IntPtr. The input bool is U1 as well.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramManager_getByName", CallingConvention = CallingConvention.Cdecl )]
        public static extern void GetByName(string p0, [MarshalAs( UnmanagedType.U1 )] bool p1, out void* p2, [MarshalAs( UnmanagedType.U1 )]
			out bool p3, out IntPtr p4);
	}
}

namespace OgreColourFaderInterop
{
	unsafe struct ColourFaderAffectorNative
	{
        /// <summary>
        /// Casts one opaque pointer to another, and a pointer of the wrong kind passes through
        /// unchecked.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreColourFaderAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
        public static extern void* CastFromParticleAffector(void* p0);

        /// <summary>
        /// With out, native code fills all four components of the caller's Vec4.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreColourFaderAffector_getAdjust", CallingConvention = CallingConvention.Cdecl )]
        public static extern void GetAdjust(void* p0, out Vec4 p1);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreColourFaderAffector_setAdjust", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetAdjust(void* p0, ref Vec4 p1);
	}
}

namespace MathInterop
{
	/// <summary>
	/// Fields are declared W first, and with default sequential layout this is the memory order
	/// native code sees when the struct is passed by reference, as in StaticMeshNative.Create.
	/// </summary>
	unsafe struct QuaternionData
	{
        float W, X, Y, Z;

        /// <summary>
        /// The static constructor sets this to W = 1 with a zero vector part, which is the identity
        /// rotation.
        /// </summary>
        public static readonly QuaternionData Identity;

        public QuaternionData( float w, float x, float y, float z )
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Runs once before the type is first used, so Identity is ready for any caller.
        /// </summary>
        static QuaternionData()
        {
            Identity = new QuaternionData( 1, 0, 0, 0 );
        }

        /// <summary>
        /// Copies the components by name, so the different declaration order of the two types needs
        /// no further mapping.
        /// </summary>
        public static void FromQuaternion(ref Quat c, out QuaternionData w)
        {
            w.X = c.X;
            w.Y = c.Y;
            w.Z = c.Z;
            w.W = c.W;
        }

        /// <summary>
        /// The arguments are given as X, Y, Z, W, while this struct stores W first.
        /// </summary>
        public static void ToQuaternion(ref QuaternionData c, out Quat w)
        {
            w = new Quat( c.X, c.Y, c.Z, c.W );
        }
	}
}

namespace OgreStaticMeshInterop
{
	/// <summary>
	/// Create returns an opaque pointer, and each other method here takes such a pointer as p0.
	/// </summary>
	unsafe struct StaticMeshNative
	{
        /// <summary>
        /// Position, rotation and geometry type go in by reference, so each struct's layout must
        /// match native code. QuaternionData supplies the W-first rotation.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_New", CallingConvention = CallingConvention.Cdecl )]
        public static extern void* Create(ref Vec3 p0, ref MathInterop.QuaternionData p1, ref GeometryInterop.GeometryTypeData p2,
			[MarshalAs( UnmanagedType.U1 )] bool p3);

        /// <summary>
        /// This is the counterpart to Create, and a pointer passed here is not to be used
        /// afterwards.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_Delete", CallingConvention = CallingConvention.Cdecl )]
        public static extern void Delete(void* p0);

        /// <summary>
        /// Both arguments are opaque, and the managed side does not check what p1 points at.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetVertexData", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetVertexData(void* p0, void* p1);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetIndexData", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetIndexData(void* p0, void* p1);

        /// <summary>
        /// p1 is a second native pointer, p2 a RenderQueueGroupID passed as an integer, p3 a
        /// one-byte bool and p4 a struct passed by address.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_addToCurrentRenderQueue", CallingConvention = CallingConvention.Cdecl )]
        public static extern void AddToCurrentRenderQueue(void* p0, void* p1, RenderQueueGroupID p2, [MarshalAs( UnmanagedType.U1 )] bool p3, ref _IrradianceVolumeCellLightsInfo p4);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetMaterial", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetMaterial(void* p0, void* p1);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_ResetMaterial", CallingConvention = CallingConvention.Cdecl )]
        public static extern void ResetMaterial(void* p0);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetForceTechnique", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetForceTechnique(void* p0, void* p1);

        /// <summary>
        /// p1 is a plain int passed unchecked, and the Vec4 goes by reference.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetCustomParameter", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetCustomParameter(void* p0, int p1, ref Vec4 p2);

        /// <summary>
        /// The native integer is cast to RenderOperationType without validation.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_GetRenderOperationType", CallingConvention = CallingConvention.Cdecl )]
        public static extern RenderOperationType GetRenderOperationType(void* p0);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetRenderOperationType", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetRenderOperationType(void* p0, RenderOperationType p1);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetCastShadows", CallingConvention = CallingConvention.Cdecl )]
		public static extern void SetCastShadows(void* p0, [MarshalAs( UnmanagedType.U1 )] bool p1);

        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetUseStaticLighting", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetUseStaticLighting(void* p0, [MarshalAs( UnmanagedType.U1 )] bool p1);

        /// <summary>
        /// The planes cross as a raw pointer, so the caller has to keep them pinned, for example
        /// with fixed, until the call returns. p2 is not checked against the data.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetClipPlanes", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetClipPlanes(void* p0, Engine.MathEx.Plane* p1, int p2);

        /// <summary>
        /// Takes two opaque handles and a Vec4 passed by reference.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetLightmap", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetLightmap(void* p0, void* p1, ref Vec4 p2);

        /// <summary>
        /// The center goes by reference and the radius as a plain float.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_SetCenterAndBoundingRadius", CallingConvention = CallingConvention.Cdecl )]
        public static extern void SetCenterAndBoundingRadius(void* p0, ref Vec3 p1, float p2);

        /// <summary>
        /// The managed name differs from the exported name, and EntryPoint is what binds the two.
        /// </summary>
        [DllImport( "OgreNativeWrapper.dll", EntryPoint = "StaticMeshObjectRenderable_RemoveLightFromIrrandianceVolumeLists", CallingConvention = CallingConvention.Cdecl )]
        public static extern void RemoveLightFromIrradianceVolumeLists(void* p0, void* p1);
	}
}
