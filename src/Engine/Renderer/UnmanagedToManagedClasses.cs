/*
 * Declares P/Invoke entry points into the native OgreMain library, grouped into field-less structs
 * that serve only as containers for static extern methods. Each method forwards an opaque native
 * pointer, either _this, a manager root or a resource pointer, to a flat C function using the
 * Cdecl convention. Pointers move between the groups: a particle affector is cast to a rotation or
 * scale affector, a skeleton instance is cast to its skeleton, and manager calls return pointers
 * that other wrappers then work on. Manager calls take the root pointer first, so the root must
 * exist before any of them run. Booleans cross as single bytes, and most strings cross as UTF-16.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using OgreQuaternion = OgreInterop2.QuaternionData;

namespace Engine.Renderer
{
	/// <summary>
	/// Rotation affector calls; every method except the cast takes the pointer that
	/// castFromParticleAffector returns as _this.
	/// </summary>
	internal unsafe struct OgreRotationAffector
	{
		/// <summary>
		/// Turns a generic particle affector pointer into the pointer the other calls in this
		/// struct expect, so call it before any getter or setter here.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* castFromParticleAffector( void* source );

		/// <summary>
		/// The speed range and the initial rotation range each have a start and an end, read and
		/// written as separate floats through four getter and setter pairs.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_getRotationSpeedRangeStart", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getRotationSpeedRangeStart( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_setRotationSpeedRangeStart", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setRotationSpeedRangeStart( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_getRotationSpeedRangeEnd", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getRotationSpeedRangeEnd( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_setRotationSpeedRangeEnd", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setRotationSpeedRangeEnd( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_getRotationRangeStart", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getRotationRangeStart( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_setRotationRangeStart", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setRotationRangeStart( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_getRotationRangeEnd", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getRotationRangeEnd( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreRotationAffector_setRotationRangeEnd", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setRotationRangeEnd( void* _this, float value );
	}

	/// <summary>
	/// Scale affector calls, reached through the same cast pattern as the rotation affector.
	/// </summary>
	internal unsafe struct OgreScaleAffector
	{
		/// <summary>
		/// Its result is the _this for getAdjust and setAdjust.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreScaleAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* castFromParticleAffector( void* source );

		/// <summary>
		/// The single float that setAdjust writes and this reads back.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreScaleAffector_getAdjust", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getAdjust( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreScaleAffector_setAdjust", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setAdjust( void* _this, float value );
	}

	/// <summary>
	/// Scene node calls; _this is a native scene node pointer.
	/// </summary>
	internal unsafe struct OgreSceneNode
	{
		/// <summary>
		/// The vector is passed by reference, so native code receives the address of the caller's
		/// Vec3, whose layout must match the native vector.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setPosition( void* _this, ref Vec3 value );

		/// <summary>
		/// Takes an OgreQuaternion rather than a MathEx type, so callers must fill that struct
		/// before the call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setOrientation", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setOrientation( void* _this, ref OgreQuaternion value );

		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setScale", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setScale( void* _this, ref Vec3 value );

		/// <summary>
		/// U1 marshals the flag as one byte, not as the four-byte Win32 BOOL that is the default
		/// for bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setVisible", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setVisible( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// Both flags cross as single bytes, and updateChildren and parentHasChanged are passed
		/// through unchanged.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_update", CallingConvention = CallingConvention.Cdecl )]
		public static extern void _update( void* _this, [MarshalAs( UnmanagedType.U1 )] bool updateChildren, [MarshalAs( UnmanagedType.U1 )] bool parentHasChanged );

		/// <summary>
		/// The native side fills all three outputs; check boundsNull before treating boundsMin and
		/// boundsMax as real extents.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_getWorldAABB", CallingConvention = CallingConvention.Cdecl )]
		public static extern void _getWorldAABB( void* _this, out Vec3 boundsMin, out Vec3 boundsMax, [MarshalAs( UnmanagedType.U1 )] out bool boundsNull );

		/// <summary>
		/// attachObject and detachObject take the same native object pointer, so the pointer kept
		/// from attaching is what detaching needs.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_attachObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern void attachObject( void* _this, void* obj );

		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_detachObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern void detachObject( void* _this, void* obj );

		/// <summary>
		/// list is a raw address of count elements, and the memory behind it must stay valid for
		/// the whole call; a count of zero passes an empty set.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSceneNode_setAffectingLights", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setAffectingLights( void* _this, IntPtr list, int count );
	}

	/// <summary>
	/// Skeleton calls; _this is a native skeleton pointer, such as the result of
	/// OgreSkeletonPtr.get or OgreSkeletonInstance.castToSkeleton.
	/// </summary>
	internal unsafe struct OgreSkeleton
	{
		/// <summary>
		/// Returns a raw pointer to native text, not a managed string, so the caller must marshal
		/// it.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getName( void* _this );

		/// <summary>
		/// The path goes as UTF-16; the bool result reports the outcome, and error comes back as a
		/// raw pointer for the caller to convert.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_save", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool save( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string realFileName, out IntPtr error );

		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_reload", CallingConvention = CallingConvention.Cdecl )]
		public static extern void reload( void* _this );

		/// <summary>
		/// getNumBones bounds the indices that getBone accepts, from 0 to the count minus one.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_getNumBones", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getNumBones( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_getBone", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getBone( void* _this, int index );

		/// <summary>
		/// The enum crosses as its underlying integer, so its values must line up with the native
		/// blend modes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_getBlendMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern SkeletonAnimationBlendMode getBlendMode( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_setBlendMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setBlendMode( void* _this, SkeletonAnimationBlendMode value );

		/// <summary>
		/// The bone name goes as UTF-16, and the returned pointer is the new native bone.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_createBone", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createBone( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Takes only the skeleton pointer and passes no other arguments.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_setBindingPose", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setBindingPose( void* _this );

		/// <summary>
		/// resetManualBones is the only option and crosses as one byte.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_reset", CallingConvention = CallingConvention.Cdecl )]
		public static extern void reset( void* _this, [MarshalAs( UnmanagedType.U1 )] bool resetManualBones );

		//animation

		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_getNumAnimations", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getNumAnimations( void* _this );

		/// <summary>
		/// Valid indices run from 0 to getNumAnimations minus one.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_getAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getAnimation( void* _this, int index );

		/// <summary>
		/// Creates the animation under a UTF-16 name with the given float length and returns its
		/// native pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_createAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createAnimation( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, float length );

		/// <summary>
		/// Removes by name, not by index or pointer, so pointers from getAnimation are not passed
		/// in.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeleton_removeAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern void removeAnimation( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );
	}

	/// <summary>
	/// Its one call yields a pointer that the OgreSkeleton methods accept.
	/// </summary>
	internal unsafe struct OgreSkeletonInstance
	{
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonInstance_castToSkeleton", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* castToSkeleton( void* _this );
	}

	/// <summary>
	/// Skeleton manager calls; each takes the root pointer first, followed by a name or a skeleton
	/// pointer object.
	/// </summary>
	internal unsafe struct OgreSkeletonManager
	{
		/// <summary>
		/// Loads by file name and returns a native pointer; the remove and saveToFile calls here
		/// take a skeleton pointer object.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_load", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* load( void* root, [MarshalAs( UnmanagedType.LPWStr )] string fileName );

		/// <summary>
		/// Creates a skeleton under a new name; resourceExists can test that name beforehand.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_create", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* create( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Works on the pointer object, not on the bare skeleton, and reports failure through the
		/// bool result and the error pointer, like OgreSkeleton.save.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_saveToFile", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool saveToFile( void* root, void* skeletonPtr, [MarshalAs( UnmanagedType.LPWStr )] string fileName, out IntPtr error );

		/// <summary>
		/// Removes the resource that the given pointer object refers to.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_remove", CallingConvention = CallingConvention.Cdecl )]
		public static extern void remove( void* root, void* skeletonPtr );

		/// <summary>
		/// Checks a UTF-16 name and returns the answer as a one-byte bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_resourceExists", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool resourceExists( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name );
	}

	/// <summary>
	/// Calls on the native pointer object that holds a skeleton.
	/// </summary>
	internal unsafe struct OgreSkeletonPtr
	{
		/// <summary>
		/// Delete is given the pointer object itself, not the skeleton that get returns.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Delete( void* obj );

		/// <summary>
		/// The result is the bare skeleton pointer used as _this by the OgreSkeleton calls.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonPtr_get", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* get( void* _this );
	}

	/// <summary>
	/// Generic named parameters: enumerate them with getParameterCount and getParameterName, then
	/// read or write each one by name.
	/// </summary>
	internal unsafe struct OgreStringInterface
	{
		/// <summary>
		/// The count bounds the index that getParameterName accepts.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreStringInterface_getParameterCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getParameterCount( void* _this );

		/// <summary>
		/// Returns raw native text that the caller must marshal.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreStringInterface_getParameterName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getParameterName( void* _this, int index );

		/// <summary>
		/// name has no MarshalAs, so under the DllImport default it crosses as an ANSI string,
		/// unlike the UTF-16 value in setParameter.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreStringInterface_getParameter", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getParameter( void* _this, string name );

		/// <summary>
		/// The bool result comes back as one byte and tells whether the native side accepted the
		/// value.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreStringInterface_setParameter", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool setParameter( void* _this, string name, [MarshalAs( UnmanagedType.LPWStr )] string value );
	}

	/// <summary>
	/// Sub-entity calls; _this is a native sub-entity pointer.
	/// </summary>
	internal unsafe struct OgreSubEntity
	{
		/// <summary>
		/// The material name comes back as raw native text; setMaterialName sends it as UTF-16.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_getMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getMaterialName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_setMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setMaterialName( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string value );

		/// <summary>
		/// index picks the slot, and the Vec4 is passed by reference.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_setCustomParameter", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setCustomParameter( void* _this, int index, ref Vec4 value );

		/// <summary>
		/// lightmap is a native texture pointer, and the UV transform is passed as a Vec4 by
		/// reference.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_setLightmap", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setLightmap( void* _this, void* lightmap, ref Vec4 lightmapUVTransform );

		/// <summary>
		/// Returns a native vertex data pointer for the caller to use as it needs.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_getVertexDataForBinding", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getVertexDataForBinding( void* _this );

		/// <summary>
		/// The getter and setter share one flag, each crossing as a single byte.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_getAllowFrustumGlobalClipPlanes", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool getAllowFrustumGlobalClipPlanes( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubEntity_setAllowFrustumGlobalClipPlanes", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setAllowFrustumGlobalClipPlanes( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );
	}

	/// <summary>
	/// Sub-mesh calls; _this is a native sub-mesh pointer.
	/// </summary>
	internal unsafe struct OgreSubMesh
	{
		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_getMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getMaterialName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_setMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setMaterialName( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string value );

		/// <summary>
		/// Vertex and index data move as raw native pointers in both directions, so setters receive
		/// pointers that came from native code.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_getVertexData", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getVertexData( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_setVertexData", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setVertexData( void* _this, void* value );

		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_getIndexData", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getIndexData( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_setIndexData", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setIndexData( void* _this, void* value );

		/// <summary>
		/// The flag crosses as one byte in both the getter and the setter.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_getUseSharedVertices", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool getUseSharedVertices( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_setUseSharedVertices", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setUseSharedVertices( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// getLodFaceList_size bounds the indices that getLodFaceList_item accepts.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_getLodFaceList_size", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getLodFaceList_size( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_getLodFaceList_item", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getLodFaceList_item( void* _this, int index );

		/// <summary>
		/// Each call adds one weighted link between a vertex index and a bone index, and
		/// clearBoneAssignments drops every link at once.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_addBoneAssignment", CallingConvention = CallingConvention.Cdecl )]
		public static extern void addBoneAssignment( void* _this, int vertexIndex, int boneIndex, float weight );

		[DllImport( "OgreMain", EntryPoint = "OgreSubMesh_clearBoneAssignments", CallingConvention = CallingConvention.Cdecl )]
		public static extern void clearBoneAssignments( void* _this );
	}

	/// <summary>
	/// Material technique calls; _this is a native technique pointer.
	/// </summary>
	internal unsafe struct OgreTechnique
	{
		/// <summary>
		/// Returns raw native text for the caller to marshal.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTechnique_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getName( void* _this );

		/// <summary>
		/// value has no MarshalAs, so it crosses as an ANSI string, unlike the UTF-16 names
		/// elsewhere in this file.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTechnique_setName", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setName( void* _this, string value );

		/// <summary>
		/// The count bounds the indices that getPass and removePass accept.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTechnique_getNumPasses", CallingConvention = CallingConvention.Cdecl )]
		public static extern int getNumPasses( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTechnique_getPass", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getPass( void* _this, int index );

		/// <summary>
		/// Returns the native pointer of the new pass.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTechnique_createPass", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createPass( void* _this );

		/// <summary>
		/// Removes by index, so counts and indices read earlier may no longer hold afterwards.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTechnique_removePass", CallingConvention = CallingConvention.Cdecl )]
		public static extern void removePass( void* _this, int index );

		/// <summary>
		/// The answer comes back as one byte.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTechnique_isSupported", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isSupported( void* _this );

		/// <summary>
		/// Reads the scheme name as raw text; setSchemeName sends it as ANSI for the same reason as
		/// setName.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTechnique_getSchemeName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getSchemeName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTechnique_setSchemeName", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSchemeName( void* _this, string value );
	}

	/// <summary>
	/// Texture manager calls; each takes the root pointer first.
	/// </summary>
	internal unsafe struct OgreTextureManager
	{
		/// <summary>
		/// numMipmaps can take an OgreTextureMipmap value cast to int, and the texture type enum
		/// crosses as its integer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_load", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* load( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name, Texture.Type textureType, int numMipmaps, float gamma );

		/// <summary>
		/// Builds a texture from explicit sizes, format and usage; the gamma correction flag
		/// crosses as one byte and fullSceneAntialiasing as an int.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_createManual", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createManual( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name, Texture.Type textureType, int width, int height, int depth, int numMipmaps, PixelFormat pixelFormat, int usage, [MarshalAs( UnmanagedType.U1 )] bool hardwareGammaCorrection, int fullSceneAntialiasing );

		/// <summary>
		/// Looks up an existing texture by UTF-16 name and returns its native pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_getByName", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* getByName( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Checks a name and returns the answer as a one-byte bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_exists", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool exists( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// unload and remove both take a texture pointer, such as one returned by load,
		/// createManual or getByName.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_unload", CallingConvention = CallingConvention.Cdecl )]
		public static extern void unload( void* root, void* texturePtr );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_remove", CallingConvention = CallingConvention.Cdecl )]
		public static extern void remove( void* root, void* texturePtr );

		/// <summary>
		/// reloadableOnly limits the call to textures that can be reloaded.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_unloadAll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void unloadAll( void* root, [MarshalAs( UnmanagedType.U1 )] bool reloadableOnly );

		/// <summary>
		/// Both checks take the same type, format and usage arguments and return a one-byte bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_isFormatSupported", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isFormatSupported( void* root, Texture.Type textureType, PixelFormat format, int usage );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_isEquivalentFormatSupported", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isEquivalentFormatSupported( void* root, Texture.Type textureType, PixelFormat format, int usage );

		/// <summary>
		/// Can take an OgreTextureMipmap value cast to int.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_setDefaultNumMipmaps", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setDefaultNumMipmaps( void* root, int num );

		/// <summary>
		/// Fills six count and size pairs: total, loaded, compressed loaded, uncompressed loaded,
		/// manually created and render target.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_getStatistics", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getStatistics( void* root, out UInt32 totalCount, out UInt32 totalSize, out UInt32 loadedCount, out UInt32 loadedSize, out UInt32 compressedLoadedCount, out UInt32 compressedLoadedSize, out UInt32 uncompressedLoadedCount, out UInt32 uncompressedLoadedSize, out UInt32 manuallyCreatedCount, out UInt32 manuallyCreatedSize, out UInt32 renderTargetCount, out UInt32 renderTargetSize );
	}

	/// <summary>
	/// Both values fit the int numMipmaps parameters once cast: MIP_UNLIMITED is int.MaxValue and
	/// MIP_DEFAULT is -1, and neither is an ordinary mipmap count.
	/// </summary>
	internal enum OgreTextureMipmap
	{
		/// <summary>
		/// Generate mipmaps up to as smaller as possible
		/// </summary>
		MIP_UNLIMITED = 0x7FFFFFFF,
		/// <summary>
		/// Allow default mipmap choice
		/// </summary>
		MIP_DEFAULT = -1
	};
}
