/*
 * Keeps the renderer's single mesh registry and wraps native mesh handles in Mesh objects. Meshes
 * read by name through Load are cached in one dictionary, and meshes built in code (planes, curved
 * planes, manual meshes) are kept in another. Both dictionaries are keyed by lower-cased name, so
 * lookups ignore case. Initialize must run before Instance is used; it also reads
 * Definitions/Renderer.config and registers model import loaders from the listed assemblies, by
 * file extension. Shutdown disposes every mesh in both dictionaries and needs each Dispose to come
 * back through RemoveMesh to take the mesh out.
 */
#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;
using Engine.FileSystem;
using Engine.Renderer.ModelImporting;
using OgreInterop;
using OgreInterop2;

#endregion

namespace Engine.Renderer
{
	public unsafe sealed class MeshManager
	{
		/// <summary>
		/// The one live manager, set by Initialize and cleared by Shutdown; Instance returns null
		/// outside that span.
		/// </summary>
		static MeshManager instance;

		//

		string[] supportedModelImportFileExtensions;

		/// <summary>
		/// Meshes from Load, keyed by lower-cased name; RemoveMesh takes entries out of here when
		/// the mesh's IsDirty flag is set.
		/// </summary>
		Dictionary<string, Mesh> loadedMeshes = new Dictionary<string, Mesh>();
		/// <summary>
		/// Meshes from CreatePlane, CreateCurvedIllusionPlane and CreateManual, keyed by
		/// lower-cased name; RemoveMesh takes entries out of here when IsDirty is not set.
		/// </summary>
		Dictionary<string, Mesh> createdMeshes = new Dictionary<string, Mesh>();

		/// <summary>
		/// Maps a lower-cased extension without a dot to its loader; one loader instance can appear
		/// under several extensions.
		/// </summary>
		Dictionary<string, ModelImportLoader> modelImportLoaders = new Dictionary<string, ModelImportLoader>();

		//

		internal MeshManager()
		{
		}

		internal static void Initialize()
		{
			// Initialize may run only once between Shutdown calls; a second call fails this
			// assertion.
			System.Diagnostics.Trace.Assert( instance == null );
			instance = new MeshManager();
			instance.Init2();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.Shutdown2();
				instance = null;
			}
		}

		void Init2()
		{
			RegisterModelImportLoaders();

			//fill supportedModelImportFileExtensions
			List<string> tempSMIFE = new List<string>();
			// The extensions are the loader dictionary's keys, so the array is empty when the
			// config lists no loaders.
			foreach( string key in modelImportLoaders.Keys )
			{
				if( !tempSMIFE.Contains( key ) )
					tempSMIFE.Add( key );
			}

			supportedModelImportFileExtensions = tempSMIFE.ToArray();
		}

		void Shutdown2()
		{
			DisposeLoadedMeshes();

			// Disposing while enumerating would change the dictionary under its enumerator, so
			// each pass disposes only the first mesh and then starts over; the loop ends only if
			// each disposal removes its entry, as RemoveMesh does.
			while( createdMeshes.Count != 0 )
			{
				foreach( Mesh mesh in createdMeshes.Values )
				{
					mesh.Dispose();
					break;
				}
			}
		}

		/// <summary>
		/// Gets the instance of the class.
		/// </summary>
		public static MeshManager Instance
		{
			get { return instance; }
		}

		public Mesh Load( string name )
		{
			//has name?
			if( string.IsNullOrEmpty( name ) )
				return null;

			// Reports the name through LongOperationCallbackManager before the possibly slow
			// native load.
			LongOperationCallbackManager.CallCallback( "MeshManager: Load: " + name );

			//get from cache
			string name2 = name.ToLower();
			Mesh value;
			// The cache key is lower-cased but the native load gets the name as given, so
			// "Box.mesh" and "box.mesh" share one Mesh wrapper.
			if( !loadedMeshes.TryGetValue( name2, out value ) )
			{
				//load
				MeshPtrNative* pMesh = (MeshPtrNative*)MeshManagerNative.load( RendererWorld.NativeRoot, name );
				// A null native pointer means nothing is cached, so a later call with the same
				// name tries the load again.
				if( pMesh == null )
					return null;

				//create wrapper object
				value = new Mesh( pMesh );
				loadedMeshes.Add( name2, value );

				// IsDirty marks the mesh as coming from Load; RemoveMesh uses this flag to pick
				// loadedMeshes over createdMeshes.
				value.IsDirty = true;
				value.OnAfterEventPassed();

				// Outside a deployed file system, the mesh is asked to check its source for
				// updates.
				if( !VirtualFileSystem.Deployed )
				{
					value.NeedsUpdateFromSource();
				}
			}

			return value;
		}

