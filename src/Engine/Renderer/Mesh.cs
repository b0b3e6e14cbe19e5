/*
 * Wraps a native mesh pointer in a managed object that caches wrappers for its submeshes, shared
 * vertex data, animations, poses and skeleton. Most wrappers are created lazily from native calls
 * and are dropped on Reload or Dispose. Geometry extraction walks the shared vertex data first and
 * then each submesh's own vertex data, rebasing submesh indices so the result is one flat vertex
 * list and one flat index list. Before reloading, the mesh compares the file times of itself, its
 * DataSource import configuration and that configuration's source model, and regenerates files
 * through a model import loader when a source is newer. Changes to DataSource and custom data
 * notify the first submesh through ChangeMaterial, and Dispose releases dependent materials,
 * submeshes, shared vertex data and finally the native mesh.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing.Design;
using Engine.MathEx;
using Engine.Utils;
using Engine.FileSystem;
using Engine.FileSystem.Archives;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a mesh built from native geometry data.
	/// </summary>
	/// <remarks>
	/// A mesh is composed of <see cref="SubMesh"/> objects, which may use the mesh's shared vertex data
	/// or their own vertex data.
	/// </remarks>
	[LogicSystemBrowsable( true )]
    public sealed class Mesh
	{

		#region Fields

		/// <summary>
		/// Owned native mesh that every native call receives; Dispose deletes it and sets it to
		/// null, so later Dispose calls do nothing.
		/// </summary>
		internal unsafe NativeMesh* nativePointer;

		/// <summary>
		/// Wrappers are kept in native submesh order, so a wrapper's array index equals the index
		/// passed to NativeMesh.getSubMesh. Dispose sets this to null and Reload rebuilds it.
		/// </summary>
		SubMesh[] subMeshes;
		/// <summary>
		/// Created lazily by the SharedVertexData getter and disposed by Dispose, by Reload, or by
		/// the setter when it is replaced.
		/// </summary>
		VertexData sharedVertexData;
		internal bool loadedFromFile;

		/// <summary>
		/// Cached by the Skeleton getter; cleared by Reload and by the SkeletonName setter, so the
		/// next access loads it again.
		/// </summary>
		Skeleton skeleton;
		/// <summary>
		/// Filled lazily from native by the Animations getter. The read-only wrapper below views
		/// this same list, so additions in CreateAnimation and removals in RemoveAnimation show
		/// through it.
		/// </summary>
		List<Animation> animations;
		ReadOnlyCollection<Animation> animationsReadOnlyCollection;
		List<Pose> poses;
		ReadOnlyCollection<Pose> posesReadOnlyCollection;
		/// <summary>
		/// Shared empty results that are returned instead of null when there are no animations or
		/// poses.
		/// </summary>
		static Animation[] emptyAnimations = new Animation[ 0 ];
		static Pose[] emptyPoses = new Pose[ 0 ];

		/// <summary>
		/// Virtual path of the model import configuration. An empty value means there is no import
		/// source, which disables the update checks; Reload resets it to empty.
		/// </summary>
		string dataSource = "";
		/// <summary>
		/// Created on the first attach; both null and empty read as emptyDependentMaterials.
		/// </summary>
		List<HighLevelMaterial> dependentMaterials;
		static HighLevelMaterial[] emptyDependentMaterials = new HighLevelMaterial[ 0 ];

		//accessed from outside this class
		internal bool dontNotifyMaterial;

		/// <summary>
		/// Created on the first SetCustomData together with its read-only view, so the two are
		/// either both null or both set.
		/// </summary>
		Dictionary<string, string> customData;
		ReadOnlyICollection<KeyValuePair<string, string>> customDataReadOnlyICollection;
		static Dictionary<string, string> emptyCustomData = new Dictionary<string, string>();

		#endregion

		#region Constructor

		/// <summary>
		/// Takes ownership of the native mesh and wraps its existing submeshes at once, so
		/// SubMeshes is not null after construction.
		/// </summary>
		internal unsafe Mesh( NativeMesh* A )
		{
			this.nativePointer = A;

			CreateSubMeshesFromNative();
		}

		/// <summary>
		/// Replaces subMeshes with a fresh wrapper array holding one wrapper per native submesh;
		/// zero native submeshes gives an empty array, not null.
		/// </summary>
		unsafe void CreateSubMeshesFromNative()
		{
			//Generate the Submesh wrappers from the native pointers
			int count = (int)NativeMesh.getNumSubMeshes( nativePointer );
			{
				subMeshes = new SubMesh[ count ];
				for( int i = 0; i < count; i++ )
				{
					NativeSubMesh* natPtr = (NativeSubMesh*)NativeMesh.getSubMesh( nativePointer, i );
					SubMesh subMesh = new SubMesh( natPtr, this, i );
					subMeshes[ i ] = subMesh;
				}
			}
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Releases the resources used by this object.
		/// </summary>
		public unsafe void Dispose()
		{
			// A null pointer means the mesh was already disposed, so the teardown runs only once.
			// The order is: dependent materials, manager notification, submesh wrappers, shared
			// vertex data, then the native mesh itself.
			if( nativePointer != null )
			{
				DisposeDependentMaterials();

				// Reports through Log.Fatal when the renderer has already shut down.
				if( RendererWorld.Instance == null )
				{
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );
				}

				// The manager is told before any wrapper is released, while the mesh is still
				// whole.
				MeshManager.Instance.NotifyResourceDisposing( this );

				if( subMeshes != null )
				{
					foreach( SubMesh m in subMeshes )
						m.Dispose();
					subMeshes = null;
				}
				if( sharedVertexData != null )
				{
					sharedVertexData.Dispose();
					sharedVertexData = null;
				}

				// Native deletion comes last, after every wrapper built on its data has been
				// disposed.
				NativeMesh.Delete( nativePointer );
				nativePointer = null;

			}
			GC.SuppressFinalize( this );
		}
		#endregion

		#region Attributes

		/// <summary>
		/// Gets this mesh's name.
		/// </summary>
		public unsafe string Name
		{
			// Read from native on every access; nothing is cached.
			get
			{
				IntPtr ptr = NativeMesh.getName( nativePointer );
				return NativeUtils.GetString( ptr );
			}
		}

		/// <summary>
		/// Gets an array of submeshes which comprise this mesh.
		/// </summary>
        [TypeConverter( typeof( CollectionTypeConverter ) )]
		public SubMesh[] SubMeshes
		{
			// Null after Dispose; otherwise holds one entry per native submesh.
			get { return subMeshes; }
		}

		/// <summary>
		/// Creates a native submesh, wraps it at the next index with a new empty VertexData, and
		/// grows subMeshes by one, copying the old entries. Example: with 2 submeshes the new one
		/// gets index 2 and the array becomes length 3.
		/// </summary>
		public unsafe SubMesh CreateSubMesh()
		{
			int index = SubMeshes.Length;

			NativeSubMesh* natPtr = (NativeSubMesh*)NativeMesh.createSubMesh( nativePointer );
			SubMesh subMesh = new SubMesh( natPtr, this, index );

			subMesh.VertexData = new VertexData();

			SubMesh[] oldSubMeshes = subMeshes;
			subMeshes = new SubMesh[ oldSubMeshes.Length + 1 ];
			for( int n = 0; n < oldSubMeshes.Length; n++ )
				subMeshes[ n ] = oldSubMeshes[ n ];
			// After the wrapper is stored, the first submesh of a mesh that has a DataSource gets
			// ChangeMaterial. The DataSource setter only notifies SubMeshes[0], and it found none
			// if the source was set earlier.
			subMeshes[ index ] = subMesh;

			//ensure ChangeMaterial is called
			if( subMeshes.Length == 1 && !string.IsNullOrEmpty( DataSource ) )
				subMesh.ChangeMaterial();

			return subMesh;
		}

		/// <summary>
		/// Gets the <see cref="VertexData"/> associated with this mesh if any.
		/// </summary>
		/// <remarks>
		/// Not all meshes use shared vertex data, so this could return null.
		/// </remarks>
		[Browsable( false )]
		public unsafe VertexData SharedVertexData
		{
			// Wraps the native shared data on first access and caches it. Returns null while the
			// native mesh has none, and asks native again on each access until some appears.
			get
			{
				if( sharedVertexData == null )
				{
					NativeVertexData* d = (NativeVertexData*)NativeMesh.getSharedVertexData( nativePointer );
					if( (IntPtr)d != IntPtr.Zero )
					{
						sharedVertexData = new VertexData( d, false );
					}
				}
				return sharedVertexData;
			}
			// Reads through the getter, so a native buffer not yet wrapped is wrapped and then
			// disposed too. Then it installs value and hands its native pointer to the mesh; value
			// must not be null because its fields are read here.
			set
			{
				if( SharedVertexData != null )
				{
					sharedVertexData.Dispose();
					sharedVertexData = null;
				}

				sharedVertexData = value;
				sharedVertexData.deleteLater = false;
				NativeMesh.setSharedVertexData( nativePointer, sharedVertexData.nativePointer );
			}
		}

		/// <summary>
		/// Forwards to native with two further flags fixed to false; only storeParityInW is passed
		/// through from the caller.
		/// </summary>
		public unsafe void BuildTangentVectors( VertexElementSemantic targetSemantic, int sourceTexCoordSet, int index, bool storeParityInW )
		{
			NativeMesh.buildTangentVectors( nativePointer, targetSemantic, sourceTexCoordSet, index, false, false, storeParityInW );
		}

		/// <summary>
		/// Determines whether to use an edge list for stencil shadow calculation.
		/// </summary>
		[DefaultValue( false )]
		public unsafe bool EdgeList
		{
			// Reports whether native has built an edge list; setting true builds one and setting
			// false frees it.
			get { return NativeMesh.isEdgeListBuilt( nativePointer ); }
			set
			{
				if( value ) NativeMesh.buildEdgeList( nativePointer );
				else NativeMesh.freeEdgeList( nativePointer );
			}
		}

		/// <summary>
		/// Assigning the same string does nothing. A change notifies only SubMeshes[0] through
		/// ChangeMaterial, and nothing is notified when there are no submeshes.
		/// </summary>
		[DefaultValue( "" )]
		public string DataSource
		{
			get { return dataSource; }
			set
			{
				if( dataSource == value )
					return;
				dataSource = value;

				if( SubMeshes.Length != 0 )
					SubMeshes[ 0 ].ChangeMaterial();
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns the raw native edge list handle with no managed wrapping.
		/// </summary>
		public unsafe nint _GetEdgeListData()
		{
			return NativeMesh.getEdgeListData( nativePointer );
		}

		/// <summary>
		/// Returns the last write time of the real file behind a virtual path. For a file stored
		/// inside an archive it returns the archive file's write time, so any change to the archive
		/// counts as a change to the file. It throws when neither is found, and callers catch that.
		/// </summary>
		static DateTime GetVirtualFileTimeIncludingCheckingInsideArchive( string virtualFile )
		{
			//real file
			{
				string path = VirtualFileSystem.GetRealPathByVirtual( virtualFile );
				if( File.Exists( path ) )
					return File.GetLastWriteTime( path );
			}

			//virtual file

			ArchiveManager.FileInfo info;
			if( ArchiveManager.Instance.GetFileInfo( virtualFile, out info ) )
				return File.GetLastWriteTime( info.Archive.FileName );

			throw new Exception( "MeshManager: GetVirtualFileTimeIncludingCheckingInsideArchive: Internal error." );
		}

		/// <summary>
		/// Answers the question: is need update mesh data from data source.
		/// </summary>
		/// <returns><b>true</b> if it is needed, otherwise, <b>false</b>.</returns>
		public bool _IsNeedUpdateMeshDataFromDataSource()
		{
			// Returns true when the DataSource file or the source model named by its import
			// configuration is newer than the mesh file. Returns false when DataSource is empty or
			// missing, the configuration can't be loaded, or its source file doesn't exist, even
			// if DataSource alone was newer.
			if( string.IsNullOrEmpty( DataSource ) )
				return false;
			if( !VirtualFile.Exists( DataSource ) )
				return false;

			bool ret = false;

			//check updated
			DateTime timeMesh = new DateTime();
			// If the mesh time can't be read, timeMesh keeps DateTime's default, the earliest
			// value, so a readable source model then always counts as newer. A failure reading
			// DataSource's time leaves ret false.
			try
			{
				timeMesh = GetVirtualFileTimeIncludingCheckingInsideArchive( Name );
				DateTime timeDataSource = GetVirtualFileTimeIncludingCheckingInsideArchive( DataSource );
				if( timeDataSource > timeMesh )
					ret = true;
			}
			catch { }

			//try update
			{
				ModelImporting.ModelImportConfiguration config = ModelImporting.ModelImportConfigurationManager.Instance.Load( DataSource, true );
				if( config == null )
					return false;

				if( !VirtualFile.Exists( config.SourceFile ) )
					return false;

				// The source model is compared only when DataSource was not already found newer.
				if( !ret )
				{
					try
					{
						DateTime timeOriginal = GetVirtualFileTimeIncludingCheckingInsideArchive( config.SourceFile );
						if( timeOriginal > timeMesh )
							ret = true;
					}
					catch { }
				}
			}

			return ret;
		}

		/// <summary>
		/// Runs the same staleness test as _IsNeedUpdateMeshDataFromDataSource, then regenerates
		/// files from the source model. When reloadMesh is true and generation reports success, it
		/// reloads this mesh. It returns early without changes when no loader matches the source
		/// file extension or the model fails to load.
		/// </summary>
		public void _UpdateMeshDataFromDataSource( bool reloadMesh )
		{
			if( string.IsNullOrEmpty( DataSource ) )
				return;
			if( !VirtualFile.Exists( DataSource ) )
				return;

			bool doUpdate = false;

			//check updated
			DateTime timeMesh = new DateTime();
			try
			{
				timeMesh = GetVirtualFileTimeIncludingCheckingInsideArchive( Name );
				DateTime timeDataSource = GetVirtualFileTimeIncludingCheckingInsideArchive( DataSource );
				if( timeDataSource > timeMesh )
					doUpdate = true;
			}
			catch { }

			//try update
			{
				ModelImporting.ModelImportConfiguration config = ModelImporting.ModelImportConfigurationManager.Instance.Load( DataSource, true );
				if( config == null )
					return;

				if( !VirtualFile.Exists( config.SourceFile ) )
					return;

				if( !doUpdate )
				{
					try
					{
						DateTime timeOriginal = GetVirtualFileTimeIncludingCheckingInsideArchive( config.SourceFile );
						if( timeOriginal > timeMesh )
							doUpdate = true;
					}
					catch { }
				}

				if( doUpdate )
				{
					string error = string.Format( "Updating model data source \"{0}\".", DataSource );
					// The message is logged visibly only when meshes are generated at start;
					// otherwise it goes to the invisible log.
					if( RendererWorld.Instance.generateMeshesAtStart )
						Log.Info( error );
					else
						Log.InvisibleInfo( error );

					string extension = Path.GetExtension( config.SourceFile );

					// The loader is chosen by the source file extension as Path.GetExtension
					// returns it, including the leading dot.
					ModelImporting.ModelImportLoader loader = MeshManager.Instance.GetModeImportLoaderByExtension( extension );
					if( loader == null )
					{
						Log.Warning( "The model import loader for \"{0}\" file is not available ({1}).", extension, config.FileName );
						return;
					}

					// The frame step comes from the configuration and is passed on to the loader.
					float frameStep = config.FindModelImportLoaderFrameStep();

					string error2;
					ModelImporting.ModelImportSceneSource source = loader.Load( config.SourceFile, true, frameStep, out error2 );
					if( source == null )
					{
						Log.Warning( "Unable to load model source \"{0}\" ({1}).", config.SourceFile, error2 );
						return;
					}

					List<ModelImporting.ModelImportConfiguration.CreatedFileItem> createdFiles = new List<ModelImporting.ModelImportConfiguration.CreatedFileItem>();
					// Only the success result of file generation is used here; the list of created
					// files is not read afterwards.
					if( config.GenerateFiles( source, false, createdFiles ) )
					{
						// Reload(false) keeps the reload from calling ProcessResourceParameters,
						// which would run this update check again.
						if( reloadMesh )
							Reload( false );
					}
				}
			}
		}

		/// <summary>
		/// Runs the update only when the check finds a newer source, and reloads the mesh
		/// afterwards.
		/// </summary>
		internal void ProcessResourceParameters()
		{
			if( _IsNeedUpdateMeshDataFromDataSource() )
				_UpdateMeshDataFromDataSource( true );
		}

		/// <summary>
		/// Drops all cached wrappers and dependent materials, then reloads the native mesh. Submesh
		/// wrappers are rebuilt even if the reload failed, so SubMeshes reflects whatever native
		/// now holds. Returns the native success flag; failures are logged with the native message
		/// or "Unknown exception".
		/// </summary>
		internal unsafe bool Reload( bool load )
		{
			skeleton = null;
			animations = null;
			animationsReadOnlyCollection = null;
			poses = null;
			posesReadOnlyCollection = null;
			// Clearing dataSource directly skips the setter, so no ChangeMaterial is sent to
			// submeshes that are about to be disposed.
			dataSource = "";

			if( subMeshes != null )
			{
				foreach( SubMesh m in subMeshes )
					m.Dispose();
				subMeshes = null;
			}
			if( sharedVertexData != null )
			{
				sharedVertexData.Dispose();
				sharedVertexData = null;
			}

			DisposeDependentMaterials();

			{
				bool ok;
				IntPtr error;
				{
					ok = NativeMesh.reload( nativePointer, out error );
					{
						// The error text is read before ok is checked, and a null text is replaced
						// with a generic message.
						string textableError = NativeUtils.GetString( error );
						if( !ok )
						{
							if( textableError == null )
								textableError = "Unknown exception";
							Log.Warning( "Mesh: Unable to reload mesh \"{0}\" ({1}).", Name, textableError );
						}
					}
				}

				CreateSubMeshesFromNative();

				// Only when load is true and the file system is not deployed can a reload trigger
				// a source update; that update in turn reloads with load false.
				if( load && !VirtualFileSystem.Deployed )
					ProcessResourceParameters();

				return ok;
			}
		}

		/// <summary>
		/// Public reload, which allows the source update check.
		/// </summary>
		public bool Reload()
		{
			return Reload( true );
		}

		/// <summary>
		/// Delegates to MeshManager.SaveToFile and returns its result.
		/// </summary>
		public bool Save( string realFileName )
		{
			return MeshManager.Instance.SaveToFile( this, realFileName );
		}

		#region bounds methods

		/// <summary>
		/// Gets the axis-aligned bounding box for this mesh.
		/// </summary>
        [Browsable( false )]
		public unsafe Bounds Bounds
		{
			// Built from the native minimum and maximum corners on each call; nothing is cached.
			get
			{
				Vec3 b1, b2;
				NativeMesh.getBounds( nativePointer, out b1, out b2 );
				return new Bounds( b1, b2 );
			}
		}

		/// <summary>
		/// Gets the radius of the bounding sphere around this mesh.
		/// </summary>
        [Browsable( false )]
		public unsafe float BoundingSphereRadius
		{
			get { return NativeMesh.getBoundingSphereRadius( nativePointer ); }
		}

		#endregion

		/// <summary>
		/// Fills the caller's lists with all vertices and indices of the mesh. Lists passed in are
		/// cleared and reused, null lists are created, and capacity is raised to the exact totals.
		/// Shared vertices come first, then each submesh's own vertices, and every submesh's
		/// indices are rebased to point into the combined list.
		/// </summary>
		public void GetSomeGeometry(
			ref List<Vec3> positions,
			ref List<Vec3> normals,
			ref List<Vec2> texCoords0,
			ref List<int> indices )
		{
			//check availability shared data
			bool availabilitySharedData = false;
			// Shared data is taken only if at least one submesh uses it; otherwise the shared
			// vertices are left out entirely.
			if( SharedVertexData != null )
			{
				foreach( SubMesh sub in SubMeshes )
				{
					if( sub.UseSharedVertices )
					{
						availabilitySharedData = true;
						break;
					}
				}
			}

			int vertexCount = 0;
			int indexCount = 0;

			if( availabilitySharedData )
				vertexCount += SharedVertexData.VertexCount;

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
					vertexCount += sub.VertexData.VertexCount;
				indexCount += sub.IndexData.IndexCount;
			}

			// Because the list is passed by ref, a null list can be replaced with a new one sized
			// to the totals. An existing list is cleared and only ever grown, never shrunk.
			if( positions == null )
				positions = new List<Vec3>( vertexCount );
			positions.Clear();
			if( positions.Capacity < vertexCount )
				positions.Capacity = vertexCount;

			if( normals == null )
				normals = new List<Vec3>( vertexCount );
			normals.Clear();
			if( normals.Capacity < vertexCount )
				normals.Capacity = vertexCount;

			if( texCoords0 == null )
				texCoords0 = new List<Vec2>( vertexCount );
			texCoords0.Clear();
			if( texCoords0.Capacity < vertexCount )
				texCoords0.Capacity = vertexCount;

			if( indices == null )
				indices = new List<int>( indexCount );
			indices.Clear();
			if( indices.Capacity < indexCount )
				indices.Capacity = indexCount;

			// Shared vertices occupy positions from 0, which is why submeshes that use them add
			// their indices with offset 0.
			if( availabilitySharedData )
				SharedVertexData.GetSomeGeometry( positions, normals, texCoords0 );

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
				{
					// The offset for this submesh's indices is the number of vertices already
					// written. Example: after 10 shared vertices, a submesh with 8 own vertices
					// turns its local index 3 into 13.
					int indexStart = positions.Count;
					sub.VertexData.GetSomeGeometry( positions, normals, texCoords0 );
					sub.IndexData.GetSomeGeometry( indices, indexStart );
				}
				else
				{
					sub.IndexData.GetSomeGeometry( indices, 0 );
				}
			}
		}

		/// <summary>
		/// Same as the texture-coordinate list version, but null is passed in place of texture
		/// coordinates.
		/// </summary>
		public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals, ref List<int> indices )
		{
			//check availability shared data
			bool availabilitySharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh sub in SubMeshes )
				{
					if( sub.UseSharedVertices )
					{
						availabilitySharedData = true;
						break;
					}
				}
			}

			int vertexCount = 0;
			int indexCount = 0;

			if( availabilitySharedData )
				vertexCount += SharedVertexData.VertexCount;

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
					vertexCount += sub.VertexData.VertexCount;
				indexCount += sub.IndexData.IndexCount;
			}

			if( positions == null )
				positions = new List<Vec3>( vertexCount );
			positions.Clear();
			if( positions.Capacity < vertexCount )
				positions.Capacity = vertexCount;

			if( normals == null )
				normals = new List<Vec3>( vertexCount );
			normals.Clear();
			if( normals.Capacity < vertexCount )
				normals.Capacity = vertexCount;

			if( indices == null )
				indices = new List<int>( indexCount );
			indices.Clear();
			if( indices.Capacity < indexCount )
				indices.Capacity = indexCount;

			if( availabilitySharedData )
			{
				SharedVertexData.GetSomeGeometry( positions, normals, null );
			}

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
				{
					int indexStart = positions.Count;
					sub.VertexData.GetSomeGeometry( positions, normals, null );
					sub.IndexData.GetSomeGeometry( indices, indexStart );
				}
				else
				{
					sub.IndexData.GetSomeGeometry( indices, 0 );
				}
			}
		}

		/// <summary>
		/// Positions and indices only. When ignoreSubMeshesWithDisabledCollision is true, submeshes
		/// with AllowCollision false are left out of counting, vertices and indices alike.
		/// </summary>
		public void GetSomeGeometry( ref List<Vec3> positions, ref List<int> indices, bool ignoreSubMeshesWithDisabledCollision )
		{
			//check availability shared data
			bool availabilitySharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh sub in SubMeshes )
				{
					// With the filter on, shared data is included only when a submesh that allows
					// collision uses it.
					if( !ignoreSubMeshesWithDisabledCollision || sub.AllowCollision )
					{
						if( sub.UseSharedVertices )
						{
							availabilitySharedData = true;
							break;
						}
					}
				}
			}

			int vertexCount = 0;
			int indexCount = 0;

			if( availabilitySharedData )
				vertexCount += SharedVertexData.VertexCount;

			foreach( SubMesh sub in SubMeshes )
			{
				if( !ignoreSubMeshesWithDisabledCollision || sub.AllowCollision )
				{
					if( !sub.UseSharedVertices )
						vertexCount += sub.VertexData.VertexCount;
					indexCount += sub.IndexData.IndexCount;
				}
			}

			if( positions == null )
				positions = new List<Vec3>( vertexCount );
			positions.Clear();
			if( positions.Capacity < vertexCount )
				positions.Capacity = vertexCount;

			if( indices == null )
				indices = new List<int>( indexCount );
			indices.Clear();
			if( indices.Capacity < indexCount )
				indices.Capacity = indexCount;

			if( availabilitySharedData )
				SharedVertexData.GetSomeGeometry( positions, null, null );

			foreach( SubMesh sub in SubMeshes )
			{
				if( !ignoreSubMeshesWithDisabledCollision || sub.AllowCollision )
				{
					if( !sub.UseSharedVertices )
					{
						int indexStart = positions.Count;
						sub.VertexData.GetSomeGeometry( positions, null, null );
						sub.IndexData.GetSomeGeometry( indices, indexStart );
					}
					else
					{
						sub.IndexData.GetSomeGeometry( indices, 0 );
					}
				}
			}
		}

		/// <summary>
		/// Unfiltered: every submesh is included.
		/// </summary>
		public void GetSomeGeometry( ref List<Vec3> positions, ref List<int> indices )
		{
			GetSomeGeometry( ref positions, ref indices, false );
		}

		/// <summary>
		/// Array version: allocates arrays of exact size and writes through explicit cursors
		/// instead of growing lists.
		/// </summary>
		public void GetSomeGeometry(
			out Vec3[] positions,
			out int[] indices,
			bool ignoreSubMeshesWithDisabledCollision )
		{
			//check availability shared data
			bool availabilitySharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh sub in SubMeshes )
				{
					if( !ignoreSubMeshesWithDisabledCollision || sub.AllowCollision )
					{
						if( sub.UseSharedVertices )
						{
							availabilitySharedData = true;
							break;
						}
					}
				}
			}

			int vertexCount = 0;
			int indexCount = 0;

			if( availabilitySharedData )
				vertexCount += SharedVertexData.VertexCount;

			foreach( SubMesh sub in SubMeshes )
			{
				if( !ignoreSubMeshesWithDisabledCollision || sub.AllowCollision )
				{
					if( !sub.UseSharedVertices )
						vertexCount += sub.VertexData.VertexCount;
					indexCount += sub.IndexData.IndexCount;
				}
			}

			positions = new Vec3[ vertexCount ];
			indices = new int[ indexCount ];

			// verticesPosition is the next free vertex slot and also the offset for the next
			// submesh with its own vertices; indicesPosition is the next free index slot.
			int verticesPosition = 0;
			int indicesPosition = 0;

			if( availabilitySharedData )
			{
				SharedVertexData.GetSomeGeometry( positions, null, null, 0 );
				verticesPosition += SharedVertexData.VertexCount;
			}

			foreach( SubMesh sub in SubMeshes )
			{
				if( !ignoreSubMeshesWithDisabledCollision || sub.AllowCollision )
				{
					if( !sub.UseSharedVertices )
					{
						// Example: shared data has 10 vertices and submesh A uses it with 30
						// indices, then submesh B has 8 own vertices and 12 indices. A fills
						// indices[0..29] with offset 0, and B fills positions[10..17] and
						// indices[30..41] with offset 10, leaving both cursors at the array
						// lengths.
						int indexStart = verticesPosition;
						sub.VertexData.GetSomeGeometry( positions, null, null, verticesPosition );
						verticesPosition += sub.VertexData.VertexCount;
						sub.IndexData.GetSomeGeometry( indices, indicesPosition, indexStart );
						indicesPosition += sub.IndexData.IndexCount;
					}
					else
					{
						sub.IndexData.GetSomeGeometry( indices, indicesPosition, 0 );
						indicesPosition += sub.IndexData.IndexCount;
					}
				}
			}

			// The cursors must land exactly on the lengths computed in the counting pass; any
			// mismatch is reported through Log.Fatal.
			if( positions.Length != verticesPosition )
				Log.Fatal( "Mesh: GetSomeGeometry: Internal error: positions.Length != verticesPosition." );
			if( indices.Length != indicesPosition )
				Log.Fatal( "Mesh: GetSomeGeometry: Internal error: indices.Length != indicesPosition." );
		}

		/// <summary>
		/// Like the unfiltered array version, but also returns normals and the first texture
		/// coordinate set in arrays parallel to positions.
		/// </summary>
		public void GetSomeGeometry(
			out Vec3[] positions,
			out Vec3[] normals,
			out Vec2[] texCoords0,
			out int[] indices )
		{
			//check availability shared data
			bool availabilitySharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh sub in SubMeshes )
				{
					if( sub.UseSharedVertices )
					{
						availabilitySharedData = true;
						break;
					}
				}
			}

			int vertexCount = 0;
			int indexCount = 0;

			if( availabilitySharedData )
				vertexCount += SharedVertexData.VertexCount;

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
					vertexCount += sub.VertexData.VertexCount;
				indexCount += sub.IndexData.IndexCount;
			}

			positions = new Vec3[ vertexCount ];
			normals = new Vec3[ vertexCount ];
			texCoords0 = new Vec2[ vertexCount ];
			indices = new int[ indexCount ];

			int verticesPosition = 0;
			int indicesPosition = 0;

			if( availabilitySharedData )
			{
				SharedVertexData.GetSomeGeometry( positions, normals, texCoords0, verticesPosition );
				verticesPosition += SharedVertexData.VertexCount;
			}

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
				{
					int indexStart = verticesPosition;
					sub.VertexData.GetSomeGeometry( positions, normals, texCoords0, verticesPosition );
					verticesPosition += sub.VertexData.VertexCount;
					sub.IndexData.GetSomeGeometry( indices, indicesPosition, indexStart );
					indicesPosition += sub.IndexData.IndexCount;
				}
				else
				{
					sub.IndexData.GetSomeGeometry( indices, indicesPosition, 0 );
					indicesPosition += sub.IndexData.IndexCount;
				}
			}
		}

		/// <summary>
		/// Positions, normals and indices as exact-size arrays, covering every submesh.
		/// </summary>
		public void GetSomeGeometry( out Vec3[] positions, out Vec3[] normals, out int[] indices )
		{
			//check availability shared data
			bool availabilitySharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh sub in SubMeshes )
				{
					if( sub.UseSharedVertices )
					{
						availabilitySharedData = true;
						break;
					}
				}
			}

			int vertexCount = 0;
			int indexCount = 0;

			if( availabilitySharedData )
				vertexCount += SharedVertexData.VertexCount;

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
					vertexCount += sub.VertexData.VertexCount;
				indexCount += sub.IndexData.IndexCount;
			}

			positions = new Vec3[ vertexCount ];
			normals = new Vec3[ vertexCount ];
			indices = new int[ indexCount ];

			int verticesPosition = 0;
			int indicesPosition = 0;

			if( availabilitySharedData )
			{
				SharedVertexData.GetSomeGeometry( positions, normals, null, verticesPosition );
				verticesPosition += SharedVertexData.VertexCount;
			}

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
				{
					int indexStart = verticesPosition;
					sub.VertexData.GetSomeGeometry( positions, normals, null, verticesPosition );
					verticesPosition += sub.VertexData.VertexCount;
					sub.IndexData.GetSomeGeometry( indices, indicesPosition, indexStart );
					indicesPosition += sub.IndexData.IndexCount;
				}
				else
				{
					sub.IndexData.GetSomeGeometry( indices, indicesPosition, 0 );
					indicesPosition += sub.IndexData.IndexCount;
				}
			}
		}

		/// <summary>
		/// Positions and indices as exact-size arrays, covering every submesh with no collision
		/// filter.
		/// </summary>
		public void GetSomeGeometry( out Vec3[] positions, out int[] indices )
		{
			//check availability shared data
			bool availabilitySharedData = false;
			if( SharedVertexData != null )
			{
				foreach( SubMesh sub in SubMeshes )
				{
					if( sub.UseSharedVertices )
					{
						availabilitySharedData = true;
						break;
					}
				}
			}

			int vertexCount = 0;
			int indexCount = 0;

			if( availabilitySharedData )
				vertexCount += SharedVertexData.VertexCount;

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
					vertexCount += sub.VertexData.VertexCount;
				indexCount += sub.IndexData.IndexCount;
			}

			positions = new Vec3[ vertexCount ];
			indices = new int[ indexCount ];

			int verticesPosition = 0;
			int indicesPosition = 0;

			if( availabilitySharedData )
			{
				SharedVertexData.GetSomeGeometry( positions, null, null, verticesPosition );
				verticesPosition += SharedVertexData.VertexCount;
			}

			foreach( SubMesh sub in SubMeshes )
			{
				if( !sub.UseSharedVertices )
				{
					int indexStart = verticesPosition;
					sub.VertexData.GetSomeGeometry( positions, null, null, verticesPosition );
					verticesPosition += sub.VertexData.VertexCount;
					sub.IndexData.GetSomeGeometry( indices, indicesPosition, indexStart );
					indicesPosition += sub.IndexData.IndexCount;
				}
				else
				{
					sub.IndexData.GetSomeGeometry( indices, indicesPosition, 0 );
					indicesPosition += sub.IndexData.IndexCount;
				}
			}
		}

		/// <summary>
		/// Immutable copy of one bone influence on one vertex, as produced by
		/// GetSharedDataBoneAssignments.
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

		/// <summary>
		/// The layout matches the native records read by pointer: a count followed by up to four
		/// bone index and weight pairs. Field order and types must stay as they are.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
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

		/// <summary>
		/// Returns one array per shared vertex, indexed by vertex number, each holding that
		/// vertex's influences. The native list is copied record by record and then freed, so
		/// nothing refers to it afterwards.
		/// </summary>
		public unsafe BoneAssignmentItem[][] GetSharedDataBoneAssignments()
		{
			IntPtr list;
			int num;
			NativeMesh.getSharedDataBoneAssignments( nativePointer, out list, out num );

			//mark vertices
			BoneAssignmentItem[][] ret = new BoneAssignmentItem[ num ][];
			BoneAssignment* b = (BoneAssignment*)(void*)list;
			for( int n = 0; n < num; n++ )
			{
				// count sizes the array, so a vertex with count 0 gets an empty array. Example:
				// count 2 copies pairs 0 and 1 and ignores pairs 2 and 3.
				BoneAssignmentItem[] current = new BoneAssignmentItem[ b->count ];
				switch( b->count )
				{
				case 1:
					current[ 0 ] = new BoneAssignmentItem( n, b->boneIndex0, b->weight0 );
					break;
				case 2:
					current[ 0 ] = new BoneAssignmentItem( n, b->boneIndex0, b->weight0 );
					current[ 1 ] = new BoneAssignmentItem( n, b->boneIndex1, b->weight1 );
					break;
				case 3:
					current[ 0 ] = new BoneAssignmentItem( n, b->boneIndex0, b->weight0 );
					current[ 1 ] = new BoneAssignmentItem( n, b->boneIndex1, b->weight1 );
					current[ 2 ] = new BoneAssignmentItem( n, b->boneIndex2, b->weight2 );
					break;
				case 4:
					current[ 0 ] = new BoneAssignmentItem( n, b->boneIndex0, b->weight0 );
					current[ 1 ] = new BoneAssignmentItem( n, b->boneIndex1, b->weight1 );
					current[ 2 ] = new BoneAssignmentItem( n, b->boneIndex2, b->weight2 );
					current[ 3 ] = new BoneAssignmentItem( n, b->boneIndex3, b->weight3 );
					break;
				}
				ret[ n ] = current;

				// Advances the pointer by one whole record.
				b++;
			}

			NativeUtils.Free( list );

			return ret;
		}

		#region Lod Methods

		/// <summary>
		/// Gets whether or not this Lod data is manual.
		/// If this is true, it is using data loaded from another mesh or generated rather than the
		/// automatic progressive mesh setting.
		/// </summary>
		public unsafe bool IsLodManual()
		{
			return NativeMesh.isLodManual( nativePointer );
		}

		/// <summary>
		/// Light handle made of a mesh and a level index. Each property reads native at access
		/// time, so it reflects later LOD changes and needs the parent mesh to be undisposed.
		/// </summary>
		public struct LodUsage
		{
			Mesh parentMesh;
			int index;

			internal LodUsage( Mesh A, int a )
			{
				parentMesh = A;
				index = a;
			}

			/// <summary>
			/// Determines the distance at which this LOD is used.
			/// </summary>
			public unsafe float FromDepth
			{
				get
				{
					return NativeMesh.getLodLevel_getUserValue( parentMesh.nativePointer, index );
				}
			}

			/// <summary>
			/// Gets the name of the manual lod model.
			/// Only relevant for manual lods (<see cref="IsLodManual"/>).
			/// </summary>
			public unsafe string ManualName
			{
				get
				{
					return NativeUtils.GetString( NativeMesh.getLodLevel_manualName( parentMesh.nativePointer, index ) );
				}
			}

			/// <summary>
			/// Resolves ManualName relative to the directory of the parent mesh's name.
			/// </summary>
			public string GetManualNameFullPath()
			{
				return RelativePathUtils.ConvertToFullPath( Path.GetDirectoryName( parentMesh.Name ), ManualName );
			}
		}

		/// <summary>
		/// Retrieves information about the LOD usage of all levels.
		/// </summary>
		public unsafe LodUsage[] GetLodLevels()
		{
			// Returns one handle per native LOD level, in native order.
			int num = (int)NativeMesh.getNumLodLevels( nativePointer );
			LodUsage[] ret = new LodUsage[ num ];
			for( int n = 0; n < num; n++ )
				ret[ n ] = new LodUsage( this, n );
			return ret;
		}

		/// <summary>
		/// Builds the progressive levels of detail for automatic LOD management.
		/// </summary>
		public unsafe void GenerateLodLevels(
			float[] lodDistances,
			ProgressiveMeshVertexReductionQuota reductionMethod,
			float reductionValue )
		{
			// Each submesh is prepared before the native LOD data changes; the same step comes
			// before CreateManualLodLevel and RemoveLodLevels.
			foreach( SubMesh m in SubMeshes )
				m.PrepareForLodChange();

			// The array is pinned only for the native call, which receives its length alongside
			// the pointer.
			fixed( float* pLodDistances = lodDistances )
			{
				NativeMesh.generateLodLevels( nativePointer, pLodDistances, lodDistances.Length, reductionMethod, reductionValue );
			}
		}

		/// <summary>
		/// Create custom Lod data (define a manual LOD).
		/// </summary>
		public unsafe void CreateManualLodLevel( float fromDepth, string meshName )
		{
			foreach( SubMesh m in SubMeshes )
				m.PrepareForLodChange();
			NativeMesh.createManualLodLevel( nativePointer, fromDepth, meshName );
		}

		/// <summary>
		/// Removes all LOD data from the model.
		/// </summary>
		public unsafe void RemoveLodLevels()
		{
			foreach( SubMesh sub in SubMeshes )
				sub.PrepareForLodChange();

			NativeMesh.removeLodLevels( nativePointer );
		}

		/// <summary>
		/// Returns the number of indices drawn at lodIndex. An index of 0 or one out of range gives
		/// the full count of every submesh's base index data.
		/// </summary>
		public unsafe int GetIndicesCount( int lodIndex )
		{
			LodUsage[] lods = GetLodLevels();

			if( lodIndex <= 0 || lodIndex >= lods.Length )
			{
				//return whole data
				int indicesNum = 0;
				foreach( SubMesh sub in SubMeshes )
				{
					if( sub.IndexData != null )
						indicesNum += sub.IndexData.IndexCount;
				}
				return indicesNum;
			}

			LodUsage lod = lods[ lodIndex ];

			// For manual LODs, the count comes from the separate LOD mesh loaded through
			// MeshManager and queried at level 0 for its full count; the result is 0 if that mesh can't
			// be loaded.
			if( IsLodManual() )
			{
				if( lodIndex == 0 )
				{
					int indicesNum = 0;
					foreach( SubMesh sub in SubMeshes )
					{
						if( sub.IndexData != null )
							indicesNum += sub.IndexData.IndexCount;
					}
					return indicesNum;
				}
				else
				{
					Mesh mesh = MeshManager.Instance.Load( lod.GetManualNameFullPath() );
					if( mesh == null )
						return 0;
					return mesh.GetIndicesCount( 0 );
				}
			}
			else
			{
				// For generated LODs, level lodIndex uses each submesh's face list entry lodIndex
				// - 1, since level 0 is the base data. Example: lodIndex 2 reads entry 1, and a
				// submesh with fewer entries falls back to its base IndexData count.
				int indicesNum = 0;
				foreach( SubMesh sub in SubMeshes )
				{
					if( lodIndex > 0 && lodIndex - 1 < NativeSubMesh.getLodFaceList_size( sub.nativePointer ) )
					{
						NativeIndexData* natPtr = (NativeIndexData*)NativeSubMesh.getLodFaceList_item( sub.nativePointer, lodIndex - 1 );
						if( (IntPtr)natPtr != IntPtr.Zero )
							indicesNum += NativeIndexData.getIndexCount( natPtr );
					}
					else
					{
						IndexData indexData = sub.IndexData;
						if( indexData != null )
							indicesNum += indexData.IndexCount;
					}
				}
				return indicesNum;
			}
		}

		#endregion

		/// <summary>
		/// The corners are copied to locals because the native call takes them by ref, and
		/// properties can't be passed by ref.
		/// </summary>
		public unsafe void SetBoundsAndRadius( Bounds bounds, float radius )
		{
			Vec3 minimum = bounds.Minimum;
			Vec3 maximum = bounds.Maximum;
			NativeMesh.setBoundsAndRadius( nativePointer, ref minimum, ref maximum, radius );
		}

		[Browsable( false )]
		public unsafe HardwareBuffer.Usage VertexBufferUsage
		{
			get { return NativeMesh.getVertexBufferUsage( nativePointer ); }
		}

		[Browsable( false )]
		public unsafe HardwareBuffer.Usage IndexBufferUsage
		{
			get { return NativeMesh.getIndexBufferUsage( nativePointer ); }
		}

		/// <summary>
		/// Loaded once from SkeletonManager by full path when native reports a skeleton; null when
		/// there is none.
		/// </summary>
		public unsafe Skeleton Skeleton
		{
			get
			{
				if( skeleton == null && NativeMesh.hasSkeleton( nativePointer ) )
					skeleton = SkeletonManager.Instance.Load( GetSkeletonNameFullPath() );
				return skeleton;
			}
		}

		#region Skeleton animation related methods

        [Browsable( false )]
		public unsafe ICollection<Animation> Animations
		{
			// Built on first access from native. When native has no animations nothing is cached
			// and emptyAnimations is returned, so the native count is read again on the next
			// access.
			get
			{
				if( animations == null )
				{
					int num = (int)NativeMesh.getNumAnimations( nativePointer );
					if( num != 0 )
					{
						animations = new List<Animation>( num );

						for( int n = 0; n < num; n++ )
						{
							NativeAnimation* natPtr = (NativeAnimation*)NativeMesh.getAnimation( nativePointer, n );
							Animation anim = new Animation( natPtr );
							animations.Add( anim );
						}
						animationsReadOnlyCollection = new ReadOnlyCollection<Animation>( animations );
					}
				}

				if( animationsReadOnlyCollection == null )
					return emptyAnimations;
				return animationsReadOnlyCollection;
			}
		}

		/// <summary>
		/// Linear search by exact name; returns null when no animation matches.
		/// </summary>
		public Animation GetAnimation( string name )
		{
			foreach( var anim in Animations )
			{
				if( anim.Name == name )
					return anim;
			}
			return null;
		}

		/// <summary>
		/// Duplicate names are reported through Log.Fatal. The GetAnimation call first loads the
		/// cached list through Animations, so the new animation is appended after the ones read
		/// from native.
		/// </summary>
		public unsafe Animation CreateAnimation( string name, float length )
		{
			if( GetAnimation( name ) != null )
				Log.Fatal( "Mesh: CreateAnimation: Animation \"{0}\" already exists.", name );

			NativeAnimation* natPtr = (NativeAnimation*)NativeMesh.createAnimation( nativePointer, name, length );
			Animation newAnim = new Animation( natPtr );

			// Needed when native had no animations, because the getter caches nothing in that
			// case.
			if( animations == null )
			{
				animations = new List<Animation>();
				animationsReadOnlyCollection = new ReadOnlyCollection<Animation>( animations );
			}

			animations.Add( newAnim );
			return newAnim;
		}

		[Browsable( false )]
		public unsafe ICollection<Pose> Poses
		{
			// Uses the same lazy scheme as Animations: nothing is cached while native reports zero
			// poses.
			get
			{
				if( poses == null )
				{
					int num = (int)NativeMesh.getPoseCount( nativePointer );
					if( num != 0 )
					{
						poses = new List<Pose>( num );

						for( ushort n = 0; n < num; n++ )
						{
							NativePose* natPtr = (NativePose*)NativeMesh.getPose( nativePointer, n );
							Pose anim = new Pose( natPtr );
							poses.Add( anim );
						}
						posesReadOnlyCollection = new ReadOnlyCollection<Pose>( poses );
					}
				}

				if( posesReadOnlyCollection == null )
					return emptyPoses;
				return posesReadOnlyCollection;
			}
		}

		public Pose GetPose( string name )
		{
			foreach( var pose in Poses )
			{
				if( pose.Name == name )
					return pose;
			}
			return null;
		}

		/// <summary>
		/// Uses the same duplicate check and cache handling as CreateAnimation; target is passed
		/// through to native unchanged.
		/// </summary>
		public unsafe Pose CreatePose( ushort target, string name )
		{
			if( GetPose( name ) != null )
				Log.Fatal( "Mesh: CreatePose: Pose \"{0}\" already exists.", name );

			NativePose* natPtr = (NativePose*)NativeMesh.createPose( nativePointer, target, name );
			Pose newPose = new Pose( natPtr );

			if( poses == null )
			{
				poses = new List<Pose>();
				posesReadOnlyCollection = new ReadOnlyCollection<Pose>( poses );
			}

			poses.Add( newPose );
			return newPose;
		}

		/// <summary>
		/// Removes the animation from the cached list first, then from native by name. A missing
		/// name only logs a warning.
		/// </summary>
		public unsafe void RemoveAnimation( string name )
		{
			Animation anim = GetAnimation( name );
			if( anim == null )
			{
				Log.Warning( "Mesh: RemoveAnimation: Animation \"{0}\" not exists.", name );
				return;
			}
			animations.Remove( anim );

			NativeMesh.removeAnimation( nativePointer, anim.Name );
		}
		#endregion

		public unsafe void PrepareForShadowVolume()
		{
			NativeMesh.prepareForShadowVolume( nativePointer );
		}

		/// <summary>
		/// Setting the same name does nothing. A change drops the cached skeleton and animations,
		/// so both reload from native on next access.
		/// </summary>
		public unsafe string SkeletonName
		{
			get { return NativeUtils.GetString( NativeMesh.getSkeletonName( nativePointer ) ); }
			set
			{
				if( SkeletonName == value )
					return;

				NativeMesh.setSkeletonName( nativePointer, value );
				skeleton = null;
				animations = null;
				animationsReadOnlyCollection = null;
			}
		}

		/// <summary>
		/// Returns an empty string when the mesh has no skeleton name; otherwise the name is
		/// resolved against the directory of Name.
		/// </summary>
		public string GetSkeletonNameFullPath()
		{
			string skeletonName = SkeletonName;
			if( !string.IsNullOrEmpty( skeletonName ) )
				return RelativePathUtils.ConvertToFullPath( Path.GetDirectoryName( Name ), skeletonName );
			return "";
		}

		#region DependentMaterials

		/// <summary>
		/// Never returns null.
		/// </summary>
		public IList<HighLevelMaterial> DependentMaterials
		{
			get { return dependentMaterials != null ? dependentMaterials : emptyDependentMaterials; }
		}

		/// <summary>
		/// Attaching a material that is already attached does nothing.
		/// </summary>
		public void AttachDependentMaterial( HighLevelMaterial material )
		{
			if( dependentMaterials == null )
				dependentMaterials = new List<HighLevelMaterial>();

			if( !dependentMaterials.Contains( material ) )
				dependentMaterials.Add( material );
		}

		/// <summary>
		/// Only removes the material from the list; unlike DisposeDependentMaterials, it does not
		/// dispose it.
		/// </summary>
		public void DetachDependentMaterial( HighLevelMaterial material )
		{
			if( dependentMaterials != null )
				dependentMaterials.Remove( material );
		}

		public void DetachAllDependentMaterials()
		{
			if( dependentMaterials != null )
				dependentMaterials.Clear();
		}

		/// <summary>
		/// Disposes every attached material and forgets the list; called by Dispose and Reload.
		/// </summary>
		void DisposeDependentMaterials()
		{
			if( dependentMaterials != null )
			{
				foreach( HighLevelMaterial material in dependentMaterials )
					material.Dispose();
				dependentMaterials = null;
			}
		}
		#endregion

		#region CustomData
		/// <summary>
		/// Read-only view, so changes made through SetCustomData show in it; before any data is set
		/// it returns the shared empty dictionary.
		/// </summary>
		[Browsable( false )]
		public ICollection<KeyValuePair<string, string>> CustomData
		{
			get
			{
				if( customData != null )
					return customDataReadOnlyICollection;
				return emptyCustomData;
			}
		}

		/// <summary>
		/// value is null when the key is missing or when no data was ever set.
		/// </summary>
		public bool GetCustomData( string key, out string value )
		{
			if( customData != null )
			{
				if( customData.TryGetValue( key, out value ) )
					return true;
			}
			value = null;
			return false;
		}

		public string GetCustomData( string key, string defaultValue )
		{
			string value;
			if( GetCustomData( key, out value ) )
				return value;
			return defaultValue;
		}

		/// <summary>
		/// Rejects empty or null keys with a warning and stores a null value as "". An existing key
		/// is overwritten. Unless dontNotifyMaterial is set, SubMeshes[0] gets ChangeMaterial after
		/// the change.
		/// </summary>
		public void SetCustomData( string key, string value )
		{
			if( string.IsNullOrEmpty( key ) )
			{
				Log.Warning( "Mesh: SetCustomData: Key is null or empty." );
				return;
			}

			if( value == null )
				value = "";

			if( customData == null )
			{
				customData = new Dictionary<string, string>();
				customDataReadOnlyICollection = new ReadOnlyICollection<KeyValuePair<string, string>>( customData );
			}
			customData[ key ] = value;

			if( !dontNotifyMaterial && SubMeshes.Length != 0 )
				SubMeshes[ 0 ].ChangeMaterial();
		}

		/// <summary>
		/// Notifies the material even when the key was not present, as long as custom data exists.
		/// </summary>
		public void RemoveCustomData( string key )
		{
			if( customData != null )
			{
				customData.Remove( key );

				if( !dontNotifyMaterial && SubMeshes.Length != 0 )
					SubMeshes[ 0 ].ChangeMaterial();
			}
		}

		/// <summary>
		/// Clears every entry but keeps the dictionary and its view, then notifies SubMeshes[0]
		/// unless dontNotifyMaterial is set.
		/// </summary>
		public void ClearCustomData()
		{
			if( customData != null )
			{
				customData.Clear();

				if( !dontNotifyMaterial && SubMeshes.Length != 0 )
					SubMeshes[ 0 ].ChangeMaterial();
			}
		}
		#endregion

		#region _IsLoadedFromFile

		/// <summary>
		/// Gets whether or not the mesh was loaded from an external file or from
		/// nothing at all (new object).
		/// </summary>
        [Browsable( false )]
		public bool IsLoadedFromFile
		{
			// Reflects loadedFromFile, which is set from outside this class.
			get { return loadedFromFile; }
		}
		#endregion

		#endregion
	}
}
