/*
 * Wraps a native mesh handle in a managed object that mirrors its submeshes, shared vertex data,
 * skeleton, animations, poses and LOD levels through native calls. Submesh wrappers are built when
 * the mesh is created and after each reload; most other wrappers are built lazily on first access
 * and cached in fields. ReloadCore and Dispose drop those caches and release the wrappers before
 * the native data is reloaded or deleted. NeedsUpdateFromSource compares the file times of the
 * mesh, its data source and an import configuration's source file, regenerates files through an
 * import loader when something is newer, and then reloads. The GetSomeGeometry overloads flatten
 * all submeshes into one vertex set with shared vertices first and indices rebased to that
 * combined set.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Engine;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.FileSystem.Archives;
using Engine.Utils;
using Engine.Renderer.ModelImporting;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Defines polygonal mesh objects within the world.
	/// </summary>
	[LogicSystemBrowsable( true )]
	public sealed class Mesh
	{
		/// <summary>
		/// Shared empty arrays are returned by Animations, Poses and DependentMaterials when
		/// nothing is cached, so callers get an empty collection rather than null.
		/// </summary>
		private static Animation[] emptyAnimationCollection = new Animation[ 0 ];
		private static Pose[] emptyPoseCollection = new Pose[ 0 ];
		private static HighLevelMaterial[] emptyDependentMaterialsCollection = new HighLevelMaterial[ 0 ];

		/// <summary>
		/// Pointer to the native mesh that every native call takes. Dispose sets it to null after
		/// deleting the native mesh, and that null check is what makes a second Dispose do nothing.
		/// </summary>
		internal unsafe OgreInterop.MeshPtrNative* NativeHandle;
		internal bool IsDirty;
		/// <summary>
		/// An empty value means no data source is set: NeedsUpdateFromSource then returns true
		/// without looking at any files, and CreateSubMesh skips renaming its first submesh.
		/// </summary>
		string dataSource = "";

		/// <summary>
		/// Holds one wrapper per native submesh, in the same order as the native indices.
		/// InitCollections rebuilds it, CreateSubMesh grows it, and Dispose and ReloadCore set it
		/// to null.
		/// </summary>
		SubMesh[] subMeshes;
		/// <summary>
		/// Wrapper for the native shared vertex data, created on the first read of SharedVertexData
		/// and disposed on reload or Dispose.
		/// </summary>
		VertexData sharedVertexData;

		Skeleton skeleton;
		/// <summary>
		/// The list and its read-only view are always created and cleared as a pair. The getter
		/// returns the view, so callers cannot change the cached list.
		/// </summary>
		List<Animation> animations;
		ReadOnlyCollection<Animation> animationsReadOnlyCollection;
		/// <summary>
		/// Same pairing as the animation cache, filled lazily by Poses or started by CreatePose.
		/// </summary>
		List<Pose> poses;
		ReadOnlyCollection<Pose> posesReadOnlyCollection;

		/// <summary>
		/// Materials owned by this mesh. ClearDependentMaterials disposes each one, whereas the
		/// Detach methods only remove them from the list.
		/// </summary>
		List<HighLevelMaterial> dependentMaterials;

		/////////////////////////////////////////

		internal unsafe Mesh( OgreInterop.MeshPtrNative* meshPointer )
		{
			// The handle must be set before InitCollections runs, because that method queries the
			// native mesh through it.
			this.NativeHandle = meshPointer;

			// Submesh wrappers are built immediately, so SubMeshes is not null after construction.
			InitCollections();
		}

		//init collections
		unsafe void InitCollections()
		{
			// Creates one SubMesh wrapper for each native submesh and passes its index so the
			// wrapper can address it. ReloadCore calls this again after discarding the old
			// wrappers.
			int num = OgreInterop.MeshPtrNative.getNumSubMeshes( NativeHandle );
			subMeshes = new SubMesh[ num ];
			for( int n = 0; n < num; n++ )
			{
				OgreInterop.SubMeshInterop* subMeshPointer = ( OgreInterop.SubMeshInterop* )OgreInterop.MeshPtrNative.getSubMesh( NativeHandle, n );
				SubMesh subMesh = new SubMesh( subMeshPointer, this, n );
				subMeshes[ n ] = subMesh;
			}
		}

		/// <summary>
		/// Order of teardown: dependent materials first, then removal from MeshManager, then
		/// submesh and shared-vertex wrappers, and only then deletion of the native mesh that those
		/// wrappers point into.
		/// </summary>
		public unsafe void Dispose()
		{
			if( NativeHandle != null )
			{
				//clear dependent materials
				ClearDependentMaterials();

				// Disposing after the renderer world has shut down is reported through the fatal
				// log before the manager is touched.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );
				MeshManager.Instance.RemoveMesh( this );

				//dispose sub meshes
				if( subMeshes != null )
				{
					// Each submesh wrapper drops its link to native data while the native mesh
					// still exists.
					foreach( SubMesh subMesh in subMeshes )
						subMesh.ReleaseNative();
					subMeshes = null;
				}

				//dispose shared vertex data
				if( sharedVertexData != null )
				{
					sharedVertexData.Dispose();
					sharedVertexData = null;
				}

				OgreInterop.MeshPtrNative.Delete( NativeHandle );
				NativeHandle = null;
			}
			// Runs even when the handle was already null, so repeated calls are harmless.
			GC.SuppressFinalize( this );
		}

		public unsafe string Name
		{
			// Read from the native mesh on every access; it is not cached.
			get { return OgreInterop2.NativeBridge.ReadOutString( OgreInterop.MeshPtrNative.getName( NativeHandle ) ); }
		}

		[TypeConverter( typeof( CollectionTypeConverter ) )]
		public SubMesh[] SubMeshes
		{
			get { return subMeshes; }
		}

		/// <summary>
		/// The native submesh is appended at the end, so its index equals the old length. For
		/// example, with 3 submeshes the new one gets index 3 and the array grows to 4 entries.
		/// </summary>
		public unsafe SubMesh CreateSubMesh()
		{
			//Create physical SubMesh
			int index = SubMeshes.Length;
			// The native submesh must exist before the wrapper is built, since the wrapper keeps
			// this pointer.
			OgreInterop.SubMeshInterop* subMeshPointer = ( OgreInterop.SubMeshInterop* )OgreInterop.MeshPtrNative.createSubMesh( NativeHandle );

			//Create dependent SubMesh object
			SubMesh subMesh = new SubMesh( subMeshPointer, this, index );

			//step1
			subMesh.VertexData = new VertexData();

			//Add new SubMesh to collection
			SubMesh[] newSubMeshes = subMeshes;
			// A new array one entry longer is allocated and the old entries are copied in, so
			// existing wrappers keep their indices.
			subMeshes = new SubMesh[ newSubMeshes.Length + 1 ];
			for( int n = 0; n < newSubMeshes.Length; n++ )
				subMeshes[ n ] = newSubMeshes[ n ];
			subMeshes[ index ] = subMesh;

			//step2
			if( subMeshes.Length == 1 && !string.IsNullOrEmpty( DataSource ) )
			{
				// Only the first submesh carries the data-source name. It is renamed here when it
				// has just been created and a data source is already set; the DataSource setter
				// covers the reverse order.
				subMesh.UpdateNativeName();
			}

			return subMesh;
		}

		[Browsable( false )]
		public unsafe VertexData SharedVertexData
		{
			get
			{
				// Lazily wraps the native shared buffer. While the native mesh has none, this
				// returns null and the query repeats on the next read.
				if( sharedVertexData == null )
				{
					Interop.VertexDataInterop* vertexDataPointer = ( Interop.VertexDataInterop* )OgreInterop.MeshPtrNative.getSharedVertexData( NativeHandle );
					if( vertexDataPointer != null )
						sharedVertexData = new VertexData( vertexDataPointer, false );
				}
				return sharedVertexData;
			}
			set
			{
				// Reads through the getter, so a native buffer that has not yet been wrapped is
				// also wrapped and disposed before it is replaced.
				if( SharedVertexData != null )
				{
					sharedVertexData.Dispose();
					sharedVertexData = null;
				}
				sharedVertexData = value;
				// The wrapper is marked as not owning its handle before that handle is passed to
				// the native mesh.
				sharedVertexData.ownsHandle = false;
				OgreInterop.MeshPtrNative.setSharedVertexData( NativeHandle, sharedVertexData.nativeHandle );
			}
		}

		/// <summary>
		/// Build tangent vectors for a mesh.
		/// </summary>
		/// <remarks>
		/// Tangent vectors can be used for (e.g.) normal mapping. This builds 3D tangent vectors, ie vectors in 3D space aligned
		/// to the 'u' texture coordinate in the given texture coordinate set. If there is 3D texture co-ordinate data, it uses 
		/// that to calculate the tangents. If there is only 2D texture co-ordinate data, it calculates it in 2D and assumes the 
		/// third texture coordinate, r, is 0 (the same as OpenGL).
		/// </remarks>
		/// <param name="targetSemantic">Which kind of semantic to add to the target buffer. Use Tangent for
		///  basic buffers and TexCoord for when you need more than 3D coords. Note that for TexCoord you must
		///  have 3 spare dimensions in your target buffer - this method does not check that.</param>
		/// <param name="sourceTexCoordSet">Source texture coordinate set (as some meshes can have more than one).</param>
		/// <param name="index">Index of the destination element (e.g. the TexCoord in TexCoord 6).</param>
		/// <param name="storeParityInW">If set to true, instead of generating 3-dimensional tangents, 4-dimensional tangents will be
		///  generated, with the 4th value being the parity of the bi-normal (sometimes called the 'handedness' of the axes).
		///  This is useful for normal mapping since it allows you to use only 2 buffers rather than 3, whilst still being able to 
		///   calculate the bitangent in the vertex program. THIS MEANS YOUR DESTINATION BUFFER MUST HAVE 4D BUFFERS (3D are normally used for texture
		///   coordinates so therefore might not have 4 dimensions available to be used). In triangles which are not
		/// 'handed', i.e. where u tangent and v tangent do not form +ve X with normal, the parity will be -1.</param>
		public unsafe void BuildTangentVectors( VertexElementSemantic targetSemantic,
			int sourceTexCoordSet, int index, bool storeParityInW )
		{
			// Tangents are computed natively from the chosen texture coordinate set and written
			// into the target semantic at the given index.
			OgreInterop.MeshPtrNative.buildTangentVectors( NativeHandle, targetSemantic, sourceTexCoordSet, index,
				false, false, storeParityInW );

			//clear vertex declaration's elementsCache
			foreach( SubMesh subMesh in SubMeshes )
			{
				// Building tangents adds elements to the native declarations, so the cached
				// element list of each submesh's declaration is cleared, whether it uses shared or
				// its own vertex data, and the next read sees the new elements.
				VertexData vertexData = subMesh.UseSharedVertices ? SharedVertexData : subMesh.VertexData;
				vertexData.VertexDeclaration.elementsCache = null;
			}
		}

		[DefaultValue( false )]
		public unsafe bool EdgeList
		{
			// Reports whether the native edge list currently exists; setting true builds it and
			// setting false frees it.
			get { return OgreInterop.MeshPtrNative.isEdgeListBuilt( NativeHandle ); }
			set
			{
				if( value )
					OgreInterop.MeshPtrNative.buildEdgeList( NativeHandle );
				else
					OgreInterop.MeshPtrNative.freeEdgeList( NativeHandle );
			}
		}

		[DefaultValue( "" )]
		public string DataSource
		{
			get { return dataSource; }
			set
			{
				// Setting the same value returns early. Otherwise the first submesh's native name
				// is refreshed; with no submeshes, CreateSubMesh does this later.
				if( dataSource == value )
					return;
				dataSource = value;

				if( SubMeshes.Length != 0 )
					SubMeshes[ 0 ].UpdateNativeName();
			}
		}

		/// <summary>
		/// Returns the raw pointer to the native edge data; the caller has to interpret it.
		/// </summary>
		public unsafe IntPtr _GetEdgeListData()
		{
			return OgreInterop.MeshPtrNative.getEdgeListData( NativeHandle );
		}

		/// <summary>
		/// Returns the last-write time of the real file, or of the archive that contains the file.
		/// Throws when neither is found, and the callers swallow that exception.
		/// </summary>
		static DateTime GetVirtualFileTimeIncludingCheckingInsideArchive( string virtualFile )
		{
			//check file in virtual file system
			string realPath = VirtualFileSystem.GetRealPathByVirtual( virtualFile );
			if( File.Exists( realPath ) )
				return File.GetLastWriteTime( realPath );

			//check archive
			ArchiveManager.FileInfo info = default( ArchiveManager.FileInfo );
			if( ArchiveManager.Instance.GetFileInfo( virtualFile, ref info ) )
				return File.GetLastWriteTime( info.Archive.FileName );

			//exception
			throw new Exception( "MeshManager: GetVirtualFileTimeIncludingCheckingInsideArchive: Internal error." );
		}

		/// <summary>
		/// Returns true when there is no data source or it is missing, and false when no import
		/// configuration, loader or loadable source is available. Otherwise it returns true,
		/// regenerating and reloading first when the data source or the source file is newer than
		/// the mesh file.
		/// </summary>
		internal bool NeedsUpdateFromSource()
		{
			{
				if( string.IsNullOrEmpty( DataSource ) )
					return true;

				if( !VirtualFile.Exists( DataSource ) )
					return true;

				//check resource updates
				bool update = false;
				// Keeps its default value, the earliest possible date, when the mesh file's time
				// cannot be read, so any readable source-file time below counts as newer.
				DateTime meshFileTime = new DateTime();
				try
				{
					meshFileTime = GetVirtualFileTimeIncludingCheckingInsideArchive( Name );
					DateTime fileTime = GetVirtualFileTimeIncludingCheckingInsideArchive( DataSource );
					// Example: mesh written at 10:00 and data source at 10:05 gives update = true,
					// and the source-file check below is skipped.
					if( fileTime > meshFileTime )
						update = true;
				}
				catch { }

				//get config
				ModelImportConfiguration config = ModelImportConfigurationManager.Instance.Load(
					DataSource, true );
				// Without an import configuration there is nothing to regenerate from.
				if( config == null )
					return false;

				//check whether source files exists
				if( !VirtualFile.Exists( config.SourceFile ) )
					return true;

				//check resource and source file updates
				if( !update )
				{
					// Reached only when the data source was not newer. A source file written after
					// the mesh file also triggers regeneration.
					try
					{
						DateTime fileTime = GetVirtualFileTimeIncludingCheckingInsideArchive( config.SourceFile );
						if( fileTime > meshFileTime )
							update = true;
					}
					catch { }
				}

				//update resource files
				if( update )
				{
					string text = string.Format( "Updating model data source \"{0}\".", DataSource );
					// Shown in the visible log during renderer initialization, and logged quietly
					// at other times.
					if( RendererWorld.Instance.InInitialization )
						Log.Info( text );
					else
						Log.InvisibleInfo( text );

					string ext = Path.GetExtension( config.SourceFile );
					// The loader is chosen by the source file's extension, including the dot
					// returned by Path.GetExtension.
					ModelImportLoader loader = MeshManager.Instance.GetModeImportLoaderByExtension( ext );
					if( loader == null )
					{
						Log.Warning( "The model import loader for \"{0}\" file is not available ({1}).",
							ext, config.FileName );
						return false;
					}

					string errorText;
					// On failure the loader returns null and reports the reason through errorText.
					ModelImportSceneSource source = loader.Load( config.SourceFile, out errorText );
					if( source == null )
					{
						Log.Warning( "Unable to load model source \"{0}\" ({1}).", config.SourceFile, errorText );
						return false;
					}

					List<ModelImportConfiguration.CreatedFileItem> createdFiles = new List<ModelImportConfiguration.CreatedFileItem>();
					// Reloads only when file generation reports success. Passing false to
					// ReloadCore prevents that reload from calling back into this method.
					if( config.GenerateFiles( source, false, createdFiles ) )
						ReloadCore( false );
				}
			}

			return true;
		}

		/// <summary>
		/// Resets every cached wrapper and collection, including dataSource, and disposes the
		/// shared vertex data and dependent materials before the native reload. Returns the native
		/// reload result.
		/// </summary>
		internal unsafe bool ReloadCore( bool checkDataSourceFile )
		{
			skeleton = null;
			animations = null;
			animationsReadOnlyCollection = null;
			poses = null;
			posesReadOnlyCollection = null;
			dataSource = "";

			//clear cached unmanaged collections
			{
				if( subMeshes != null )
				{
					foreach( SubMesh subMesh in subMeshes )
						subMesh.ReleaseNative();
					subMeshes = null;
				}
			}

			//dispose shared vertex data
			if( sharedVertexData != null )
			{
				sharedVertexData.Dispose();
				sharedVertexData = null;
			}

			ClearDependentMaterials();

			//load
			bool loadResult;
			{
				{
					IntPtr exception;
					// The native reload reports failure through its return value and passes a
					// message through the exception pointer.
					loadResult = OgreInterop.MeshPtrNative.reload( NativeHandle, out exception );
					{
						string exceptionString = OgreInterop2.NativeBridge.ReadOutString( exception );

						if( !loadResult )
						{
							// A failed reload with no message still logs readable text.
							if( exceptionString == null )
								exceptionString = "Unknown exception";

							Log.Warning( "Mesh: Unable to reload mesh \"{0}\" ({1}).", Name, exceptionString );
						}

						// Wrappers are rebuilt even after a failed reload, so SubMeshes reflects
						// whatever the native mesh now holds.
						InitCollections();

						// The skeleton name is fixed up right after loading, before Skeleton can
						// lazily load the skeleton by that name.
						OnAfterEventPassed();

						// The source check runs only when requested and only when the virtual file
						// system is not deployed.
						if( checkDataSourceFile && !VirtualFileSystem.Deployed )
							NeedsUpdateFromSource();

						return loadResult;
					}
				}
			}
		}

		public bool Reload()
		{
			// The public reload always includes the data-source check.
			return ReloadCore( true );
		}

		public bool Save( string realFileName )
		{
			return MeshManager.Instance.SaveToFile( this, realFileName );
		}

		[Browsable( false )]
		public unsafe Bounds Bounds
		{
			get
			{
				Vec3 min, max;
				// The native mesh fills the corner points, which are wrapped as Bounds.
				OgreInterop.MeshPtrNative.getBounds( NativeHandle, out min, out max );
				return new Bounds( min, max );
			}
		}

		[Browsable( false )]
		public unsafe float BoundingSphereRadius
		{
			get { return OgreInterop.MeshPtrNative.getBoundingSphereRadius( NativeHandle ); }
		}

		/// <summary>
		/// First finds whether any submesh uses the shared vertices, then adds up vertex and index
		/// counts to presize the lists. Non-null lists passed in are reused: they are cleared and
		/// their capacity is raised but never reduced.
		/// </summary>
		public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals,
			ref List<Vec2> texCoords0, ref List<int> indices )
		{
			bool hasSharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.UseSharedVertices )
						hasSharedData = true;
				}
			}

			int num = 0;
			int indexNum = 0;
			{
				if( hasSharedData )
					num += SharedVertexData.VertexCount;
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( !subMesh.UseSharedVertices )
						num += subMesh.VertexData.VertexCount;

					indexNum += subMesh.IndexData.IndexCount;
				}

				if( positions == null )
					positions = new List<Vec3>( num );
				positions.Clear();
				if( positions.Capacity < num )
					positions.Capacity = num;

				if( normals == null )
					normals = new List<Vec3>( num );
				normals.Clear();
				if( normals.Capacity < num )
					normals.Capacity = num;

				if( texCoords0 == null )
					texCoords0 = new List<Vec2>( num );
				texCoords0.Clear();
				if( texCoords0.Capacity < num )
					texCoords0.Capacity = num;

				if( indices == null )
					indices = new List<int>( indexNum );
				indices.Clear();
				if( indices.Capacity < indexNum )
					indices.Capacity = indexNum;

				// Shared vertices come first at offset 0, so indices of submeshes that use them
				// are appended unchanged. Other submeshes are rebased by the number of positions
				// already collected: with 10 shared vertices, index 2 of a submesh with its own
				// vertices becomes 12.
				if( hasSharedData )
					SharedVertexData.FillGeometryLists( positions, normals, texCoords0 );

				foreach( SubMesh subMesh in SubMeshes )
				{
					if( !subMesh.UseSharedVertices )
					{
						int startIndex = positions.Count;
						subMesh.VertexData.FillGeometryLists( positions, normals, texCoords0 );
						subMesh.IndexData.AppendIndices( indices, startIndex );
					}
					else
						subMesh.IndexData.AppendIndices( indices, 0 );
				}
			}
		}

		/// <summary>
		/// Same flattening as the overload above, with null passed to skip texture coordinates.
		/// </summary>
		public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals,
			ref List<int> indices )
		{
			bool hasSharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.UseSharedVertices )
						hasSharedData = true;
				}
			}

			int num = 0;
			int indexNum = 0;
			{
				if( hasSharedData )
					num += SharedVertexData.VertexCount;
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( !subMesh.UseSharedVertices )
						num += subMesh.VertexData.VertexCount;

					indexNum += subMesh.IndexData.IndexCount;
				}

				if( positions == null )
					positions = new List<Vec3>( num );
				positions.Clear();
				if( positions.Capacity < num )
					positions.Capacity = num;

				if( normals == null )
					normals = new List<Vec3>( num );
				normals.Clear();
				if( normals.Capacity < num )
					normals.Capacity = num;

				if( indices == null )
					indices = new List<int>( indexNum );
				indices.Clear();
				if( indices.Capacity < indexNum )
					indices.Capacity = indexNum;

				if( hasSharedData )
					SharedVertexData.FillGeometryLists( positions, normals, null );

				foreach( SubMesh subMesh in SubMeshes )
				{
					if( !subMesh.UseSharedVertices )
					{
						int startIndex = positions.Count;
						subMesh.VertexData.FillGeometryLists( positions, normals, null );
						subMesh.IndexData.AppendIndices( indices, startIndex );
					}
					else
						subMesh.IndexData.AppendIndices( indices, 0 );
				}
			}
		}

		/// <summary>
		/// With the flag set, submeshes whose AllowCollision is false are skipped in all three
		/// passes. Shared vertices are included only if a kept submesh uses them, and skipped
		/// submeshes add neither vertices nor indices, so offsets stay consistent.
		/// </summary>
		public void GetSomeGeometry( ref List<Vec3> positions, ref List<int> indices,
			bool ignoreSubMeshesWithDisabledCollision )
		{
			bool hasSharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( ignoreSubMeshesWithDisabledCollision && !subMesh.AllowCollision )
						continue;
					if( subMesh.UseSharedVertices )
						hasSharedData = true;
				}
			}

			int num = 0;
			int indexNum = 0;
			{
				if( hasSharedData )
					num += SharedVertexData.VertexCount;
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( ignoreSubMeshesWithDisabledCollision && !subMesh.AllowCollision )
						continue;

					if( !subMesh.UseSharedVertices )
						num += subMesh.VertexData.VertexCount;

					indexNum += subMesh.IndexData.IndexCount;
				}

				if( positions == null )
					positions = new List<Vec3>( num );
				positions.Clear();
				if( positions.Capacity < num )
					positions.Capacity = num;

				if( indices == null )
					indices = new List<int>( indexNum );
				indices.Clear();
				if( indices.Capacity < indexNum )
					indices.Capacity = indexNum;

				if( hasSharedData )
					SharedVertexData.FillGeometryLists( positions, null, null );

				foreach( SubMesh subMesh in SubMeshes )
				{
					if( ignoreSubMeshesWithDisabledCollision && !subMesh.AllowCollision )
						continue;
					if( !subMesh.UseSharedVertices )
					{
						int startIndex = positions.Count;
						subMesh.VertexData.FillGeometryLists( positions, null, null );
						subMesh.IndexData.AppendIndices( indices, startIndex );
					}
					else
						subMesh.IndexData.AppendIndices( indices, 0 );
				}
			}
		}

		public void GetSomeGeometry( ref List<Vec3> positions, ref List<int> indices )
		{
			// Includes every submesh, collision flag or not.
			GetSomeGeometry( ref positions, ref indices, false );
		}

		/// <summary>
		/// Writes into exact-size arrays at explicit offsets. startIndex is the next free vertex
		/// slot, startIndex2 the next free index slot, and startIndex3 the current submesh's first
		/// vertex, which its indices are rebased by. Example: 10 shared vertices, submesh A with 4
		/// own vertices and 6 indices, then submesh B on shared vertices with 3 indices: A fills
		/// vertices 10 to 13 and indices 0 to 5 offset by 10, and B fills indices 6 to 8 with no
		/// offset.
		/// </summary>
		public void GetSomeGeometry( out Vec3[] positions, out Vec3[] normals,
			out Vec2[] texCoords0, out int[] indices )
		{
			bool hasSharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.UseSharedVertices )
						hasSharedData = true;
				}
			}

			int num = 0;
			int indexNum = 0;
			{
				if( hasSharedData )
					num += SharedVertexData.VertexCount;
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( !subMesh.UseSharedVertices )
						num += subMesh.VertexData.VertexCount;

					indexNum += subMesh.IndexData.IndexCount;
				}

				positions = new Vec3[ num ];
				normals = new Vec3[ num ];
				texCoords0 = new Vec2[ num ];
				indices = new int[ indexNum ];

				{
					int startIndex = 0;
					int startIndex2 = 0;

					if( hasSharedData )
					{
						SharedVertexData.FillGeometryArrays( positions, normals, texCoords0, startIndex );
						// Moving past the shared block makes the first submesh with its own
						// vertices start right after it.
						startIndex += SharedVertexData.VertexCount;
					}

					foreach( SubMesh subMesh in SubMeshes )
					{
						if( !subMesh.UseSharedVertices )
						{
							int startIndex3 = startIndex;

							subMesh.VertexData.FillGeometryArrays( positions, normals, texCoords0, startIndex );
							startIndex += subMesh.VertexData.VertexCount;

							subMesh.IndexData.FillIndices( indices, startIndex2, startIndex3 );
							startIndex2 += subMesh.IndexData.IndexCount;
						}
						else
						{
							subMesh.IndexData.FillIndices( indices, startIndex2, 0 );
							startIndex2 += subMesh.IndexData.IndexCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same offset bookkeeping as the overload above, without texture coordinates.
		/// </summary>
		public void GetSomeGeometry( out Vec3[] positions, out Vec3[] normals, out int[] indices )
		{
			bool hasSharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.UseSharedVertices )
						hasSharedData = true;
				}
			}

			int num = 0;
			int indexNum = 0;
			{
				if( hasSharedData )
					num += SharedVertexData.VertexCount;
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( !subMesh.UseSharedVertices )
						num += subMesh.VertexData.VertexCount;

					indexNum += subMesh.IndexData.IndexCount;
				}

				positions = new Vec3[ num ];
				normals = new Vec3[ num ];
				indices = new int[ indexNum ];

				{
					int startIndex = 0;
					int startIndex2 = 0;

					if( hasSharedData )
					{
						SharedVertexData.FillGeometryArrays( positions, normals, null, startIndex );
						startIndex += SharedVertexData.VertexCount;
					}

					foreach( SubMesh subMesh in SubMeshes )
					{
						if( !subMesh.UseSharedVertices )
						{
							int startIndex3 = startIndex;

							subMesh.VertexData.FillGeometryArrays( positions, normals, null, startIndex );
							startIndex += subMesh.VertexData.VertexCount;

							subMesh.IndexData.FillIndices( indices, startIndex2, startIndex3 );
							startIndex2 += subMesh.IndexData.IndexCount;
						}
						else
						{
							subMesh.IndexData.FillIndices( indices, startIndex2, 0 );
							startIndex2 += subMesh.IndexData.IndexCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same offset bookkeeping, positions and indices only.
		/// </summary>
		public void GetSomeGeometry( out Vec3[] positions, out int[] indices )
		{
			bool hasSharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( subMesh.UseSharedVertices )
						hasSharedData = true;
				}
			}

			int num = 0;
			int indexNum = 0;
			{
				if( hasSharedData )
					num += SharedVertexData.VertexCount;
				foreach( SubMesh subMesh in SubMeshes )
				{
					if( !subMesh.UseSharedVertices )
						num += subMesh.VertexData.VertexCount;

					indexNum += subMesh.IndexData.IndexCount;
				}

				positions = new Vec3[ num ];
				indices = new int[ indexNum ];

				{
					int startIndex = 0;
					int startIndex2 = 0;

					if( hasSharedData )
					{
						SharedVertexData.FillGeometryArrays( positions, null, null, startIndex );
						startIndex += SharedVertexData.VertexCount;
					}

					foreach( SubMesh subMesh in SubMeshes )
					{
						if( !subMesh.UseSharedVertices )
						{
							int startIndex3 = startIndex;

							subMesh.VertexData.FillGeometryArrays( positions, null, null, startIndex );
							startIndex += subMesh.VertexData.VertexCount;

							subMesh.IndexData.FillIndices( indices, startIndex2, startIndex3 );
							startIndex2 += subMesh.IndexData.IndexCount;
						}
						else
						{
							subMesh.IndexData.FillIndices( indices, startIndex2, 0 );
							startIndex2 += subMesh.IndexData.IndexCount;
						}
					}
				}
			}
		}

		/// <summary>
		/// Get bone assignments.
		/// </summary>
		/// <returns>Array of arrays of bone assignments for each vertex.</returns>
		public unsafe BoneAssignmentItem[][] GetSharedDataBoneAssignments()
		{
			IntPtr pointer;
			int count;
			// The native side returns a buffer of count records, one per shared vertex, which is
			// freed after copying.
			OgreInterop.MeshPtrNative.getSharedDataBoneAssignments( NativeHandle, out pointer, out count );

			BoneAssignmentItem[][] result = new BoneAssignmentItem[ count ][];

			// Walks the buffer with a typed pointer, advancing by one record each time through the
			// loop.
			BoneAssignment* assignment = ( BoneAssignment* )pointer.ToPointer();
			for( int n = 0; n < count; n++ )
			{
				BoneAssignmentItem[] assign = new BoneAssignmentItem[ assignment->count ];

				// Copies the first count bone and weight pairs in field order, and uses the record
				// position n as the vertex index.
				switch( assignment->count )
				{
				case 1:
					assign[ 0 ] = new BoneAssignmentItem( n, assignment->boneIndex0, assignment->weight0 );
					break;

				case 2:
					assign[ 0 ] = new BoneAssignmentItem( n, assignment->boneIndex0, assignment->weight0 );
					assign[ 1 ] = new BoneAssignmentItem( n, assignment->boneIndex1, assignment->weight1 );
					break;

				case 3:
					assign[ 0 ] = new BoneAssignmentItem( n, assignment->boneIndex0, assignment->weight0 );
					assign[ 1 ] = new BoneAssignmentItem( n, assignment->boneIndex1, assignment->weight1 );
					assign[ 2 ] = new BoneAssignmentItem( n, assignment->boneIndex2, assignment->weight2 );
					break;

				case 4:
					assign[ 0 ] = new BoneAssignmentItem( n, assignment->boneIndex0, assignment->weight0 );
					assign[ 1 ] = new BoneAssignmentItem( n, assignment->boneIndex1, assignment->weight1 );
					assign[ 2 ] = new BoneAssignmentItem( n, assignment->boneIndex2, assignment->weight2 );
					assign[ 3 ] = new BoneAssignmentItem( n, assignment->boneIndex3, assignment->weight3 );
					break;
				}

				result[ n ] = assign;
				assignment++;
			}

			// Every record has been copied into managed items, so the native buffer is no longer
			// read after this.
			NativeUtils.Free( pointer );

			return result;
		}

		/// <summary>
		/// Immutable vertex, bone and weight triple produced by GetSharedDataBoneAssignments.
		/// </summary>
		public struct BoneAssignmentItem
		{
			int vertexIndex;
			int boneIndex;
			float weight;

			public BoneAssignmentItem( int vertexIndex, int boneIndex, float weight )
			{
				this.vertexIndex = vertexIndex;
				this.boneIndex = boneIndex;
				this.weight = weight;
			}

			public int VertexIndex
			{
				get { return vertexIndex; }
			}

			public int BoneIndex
			{
				get { return boneIndex; }
			}

			public float Weight
			{
				get { return weight; }
			}
		}

		/////////////////////////////////////////

		//LOD

		public unsafe bool IsLodManual()
		{
			return OgreInterop.MeshPtrNative.isLodManual( NativeHandle );
		}

		public unsafe LodUsage[] GetLodLevels()
		{
			// Each LodUsage only stores this mesh and a level index and reads values from the
			// native mesh when asked.
			int num = OgreInterop.MeshPtrNative.getNumLodLevels( NativeHandle );
			LodUsage[] result = new LodUsage[ num ];
			for( int n = 0; n < num; n++ )
				result[ n ] = new LodUsage( this, n );
			return result;
		}

		public unsafe void GenerateLodLevels( float[] lodDistances,
			ProgressiveMeshVertexReductionQuota reductionMethod, float reductionValue )
		{
			// Pins the managed array so native code can read it; its length is passed separately.
			fixed( float* lodDistancesPtr = lodDistances )
			{
				OgreInterop.MeshPtrNative.generateLodLevels( NativeHandle, lodDistancesPtr,
					lodDistances.Length, reductionMethod, reductionValue );
			}
		}

		public unsafe void CreateManualLodLevel( float fromDepth, string meshName )
		{
			OgreInterop.MeshPtrNative.createManualLodLevel( NativeHandle, fromDepth, meshName );
		}

		public unsafe void RemoveLodLevels()
		{
			OgreInterop.MeshPtrNative.removeLodLevels( NativeHandle );
		}

		/// <summary>
		/// Gets indices count for the specified LoD.
		/// </summary>
		/// <param name="lodIndex">The needed LoD index.</param>
		/// <returns>The indices count.</returns>
		public unsafe int GetIndicesCount( int lodIndex )
		{
			// Level 0 and any out-of-range index, negative or too large, fall back to the sum of
			// the full index data of all submeshes, skipping submeshes whose IndexData is null.
			LodUsage[] lodLevels = GetLodLevels();

			//zero LOD
			if( lodIndex <= 0 || lodIndex >= lodLevels.Length )
			{
				int indices = 0;
				foreach( SubMesh subMesh in SubMeshes )
					if( subMesh.IndexData != null )
						indices += subMesh.IndexData.IndexCount;
				return indices;
			}

			LodUsage lod = lodLevels[ lodIndex ];

			//manual
			if( IsLodManual() )
			{
				//external mesh specified
				if( lodIndex != 0 )
				{
					// Manual levels name another mesh, which is loaded and counted at its own
					// level 0. A mesh that cannot be loaded counts as 0.
					Mesh mesh = MeshManager.Instance.Load( lod.ManualName );
					if( mesh == null )
						return 0;
					return mesh.GetIndicesCount( 0 );
				}

				//zero LOD
				int indices = 0;
				foreach( SubMesh subMesh in SubMeshes )
					if( subMesh.IndexData != null )
						indices += subMesh.IndexData.IndexCount;
				return indices;
			}

			//generated
			{
				// For generated levels, the native face list for level n sits at item n - 1, so
				// lodIndex 2 reads item 1. Submeshes without that item contribute their full index
				// count.
				int indices = 0;
				foreach( SubMesh subMesh in SubMeshes )
				{
					//Ogre use detailLevels[ index - 1 ]
					if( lodIndex > 0 && lodIndex - 1 < OgreInterop.SubMeshInterop.getLodFaceList_size( subMesh.nativeHandle ) )
					{
						OgreInterop.IndexDataInterop* lodData = ( OgreInterop.IndexDataInterop* )OgreInterop.SubMeshInterop.getLodFaceList_item( subMesh.nativeHandle, lodIndex - 1 );
						if( lodData != null )
							indices += OgreInterop.IndexDataInterop.getIndexCount( lodData );
					}
					else
					{
						IndexData indexData = subMesh.IndexData;
						if( indexData != null )
							indices += indexData.IndexCount;
					}
				}
				return indices;
			}
		}

		/// <summary>
		/// Holds only a mesh and a level index; every property reads the native mesh on access, so
		/// values follow later changes to the mesh.
		/// </summary>
		public struct LodUsage
		{
			Mesh mesh;
			int lodIndex;

			//

			internal LodUsage( Mesh mesh, int lodIndex )
			{
				this.mesh = mesh;
				this.lodIndex = lodIndex;
			}

			public unsafe float FromDepth
			{
				get { return OgreInterop.MeshPtrNative.getLodLevel_getUserValue( mesh.NativeHandle, lodIndex ); }
			}

			public unsafe string ManualName
			{
				get { return OgreInterop2.NativeBridge.ReadOutString( OgreInterop.MeshPtrNative.getLodLevel_manualName( mesh.NativeHandle, lodIndex ) ); }
			}
		}

		/// <summary>
		/// Read field by field through a pointer over the native buffer, so the field order and
		/// types determine how each record is interpreted: a count followed by four bone and weight
		/// pairs.
		/// </summary>
		internal struct BoneAssignment
		{
			public int count;
			public int boneIndex0;
			public float weight0;
			public int boneIndex1;
			public float weight1;
			public int boneIndex2;
			public float weight2;
			public int boneIndex3;
			public float weight3;
		}

		/////////////////////////////////////////

		public unsafe void SetBoundsAndRadius( Bounds bounds, float radius )
		{
			Vec3 min = bounds.Minimum;
			Vec3 max = bounds.Maximum;
			// Copies are passed by reference because the native setter takes the corner points by
			// reference.
			OgreInterop.MeshPtrNative.setBoundsAndRadius( NativeHandle, ref min, ref max, radius );
		}

		[Browsable( false )]
		public unsafe HardwareBuffer.Usage VertexBufferUsage
		{
			get { return OgreInterop.MeshPtrNative.getVertexBufferUsage( NativeHandle ); }
		}

		[Browsable( false )]
		public unsafe HardwareBuffer.Usage IndexBufferUsage
		{
			get { return OgreInterop.MeshPtrNative.getIndexBufferUsage( NativeHandle ); }
		}

		public unsafe Skeleton Skeleton
		{
			get
			{
				// Loaded through SkeletonManager on first access, and only when the native mesh
				// reports that it has a skeleton. The SkeletonName setter and ReloadCore clear the
				// cache.
				if( skeleton == null && OgreInterop.MeshPtrNative.hasSkeleton( NativeHandle ) )
					skeleton = SkeletonManager.Instance.Load( SkeletonName );
				return skeleton;
			}
		}

		/////////////////////////////////////////

		[Browsable( false )]
		public unsafe ICollection<Animation> Animations
		{
			get
			{
				// When the native mesh has no animations, nothing is cached, the shared empty
				// array is returned, and the query repeats on the next access.
				if( animations == null )
				{
					int num = OgreInterop.MeshPtrNative.getNumAnimations( NativeHandle );
					if( num != 0 )
					{
						animations = new List<Animation>( num );
						for( int n = 0; n < num; n++ )
						{
							OgreNative.Misc.AnimationNative* animationPointer = ( OgreNative.Misc.AnimationNative* )OgreInterop.MeshPtrNative.getAnimation( NativeHandle, n );
							Animation animation = new Animation( animationPointer );
							animations.Add( animation );
						}
						// The read-only view wraps the live list, so later changes to the list
						// show through it.
						animationsReadOnlyCollection = new ReadOnlyCollection<Animation>( animations );
					}
				}
				if( animationsReadOnlyCollection == null )
					return emptyAnimationCollection;
				return animationsReadOnlyCollection;
			}
		}

		public Animation GetAnimation( string name )
		{
			foreach( Animation animation in Animations )
			{
				// Linear search that returns the first animation with an equal name, or null.
				if( animation.Name == name )
					return animation;
			}
			return null;
		}

		public unsafe Animation CreateAnimation( string name, float length )
		{
			// A duplicate name is reported through the fatal log.
			if( GetAnimation( name ) != null )
				Log.Fatal( "Mesh: CreateAnimation: Animation \"{0}\" already exists.", name );

			OgreNative.Misc.AnimationNative* animationPointer = ( OgreNative.Misc.AnimationNative* )OgreInterop.MeshPtrNative.createAnimation( NativeHandle, name, length );
			Animation animation = new Animation( animationPointer );
			if( animations == null )
			{
				animations = new List<Animation>();
				animationsReadOnlyCollection = new ReadOnlyCollection<Animation>( animations );
			}
			animations.Add( animation );
			return animation;
		}

		/////////////////////////////////////////

		[Browsable( false )]
		public unsafe ICollection<Pose> Poses
		{
			get
			{
				if( poses == null )
				{
					// Same lazy pattern as Animations: an empty native set leaves the cache null.
					int num = ( int )OgreInterop.MeshPtrNative.getPoseCount( NativeHandle );
					if( num != 0 )
					{
						poses = new List<Pose>( num );
						for( ushort n = 0; n < num; n++ )
						{
							OgreInterop2.PoseNative* posePointer = ( OgreInterop2.PoseNative* )OgreInterop.MeshPtrNative.getPose( NativeHandle, n );
							Pose pose = new Pose( posePointer );
							poses.Add( pose );
						}
						posesReadOnlyCollection = new ReadOnlyCollection<Pose>( poses );
					}
				}
				if( posesReadOnlyCollection == null )
					return emptyPoseCollection;
				return posesReadOnlyCollection;
			}
		}

		public Pose GetPose( string name )
		{
			foreach( Pose pose in Poses )
			{
				// Returns the first pose with an equal name, or null.
				if( pose.Name == name )
					return pose;
			}
			return null;
		}

		public unsafe Pose CreatePose( ushort target, string name )
		{
			// A duplicate pose name is reported through the fatal log.
			if( GetPose( name ) != null )
				Log.Fatal( "Mesh: CreatePose: Pose \"{0}\" already exists.", name );

			OgreInterop2.PoseNative* posePointer = ( OgreInterop2.PoseNative* )OgreInterop.MeshPtrNative.createPose( NativeHandle, target, name );
			Pose animation = new Pose( posePointer );
			if( poses == null )
			{
				poses = new List<Pose>();
				posesReadOnlyCollection = new ReadOnlyCollection<Pose>( poses );
			}
			poses.Add( animation );
			return animation;
		}

		/////////////////////////////////////////

		public unsafe void RemoveAnimation( string name )
		{
			// A missing name logs a warning and changes nothing. Otherwise the wrapper is removed
			// from the managed cache, then the animation is removed natively by name.
			Animation animation = GetAnimation( name );
			if( animation == null )
			{
				Log.Warning( "Mesh: RemoveAnimation: Animation \"{0}\" not exists.", name );
				return;
			}

			animations.Remove( animation );
			OgreInterop.MeshPtrNative.removeAnimation( NativeHandle, animation.Name );
		}

		public unsafe void PrepareForShadowVolume()
		{
			// Passes straight through to the native mesh, which prepares it for shadow volumes.
			OgreInterop.MeshPtrNative.prepareForShadowVolume( NativeHandle );
		}

		/////////////////////////////////////////

		internal unsafe void OnAfterEventPassed()
		{
			//check and patch the skeleton name. Update search path is not able to fix the path and must do it ourselves. 
			string skeletonName = OgreInterop2.NativeBridge.ReadOutString( OgreInterop.MeshPtrNative.getSkeletonName( NativeHandle ) );
			// An empty name means the mesh has no skeleton, so nothing is patched.
			if( skeletonName != "" )
			{
				skeletonName = PathUtils.NormalizeSlashes( skeletonName );

				// Tries the name relative to the mesh's folder, then only its file name in that
				// folder. For mesh "Models/Box/box.mesh" and skeleton "exp/box.skeleton", it tries
				// "Models/Box/exp/box.skeleton", then "Models/Box/box.skeleton". The native name
				// changes only if one of these exists.
				if( !VirtualFile.Exists( skeletonName ) )
				{
					string mshName = Name;
					skeletonName = Path.GetDirectoryName( mshName ) + "/" + skeletonName;
					if( VirtualFile.Exists( skeletonName ) )
						OgreInterop.MeshPtrNative.setSkeletonName( NativeHandle, skeletonName );
					else
					{
						skeletonName = Path.GetDirectoryName( mshName ) + "/" + Path.GetFileName( skeletonName );
						if( VirtualFile.Exists( skeletonName ) )
							OgreInterop.MeshPtrNative.setSkeletonName( NativeHandle, skeletonName );
					}
				}
			}
		}

		public unsafe string SkeletonName
		{
			get { return OgreInterop2.NativeBridge.ReadOutString( OgreInterop.MeshPtrNative.getSkeletonName( NativeHandle ) ); }
			// Setting the same name does nothing. Otherwise the cached skeleton and animation
			// wrappers are dropped so that the next access rebuilds them from the new skeleton.
			set
			{
				if( SkeletonName == value )
					return;
				OgreInterop.MeshPtrNative.setSkeletonName( NativeHandle, value );
				skeleton = null;
				animations = null;
				animationsReadOnlyCollection = null;
			}
		}

		public IList<HighLevelMaterial> DependentMaterials
		{
			get
			{
				// Returns the shared empty array when nothing is attached; otherwise returns the
				// live list.
				if( dependentMaterials == null )
					return emptyDependentMaterialsCollection;
				return dependentMaterials;
			}
		}

		public void AttachDependentMaterial( HighLevelMaterial material )
		{
			if( dependentMaterials == null )
				dependentMaterials = new List<HighLevelMaterial>();
			// Attaching the same material twice keeps a single entry.
			if( !dependentMaterials.Contains( material ) )
				dependentMaterials.Add( material );
		}

		public void DetachDependentMaterial( HighLevelMaterial material )
		{
			// Only removes the material from the list and does not dispose it.
			if( dependentMaterials != null )
				dependentMaterials.Remove( material );
		}

		public void DetachAllDependentMaterials()
		{
			// Empties the list without disposing materials, unlike ClearDependentMaterials.
			if( dependentMaterials != null )
				dependentMaterials.Clear();
		}

		void ClearDependentMaterials()
		{
			if( dependentMaterials != null )
			{
				// Disposes each owned material and then drops the list; Dispose and ReloadCore
				// call this.
				foreach( HighLevelMaterial material in dependentMaterials )
				{
					material.Dispose();
				}
				dependentMaterials = null;
			}
		}
	}
}