		public Mesh CreatePlane( string name, Plane plane, Vec2 size, Vec2i segments, bool normals,
			int numTexCoordSets, Vec2 tile, Vec3 upVector )
		{
			MeshPtrNative* mesh = (MeshPtrNative*)MeshManagerNative.createPlane( RendererWorld.NativeRoot, name, ref plane, size.X, size.Y,
				segments.X, segments.Y, normals, numTexCoordSets, tile.X, tile.Y, ref upVector );
			Mesh value = new Mesh( mesh );
			// Dictionary.Add throws if a mesh with this name (ignoring case) was already created;
			// GetUniqueName can supply a free name.
			createdMeshes.Add( name.ToLower(), value );
			return value;
		}

		public Mesh CreateCurvedIllusionPlane( string name, Plane plane, Vec2 size, float curvature, Vec2i segments,
			bool normals, int numTexCoordSets, Vec2 tile, Vec3 upVector, Quat orientation, int ySegmentsToKeep )
		{
			QuaternionData orient;
			// The orientation is handed to native code in its QuaternionData layout.
			QuaternionData.CopyFromQuat( ref orientation, out orient );

			MeshPtrNative* mesh = (MeshPtrNative*)MeshManagerNative.createCurvedIllusionPlane( RendererWorld.NativeRoot, name, ref plane,
				size.X, size.Y, curvature, segments.X, segments.Y, normals, numTexCoordSets, tile.X, tile.Y, ref upVector,
				ref orient, ySegmentsToKeep );

			Mesh value = new Mesh( mesh );
			createdMeshes.Add( name.ToLower(), value );
			return value;
		}

		/// <summary>
		/// Tries prefix0, prefix1 and so on, and returns the first name that ResourceExists reports
		/// as free; with prefix "Plane", Plane0 taken and Plane1 free, the result is "Plane1".
		/// </summary>
		public string GetUniqueName( string prefix )
		{
			int num = 0;
			while( true )
			{
				string result = prefix + num.ToString();
				if( ResourceExists( result ) == false )
					return result;
				num++;
			}
		}

		public void DisposeLoadedMeshes()
		{
			while( loadedMeshes.Count != 0 )
			{
				foreach( Mesh mesh in loadedMeshes.Values )
				{
					mesh.Dispose();
					break;
				}
			}
		}

		/// <summary>
		/// When the native call gives no mesh, this returns null and registers nothing.
		/// </summary>
		public Mesh CreateManual( string name )
		{
			MeshPtrNative* mesh = (MeshPtrNative*)MeshManagerNative.createManual( RendererWorld.NativeRoot, name );
			if( mesh == null )
				return null;

			Mesh value = new Mesh( mesh );
			createdMeshes.Add( name.ToLower(), value );
			return value;
		}

