/*
 * Keeps one process-wide registry of meshes, split into meshes loaded from resources and meshes
 * built in code (planes, curved planes, manual meshes), each keyed by lowercase name and backed by
 * a native mesh manager. Init must run once before Instance is used. It finds model import loaders
 * in installed extension components, registers each loader under its declared file extensions and
 * caches the extension list. Name lookups try loaded meshes first, then created ones, and Remove
 * is how a disposing mesh leaves both its dictionary and the native manager. Shutdown disposes all
 * loaded meshes, then all created ones, and clears Instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Renderer.ModelImporting;
using Engine.Utils;

namespace Engine.Renderer
{
	public unsafe sealed class MeshManager
	{
		/// <summary>
		/// Single shared manager; it is null before Init and again after Shutdown, and Instance
		/// returns it as it stands.
		/// </summary>
		static MeshManager instance;

        /// <summary>
        /// Distinct registered extensions, lowercase and without dots, filled by Init2.
        /// </summary>
        string[] modelImportFileExtensions;

		/// <summary>
		/// Keyed by lowercase name, so names that differ only in case map to one mesh. The loaded
		/// dictionary holds file-loaded meshes; the created dictionary holds meshes built by the
		/// Create methods.
		/// </summary>
		Dictionary<string, Mesh> loadedMeshes = new Dictionary<string, Mesh>();
		Dictionary<string, Mesh> createdMeshes = new Dictionary<string, Mesh>();

        /// <summary>
        /// One loader instance appears under several keys when its attributes list several
        /// extensions.
        /// </summary>
        Dictionary<string, ModelImportLoader> modelImportLoadersByFileExtension = new Dictionary<string, ModelImportLoader>();

		internal MeshManager()
		{
		}

		internal static void Init()
		{
			// Asserts that Init is not called a second time without a Shutdown in between.
			Trace.Assert( instance == null );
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
            // Loaders must be registered before the extension array is built from their keys.
            RegisterModelImportLoaders();

            //process modelImportFileExtensions property
            List<string> list = new List<string>();
            foreach( string extension in modelImportLoadersByFileExtension.Keys )
            {
                if( !list.Contains( extension ) )
                    list.Add( extension );
            }
            modelImportFileExtensions = list.ToArray();
		}

		void Shutdown2()
		{
            DisposeLoadedMeshes();

            // The loop ends only when the dictionary is empty, so each Dispose has to remove its
            // own entry, as Remove does. A new enumerator is taken on each pass because the
            // previous one is invalid once the dictionary has changed.
            while( createdMeshes.Count != 0 )
            {
                Dictionary<string, Mesh>.Enumerator enumerator = createdMeshes.GetEnumerator();
                enumerator.MoveNext();
                enumerator.Current.Value.Dispose();
            }
		}

		public static MeshManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Returns the cached mesh when the lowercase name is already loaded. Otherwise it asks the
		/// native manager using the name as given, records the wrapper as loaded and, when asked to
		/// and the file system is not deployed, checks its model import options. Returns null for a
		/// null or empty name, or when native loading fails.
		/// </summary>
		public Mesh _LoadInternal( string name, bool checkDataSource )
		{
			if( string.IsNullOrEmpty( name ) )
				return null;

			// The progress callback fires on every call, even when the mesh comes from the cache.
			LongOperationCallbackManager.CallCallback( "MeshManager: Load: " + name );

            string nameLower = name.ToLower();
            Mesh mesh;
			if( !loadedMeshes.TryGetValue( nameLower, out mesh ) )
			{
                C.Mesh* cmesh = (C.Mesh*)C.MeshManager.load( RendererWorld.nativePointer, name );
                if( cmesh == null )
					return null;

				mesh = new Mesh( cmesh );

				loadedMeshes.Add( nameLower, mesh );

				// Remove uses this flag to choose loadedMeshes over createdMeshes.
				mesh.loaded = true;

                if( checkDataSource && !VirtualFileSystem.Deployed )
                    mesh.CheckModelImportOptions();
			}

			return mesh;
		}

		public Mesh Load( string name )
		{
			// Public loads always request the data-source check.
			return _LoadInternal( name, true );
		}

		public Mesh CreatePlane( string name, Plane plane, Vec2 size, Vec2I segments, bool normals, int numTexCoordSets, Vec2 tile, Vec3 upVector )
		{
			// A name already used by a loaded or created mesh, in any letter case, is reported
			// through Log.Fatal.
			if( GetByName( name ) != null )
				Log.Fatal( "MeshManager: CreatePlane: The mesh with name \"{0}\" is already exists.", name );

			C.Mesh* cmesh = (C.Mesh*)C.MeshManager.createPlane( RendererWorld.nativePointer, name, ref plane, size.X, size.Y, segments.X, segments.Y, normals, numTexCoordSets, tile.X, tile.Y, ref upVector );
			Mesh mesh = new Mesh( cmesh );
			// Meshes built here never have the loaded flag set, so Remove takes them out of
			// createdMeshes.
			createdMeshes.Add( name.ToLower(), mesh );
			return mesh;
		}

		public Mesh CreateCurvedIllusionPlane( string name, Plane plane, Vec2 size, float curvature, Vec2I segments, bool normals,
			int numTexCoordSets, Vec2 tile, Vec3 upVector, Quat orientation, int ySegmentsToKeep )
		{
			if( GetByName( name ) != null )
				Log.Fatal( "MeshManager: CreateCurvedIllusionPlane: The mesh with name \"{0}\" is already exists.", name );

			C.Quat cOrientation;
			// The managed quaternion is converted to the native layout before the call.
			C.Quat.FromManaged( ref orientation, out cOrientation );

			C.Mesh* cmesh = (C.Mesh*)C.MeshManager.createCurvedIllusionPlane( RendererWorld.nativePointer, name, ref plane, size.X, size.Y, 
				curvature, segments.X, segments.Y, normals, numTexCoordSets, tile.X, tile.Y, ref upVector, ref cOrientation, ySegmentsToKeep );

			Mesh mesh = new Mesh( cmesh );
			createdMeshes.Add( name.ToLower(), mesh );
			return mesh;
		}

		/// <summary>
		/// Tries the prefix followed by 0, 1, 2 and so on until Exists reports the name as free.
		/// With prefix "Plane" and Plane0 and Plane1 taken, it returns Plane2.
		/// </summary>
		public string GetUniqueName( string prefix )
		{
			int n = 0;
			while( true )
			{
				string name = prefix + n.ToString();
				if( !Exists( name ) )
					return name;
				n++;
			}
		}

		/// <summary>
		/// Same pattern as in Shutdown2: it relies on each Dispose removing its mesh from
		/// loadedMeshes.
		/// </summary>
		public void DisposeLoadedMeshes()
		{
			while( loadedMeshes.Count != 0 )
			{
				Dictionary<string, Mesh>.Enumerator enumerator = loadedMeshes.GetEnumerator();
				enumerator.MoveNext();
				enumerator.Current.Value.Dispose();
			}
		}
		
        public Mesh CreateManual( string name )
		{
			if( GetByName( name ) != null )
				Log.Fatal( "MeshManager: CreateManual: The mesh with name \"{0}\" is already exists.", name );
            C.Mesh* cmesh = (C.Mesh*)C.MeshManager.createManual( RendererWorld.nativePointer, name );
            // A null native result is passed back to the caller as null.
            if( cmesh == null )
                return null;
            Mesh mesh = new Mesh( cmesh );
            createdMeshes.Add( name.ToLower(), mesh );
            return mesh;
		}

		public bool SaveToFile( Mesh mesh, string realFileName )
		{
            IntPtr error;
            // The native call reports failure details through an error string. The boolean result
            // is returned either way, and a warning is logged whenever a message came back.
            bool result = C.MeshManager.saveToFile( RendererWorld.nativePointer, mesh.nativePointer, realFileName, out error );

            string errorString = C.NativeString.ToManaged( error ); 
            if( errorString != null )
            {
                Log.Warning( string.Format( "MeshManager.SaveToFile: Saving file failed \"{0}\" ({1}).",
                    realFileName, errorString ) );
            }
            
            return result;
        }

		internal void Remove( Mesh mesh )
		{
			string nameLower = mesh.Name.ToLower();

			// Both branches remove the native mesh; only the dictionary they update differs.
			if( mesh.loaded )
			{
				loadedMeshes.Remove( nameLower );
				C.MeshManager.remove( RendererWorld.nativePointer, mesh.nativePointer );
			}
			else
			{
				createdMeshes.Remove( nameLower );
				C.MeshManager.remove( RendererWorld.nativePointer, mesh.nativePointer );
			}
		}

		/// <summary>
		/// True when a created mesh has this name in any case, or when the native manager knows a
		/// resource under the name as given or in lowercase.
		/// </summary>
		internal bool Exists( string name )
		{
			string name2 = name.ToLower();

			if( createdMeshes.ContainsKey( name2 ) )
				return true;

			if( C.MeshManager.resourceExists( RendererWorld.nativePointer, name ) )
				return true;
			if( C.MeshManager.resourceExists( RendererWorld.nativePointer, name2 ) )
				return true;

			return false;
		}

		public void GetStatistics( out uint count, out uint size )
		{
			C.MeshManager.getStatistics( RendererWorld.nativePointer, out count, out size );
		}

		void RegisterModelImportLoader( Type type )
		{
			// The type needs a public parameterless constructor. One instance serves every
			// extension listed by the type's attributes, inherited attributes included.
			ConstructorInfo c = type.GetConstructor( new Type[] { } );
			ModelImportLoader instance = (ModelImportLoader)c.Invoke( new object[] { } );

            ModelImportLoaderExtensionsAttribute[] attributes = (ModelImportLoaderExtensionsAttribute[])
                instance.GetType().GetCustomAttributes( typeof( ModelImportLoaderExtensionsAttribute ), true );
            foreach( ModelImportLoaderExtensionsAttribute att in attributes )
			{
				string[] extensions = att.Extensions;
				foreach( string extension in extensions )
				{
                    string extensionLower = extension.ToLower();

                    // A second loader claiming an extension that is already registered, compared
                    // in lowercase, is reported through Log.Fatal.
                    if( modelImportLoadersByFileExtension.ContainsKey( extensionLower ) )
						Log.Fatal( "MeshManager: RegisterModelImportLoader: Extension \"{0}\" is already registered.", extensionLower );

                    modelImportLoadersByFileExtension.Add( extensionLower, instance );
				}
			}
		}

		void RegisterModelImportLoaders()
		{
            List<Assembly> assemblies = new List<Assembly>();

            // Only extension components without templates are searched, and each assembly is
            // collected once even if several entry points name it.
            EngineComponentManager.ComponentInfo[] components = EngineComponentManager.Instance.GetComponentsByType(
                EngineComponentManager.ComponentTypeFlags.ExtensionWithoutTemplates, true );
            foreach( EngineComponentManager.ComponentInfo component in components )
            {
                foreach( var entryPoint in component.GetAllEntryPointsForThisPlatform() )
                {
                    Assembly assembly = AssemblyUtils.LoadAssemblyByRealFileName( entryPoint.Path, false );
                    if( !assemblies.Contains( assembly ) )
                        assemblies.Add( assembly );
                }
            }

            Type type2 = typeof( ModelImportLoader );

            foreach( Assembly assembly in assemblies )
            {
                Type[] types;
                types = assembly.GetTypes();

                foreach( Type type in types )
                {
                    // The base loader type itself and abstract types are skipped; every other type in
                    // these assemblies that is assignable to it gets registered.
                    if( type == type2 || type.IsAbstract )
                        continue;

                    if( type2.IsAssignableFrom( type ) )
                        RegisterModelImportLoader( type );
                }
            }
		}

		public ICollection<ModelImportLoader> ModelImportLoaders
		{
			get { return modelImportLoadersByFileExtension.Values; }
		}

        public string[] ModelImportFileExtensions
        {
            get { return modelImportFileExtensions; }
        }

        /// <summary>
        /// Removes every dot and lowercases, so ".FBX" and "fbx" find the same loader. Returns null
        /// when no loader is registered for the extension.
        /// </summary>
        public ModelImportLoader GetModeImportLoaderByExtension( string extension )
		{
            extension = extension.Replace( ".", "" );

            extension = extension.ToLower();
            ModelImportLoader result;
			if( modelImportLoadersByFileExtension.TryGetValue( extension, out result ) )
				return result;
			return null;
		}

		/// <summary>
		/// A loaded mesh wins over a created mesh with the same lowercase name.
		/// </summary>
		public Mesh GetByName( string name )
		{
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
