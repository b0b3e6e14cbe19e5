/*
 * Declares P/Invoke entry points into the native OgreMain library for the material and mesh
 * managers, material and mesh handles, name/value pair lists, node animation tracks and particle
 * affectors, grouped as static methods on empty structs named after the native type. Native
 * objects cross the boundary only as untyped void* values that the caller gets from one of these
 * calls and passes back as root or _this, so the managed side keeps no state and the native
 * library governs lifetimes. All calls use Cdecl. Most outgoing strings are marshalled as UTF-16,
 * returned strings come back as raw IntPtr values, and every bool is marshalled as a single byte.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using OgreQuaternion = OgreInterop2.QuaternionData;

namespace Engine.Renderer
{
	/// <summary>
	/// Has no fields and is never instantiated; it only groups the material-manager imports, and
	/// each takes the native root pointer as its first argument.
	/// </summary>
	struct OgreMaterialManager
	{
		/// <summary>
		/// The result is a bare native pointer; the inline comment tags it as an OgrePtr, and the
		/// managed code cannot check its type, so the caller must pass it only to functions that
		/// expect that kind of handle.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_getByName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			/*OgrePtr*/
			getByName(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string name
			 );

		/// <summary>
		/// UnmanagedType.U1 reads the result as a one-byte C++ bool, because default bool
		/// marshalling expects a four-byte Win32 BOOL and would read the wrong width.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_exists", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			exists(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string name
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_create", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			/*OgrePtr*/
			create(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string name
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_unload", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			unload(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string name
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_remove", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			remove(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string name
			 );

		/// <summary>
		/// TextureFilterOptions is passed by value as its underlying integer, so its member values
		/// must match the native enum exactly.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_setDefaultTextureFiltering", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			setDefaultTextureFiltering(
				void* root,
				TextureFilterOptions filterOptions
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_getDefaultAnisotropy", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int
			getDefaultAnisotropy(
				void* root
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_setDefaultAnisotropy", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			setDefaultAnisotropy(
				void* root,
				int value
			 );

		/// <summary>
		/// The script text is passed as a raw byte pointer plus a length, so the caller must pin or
		/// fix the buffer for the whole call. On failure the native side reports a message through
		/// the error pointer, which stays an IntPtr and must be converted by the caller.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_parseScript", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			parseScript(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string fileName,
				byte* buffer, int bufferSize,
				out IntPtr error
			 );

		/// <summary>
		/// Results arrive by calling the callback once per material name instead of returning a
		/// collection. The marshaller keeps the delegate reachable for the duration of this call,
		/// and any use of the function pointer after the call returns would need a managed
		/// reference held elsewhere.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialManager_getMaterialsNotEmptyNameAndNotManuallyLoaded", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			getMaterialsNotEmptyNameAndNotManuallyLoaded(
				void* root,
				getMaterialsNotEmptyNameAndNotManuallyLoadedDelegate callback
			 );
		/// <summary>
		/// The delegate must stay Cdecl to match the native caller, and each name arrives already
		/// converted from a UTF-16 pointer to a managed string.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getMaterialsNotEmptyNameAndNotManuallyLoadedDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string materialName );
	}

	/// <summary>
	/// Groups the imports that act on a native material handle, always passed as _this.
	/// </summary>
	struct OgreMaterialPtr
	{
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			Delete( void* _this );

		/// <summary>
		/// The name comes back as an IntPtr rather than a string, so the marshaller does not try to
		/// free native memory; the caller converts it, for example with Marshal.PtrToStringUni if
		/// the native side returns UTF-16.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr
			getName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_getOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr
			getOrigin( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_createTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			createTechnique( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_removeTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			removeTechnique(
				void* _this,
				int index
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_load", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			load(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_getBestTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			getBestTechnique(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_touch", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			touch( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_isTransparent", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			isTransparent( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_getReceiveShadows", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			getReceiveShadows( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_setReceiveShadows", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			setReceiveShadows(
				void* _this,
				[MarshalAs( UnmanagedType.U1 )] bool value
			 );

		/// <summary>
		/// RenderLightType crosses as its integer value, and materialPtr is another native material
		/// handle of the same kind as _this.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_setShadowTextureCasterMaterial", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			setShadowTextureCasterMaterial(
				void* _this,
				RenderLightType lightType,
				void* materialPtr
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_getNumTechniques", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int
			getNumTechniques(
				void* _this
			 );

		/// <summary>
		/// Technique indices are plain ints; the valid range is presumably 0 up to getNumTechniques
		/// minus one, and this layer does no bounds check.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_getTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			getTechnique(
				void* _this,
				int index
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_isManuallyLoaded", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			isManuallyLoaded( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_removeAllTechniques", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			removeAllTechniques(
				void* _this
			 );

		/// <summary>
		/// Returns a new native pointer for the copy created under newName, separate from the
		/// handle passed as _this.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_clone", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			clone(
				void* _this,
				[MarshalAs( UnmanagedType.LPWStr )] string newName
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMaterialPtr_isExistsPassWithEnabledLighting", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			isExistsPassWithEnabledLighting(
				void* _this
			 );
	}

	/// <summary>
	/// Groups mesh-manager imports; like the material manager they take the native root pointer
	/// first.
	/// </summary>
	struct OgreMeshManager
	{
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_load", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			load(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string fileName
			 );

		/// <summary>
		/// Plane and upVector are passed by ref, so the native side receives pointers to the
		/// managed structs, and their field layouts must match the native types. The two segment
		/// counts set the grid resolution; for example xsegments 4 and ysegments 2 give a grid of 4
		/// by 2 cells.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_createPlane", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			createPlane(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string name,
				ref Plane plane,
				float width, float height,
				int xsegments, int ysegments, [MarshalAs( UnmanagedType.U1 )] bool normals,
				int numTexCoordSets, float uTile, float vTile,
				ref Vec3 upVector
			 );

		/// <summary>
		/// Extends createPlane with a curvature, an orientation passed as the OgreInterop2
		/// quaternion layout, and ySegmentsToKeep, which limits how many rows of segments are
		/// generated.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_createCurvedIllusionPlane", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			createCurvedIllusionPlane(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string name,
				ref Plane plane,
				float width, float height, float curvature,
				int xsegments, int ysegments, [MarshalAs( UnmanagedType.U1 )] bool normals,
				int numTexCoordSets, float uTile, float vTile,
				ref Vec3 upVector,
				ref OgreQuaternion orientation,
				int ySegmentsToKeep
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_createManual", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			createManual(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string name
			 );

		/// <summary>
		/// Returns false when the save fails and sets error to a native message pointer, in the
		/// same pattern as parseScript.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_saveToFile", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			saveToFile(
				void* root,
				void* meshPtr,
				[MarshalAs( UnmanagedType.LPWStr )] string fileName,
				out IntPtr error
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_remove", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			remove(
				void* root,
				void* meshPtr
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_resourceExists", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			resourceExists(
				void* root,
				[MarshalAs( UnmanagedType.LPWStr )] string name
			 );

		/// <summary>
		/// Both totals come back through out parameters, so the caller needs no buffer; they are
		/// unsigned 32-bit values and must match the native widths.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_getStatistics", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			getStatistics(
				void* root,
				out uint count,
				out uint size
			 );

	}

	/// <summary>
	/// Groups imports that act on a native mesh handle; Delete names its argument obj, but it is
	/// the same kind of handle as _this.
	/// </summary>
	struct OgreMeshPtr
	{
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			Delete(
				void* obj
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_setSkeletonName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			setSkeletonName(
				void* _this,
				[MarshalAs( UnmanagedType.LPWStr )] string skeletonFileName
			 );

		/// <summary>
		/// Returns the sub-mesh name as a raw pointer, like the other getters here; nameSubMesh
		/// takes the name first and the index second.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getSubMeshName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr
			getSubMeshName(
				void* _this,
				int index
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_nameSubMesh", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			nameSubMesh(
				void* _this,
				[MarshalAs( UnmanagedType.LPWStr )] string name,
				int index
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getLodLevel_fromDepthSquared", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float
			getLodLevel_fromDepthSquared(
				void* _this,
				int lodIndex
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getLodLevel_manualName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr
			getLodLevel_manualName(
				void* _this,
				int lodIndex
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr
			getName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getNumSubMeshes", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int
			getNumSubMeshes(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getSubMesh", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			getSubMesh(
				void* _this,
				int index
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_createSubMesh", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			createSubMesh(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getSharedVertexData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			getSharedVertexData(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_isEdgeListBuilt", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			isEdgeListBuilt(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_buildEdgeList", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			buildEdgeList(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_freeEdgeList", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			freeEdgeList(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getEdgeListData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr
			getEdgeListData(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_reload", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			reload(
				void* _this
			 );

		/// <summary>
		/// Fills two Vec3 values through out pointers, so the managed Vec3 layout must match the
		/// native vector of three floats.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getBounds", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			getBounds(
				void* _this,
				out Vec3 valueMin,
				out Vec3 valueMax
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getBoundingSphereRadius", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float
			getBoundingSphereRadius(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_isLodManual", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			isLodManual(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getNumLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int
			getNumLodLevels(
				void* _this
			 );

		/// <summary>
		/// The three flags each cross as one byte. VertexElementSemantic is passed as an integer
		/// and must match the native enum values.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_buildTangentVectors", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			buildTangentVectors(
				void* _this,
				VertexElementSemantic targetSemantic,
				int sourceTexCoordSet,
				int index,
				[MarshalAs( UnmanagedType.U1 )] bool splitMirrored,
				[MarshalAs( UnmanagedType.U1 )] bool splitRotated,
				[MarshalAs( UnmanagedType.U1 )] bool storeParityInW
			 );

		/// <summary>
		/// lodDistances is a raw pointer with a separate count, so the caller must fix the float
		/// array during the call and pass its real length, for example three distances gives
		/// lodDistancesLength 3.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_generateLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void
			generateLodLevels(
				 void* _this,
				 float* lodDistances, int lodDistancesLength,
				 ProgressiveMeshVertexReductionQuota reductionMethod,
				 float reductionValue
			  );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_createManualLodLevel", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			createManualLodLevel(
				void* _this,
				float fromDepth,
				[MarshalAs( UnmanagedType.LPWStr )] string meshName
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_removeLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			removeLodLevels(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getSkeletonName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr
			getSkeletonName(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_prepareForShadowVolume", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			prepareForShadowVolume(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_createAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			createAnimation(
				void* _this,
				[MarshalAs( UnmanagedType.LPWStr )] string name,
				float length
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_removeAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			removeAnimation(
				void* _this,
				[MarshalAs( UnmanagedType.LPWStr )] string name
			 );

		/// <summary>
		/// target and index use UInt16 while getPoseCount returns UInt32, so a count larger than
		/// 65535 cannot be addressed through getPose; these widths must match the native signature.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_createPose", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			createPose(
				void* _this,
				UInt16 target,
				[MarshalAs( UnmanagedType.LPWStr )] string name
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getPoseCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe UInt32
			getPoseCount(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getPose", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			getPose(
				void* _this,
				UInt16 index
			 );

		/// <summary>
		/// Sets the bounding box and sphere radius together, so the caller must supply a radius
		/// consistent with the box the two Vec3 values describe.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_setBoundsAndRadius", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			setBoundsAndRadius(
				void* _this,
				ref Vec3 boundsMin,
				ref Vec3 boundsMax,
				float radius
			 );

		/// <summary>
		/// Returns the native usage flags as the managed HardwareBuffer.Usage enum, whose values
		/// must mirror the native ones.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getVertexBufferUsage", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe HardwareBuffer.Usage
			getVertexBufferUsage(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getIndexBufferUsage", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe HardwareBuffer.Usage
			getIndexBufferUsage(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getNumAnimations", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int
			getNumAnimations(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			getAnimation(
				void* _this,
				int index
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_hasSkeleton", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool
			hasSkeleton(
				void* _this
			 );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_clearData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			clearData(
				void* _this
			 );
	}

	/// <summary>
	/// Wraps a native name/value map: New allocates it, insert adds pairs, and Delete releases it,
	/// so each New needs a matching Delete.
	/// </summary>
	struct OgreNameValuePairList
	{
		[DllImport( "OgreMain", EntryPoint = "OgreNameValuePairList_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			New();

		[DllImport( "OgreMain", EntryPoint = "OgreNameValuePairList_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void Delete( void* _this );

		/// <summary>
		/// These strings carry no MarshalAs, so they use the DllImport default character set
		/// instead of the UTF-16 used by the other declarations in this file.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreNameValuePairList_insert", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void insert( void* _this, string key, string value );
	}

	/// <summary>
	/// Groups the node animation track imports; castToAnimationTrack returns the base-type pointer
	/// for calls that expect a generic track.
	/// </summary>
	struct OgreNodeAnimationTrack
	{
		[DllImport( "OgreMain", EntryPoint = "OgreNodeAnimationTrack_castToAnimationTrack", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			castToAnimationTrack( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreNodeAnimationTrack_getAssociatedNode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			getAssociatedNode( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreNodeAnimationTrack_setAssociatedNode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void
			setAssociatedNode( void* _this, void* node );

		/// <summary>
		/// timePos is a float time within the animation, and the returned pointer is the new key
		/// frame created on this track.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreNodeAnimationTrack_createNodeKeyFrame", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			createNodeKeyFrame( void* _this, float timePos );
	}

	/// <summary>
	/// Groups particle affector imports; castToStringInterface gives the pointer to use with calls
	/// that take a string-interface object.
	/// </summary>
	struct OgreParticleAffector
	{
		[DllImport( "OgreMain", EntryPoint = "OgreParticleAffector_castToStringInterface", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void*
			castToStringInterface( void* _this );

		/// <summary>
		/// Returns the affector type name as a raw pointer that the caller converts to a string.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleAffector_getType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr
			getType( void* _this );
	}
}