		public bool SaveToFile( Mesh mesh, string realFileName )
		{
			IntPtr errorMessage;
			bool result = MeshManagerNative.saveToFile( RendererWorld.NativeRoot, mesh.NativeHandle, realFileName, out errorMessage );

			//write error message
			string errorMessageStr = NativeBridge.ReadOutString( errorMessage );
			if( errorMessageStr != null )
				Log.Warning( string.Format( "MeshManager.SaveToFile: Saving file failed \"{0}\" ({1}).", realFileName, errorMessageStr ) );

			return result;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _DisposeIfLoaded( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return;

			Mesh mesh;
			if( loadedMeshes.TryGetValue( name.ToLower(), out mesh ) )
				mesh.Dispose();
		}

		internal void RemoveMesh( Mesh obj )
		{
			string name = obj.Name.ToLower();
			// Load sets IsDirty on each mesh it creates, so the flag decides which dictionary
			// holds the entry; both branches then remove the native mesh.
			if( obj.IsDirty )
			{
				loadedMeshes.Remove( name );
				MeshManagerNative.remove( RendererWorld.NativeRoot, obj.NativeHandle );
			}
			else
			{
				createdMeshes.Remove( name );
				MeshManagerNative.remove( RendererWorld.NativeRoot, obj.NativeHandle );
			}
		}

		internal bool ResourceExists( string name )
		{
			// The lower-cased name is checked in createdMeshes first, then against the native
			// manager.
			string name2 = name.ToLower();
			Mesh mesh;
			if( createdMeshes.TryGetValue( name2, out mesh ) )
				return true;
			return MeshManagerNative.resourceExists( RendererWorld.NativeRoot, name2 );
		}

		public void GetStatistics( out uint count, out uint size )
		{
			MeshManagerNative.getStatistics( RendererWorld.NativeRoot, out count, out size );
		}

		void RegisterModelImportLoader( Type type )
		{
			// Each loader type needs a public parameterless constructor, since GetConstructor with
			// an empty type array finds only that.
			ConstructorInfo constructor = type.GetConstructor( new Type[ 0 ] );
			ModelImportLoader loader = (ModelImportLoader)constructor.Invoke( new object[ 0 ] );

			// Attributes are also taken from base classes, because inherit is true, and every
			// extension of every attribute maps to this one instance.
			ModelImportLoaderExtensionsAttribute[] attributes = (ModelImportLoaderExtensionsAttribute[])
				loader.GetType().GetCustomAttributes( typeof( ModelImportLoaderExtensionsAttribute ), true );
			foreach( ModelImportLoaderExtensionsAttribute attribute in attributes )
			{
				foreach( string s in attribute.Extensions )
				{
					string ss = s.ToLower();
					// An extension claimed by two loaders is reported through Log.Fatal.
					if( modelImportLoaders.ContainsKey( ss ) )
						Log.Fatal( "MeshManager: RegisterModelImportLoader: Extension \"{0}\" is already registered.", ss );
					modelImportLoaders.Add( ss, loader );
				}
			}
		}

		void RegisterModelImportLoaders( string assemblyFileName )
		{
			Assembly assembly = AssemblyUtils.LoadAssemblyByRealFileName( assemblyFileName );
			Type baseType = typeof( ModelImportLoader );

			foreach( Type type in assembly.GetTypes() )
			{
				// Registers each concrete subclass of ModelImportLoader found in the assembly,
				// skipping the base type and abstract types.
				if( type != baseType && !type.IsAbstract && baseType.IsAssignableFrom( type ) )
					RegisterModelImportLoader( type );
			}
		}

		void RegisterModelImportLoaders()
		{
			//load config
			if( !VirtualFile.Exists( "Definitions/Renderer.config" ) )
				return;
			TextBlock block = TextBlockUtils.LoadFromVirtualFile( "Definitions/Renderer.config" );
			if( block == null )
				return;

			TextBlock loaders = block.FindChild( "modelImportLoaderClassAssemblies" );
			if( loaders != null )
			{
				foreach( TextBlock child in loaders.Children )
				{
					string file = child.GetAttribute( "file" );

					// A file attribute containing "*" is a mask matched in the executable
					// directory; each match is passed on by file name only, like a plain entry.
					if( file.Contains( "*" ) )
					{
						//search by mask
						string[] list = Directory.GetFiles( VirtualFileSystem.ExecutableDirectoryPath, file );
						foreach( string child2 in list )
							RegisterModelImportLoaders( Path.GetFileName( child2 ) );
					}
					else
					{
						//use as single file name
						RegisterModelImportLoaders( file );
					}
				}
			}
		}

		public ICollection<ModelImportLoader> ModelImportLoaders
		{
			get { return modelImportLoaders.Values; }
		}

		public string[] ModelImportFileExtensions
		{
			get { return supportedModelImportFileExtensions; }
		}

		public ModelImportLoader GetModeImportLoaderByExtension( string extension )
		{
			// Removes every dot and lower-cases the text, so ".Obj" and "obj" both find the loader
			// registered as "obj"; an unknown extension gives null.
			extension = extension.Replace( ".", "" ).ToLower();

			ModelImportLoader result;
			if( modelImportLoaders.TryGetValue( extension, out result ) )
				return result;

			return null;
		}

		public Mesh GetByName( string name )
		{
			// Loaded meshes win over created ones with the same name, and the lookup ignores case.
			string name2 = name.ToLower();
			Mesh mesh;
			if( loadedMeshes.TryGetValue( name2, out mesh ) )
				return mesh;
			if( createdMeshes.TryGetValue( name2, out mesh ) )
				return mesh;
			return null;
		}

		public ICollection<Mesh> LoadedMeshes
		{
			get { return loadedMeshes.Values; }
		}

		public ICollection<Mesh> CreatedMeshes
		{
			get { return createdMeshes.Values; }
		}

	}
}
