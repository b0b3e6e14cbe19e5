using System;
using System.Collections.Generic;
using Engine.FileSystem;
using System.IO;
using Engine.Utils;
using System.Diagnostics;

namespace Engine.Renderer
{
	/// <summary>
	/// Manages the organization and loading of Material objects.
	/// </summary>
	///<remarks>
	///<para>
	///In an OGRE application, there are a large number of materials used by the scene objects. These materials are 
	///managed using scripts with a very intuitive and easy to learn format. This class manages this material and related effect resources
	///including loading them, parsing the scripts and storing them so they can be searched by name.
	///</para>
	///<para>
	///A 'Material' is a set of parameters which govern how
	///an object in the scene is rendered. It specifies the colour of ambient, diffuse, specular, emissive
	///light in the scene, sets whether or not each object is affected by lights, determines how the material should
	///appear when different ordered hardware lights hit them, how the object should be blended into the existing scene
	///when rendered, which textures are to be used for the object, and also the technique to use when
	///rendering (which allows for fallback should a card be not able to handle some advanced effect). The
	///programmer authoring a scene can use one of 2 approaches when setting the material for an object - they
	///can alter the visual properties of an object yourself on a 'self-contained' basis, so that when you
	///alter properties like the surface colour, or add a texture, these properties load immediately and
	///specifically to that particular object. This sets up the material data as a unique instance which is owned by
	///that object alone - for convenience, multiple entities can share this 'self-contained' material. 
	///Alternatively, the programmer can predefine a material in a .overlay script ready for use by any object
	///in the scene.
	///The former method is more flexible, but the latter has more advantages in that it keeps your scripts
	///tidy and, more importantly, gives you the ability to alter the properties of a material after you've set
	///it, and have all the objects which use that material dynamically update. This can be used for
	///some nice effects.
	///</para>
	///<para>
	///A Material defines how objects are rendered rather than containing the specific description of the objects
	///themselves. That is, one material can be applied to several different object instances. In addition, the same material
	///can be applied to any type of geometry, whether it's a BillboardSet or a mesh. In order to modify the basic properties
	///of a material you have to call Material.GetTechnique(n) to get a 'technique' (there is only 1 built in technique in OGRE
	///without you writing more), then you call Technique.GetPass(n) to get one of the passes for that material. More simple
	///examples would use the syntax
	///<br/>
	///<code>Renderer.MaterialManager.Instance.GetByName("BaseWhite").Techniques[0].Passes[0].Diffuse = color;</code>
	///</para>
	///</remarks>
	public sealed class MaterialManager
	{

		Dictionary<string, Material> materialList = new Dictionary<string, Material>();
		int createUniqueNameCounter;
		static MaterialManager instance;

		internal MaterialManager()
		{
		}

		internal static void Initialize()
		{
			Trace.Assert( instance == null );
			instance = new MaterialManager();

			instance.Init();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.DisposeAllMaterials();
				instance = null;
			}
		}

		///<summary>Called by Root to create default resources.</summary>
		void Init()
		{
			SetDefaultTextureFiltering( TextureFilterOptions.Trilinear );
		}

		void DisposeAllMaterials()
		{
			while( materialList.Count != 0 )
			{
				var e = materialList.GetEnumerator();
				e.MoveNext();
				Material material = e.Current.Value;
				material.Dispose();
			}
		}

		/// <summary>Gets the singleton instance of this object</summary>
		public static MaterialManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Retrieves a pointer to the named material.
		/// </summary>
		unsafe public Material GetByName( string name )
		{
			//Find first in my own cache.
			if( string.IsNullOrEmpty( name ) )
				return null;

			Material result;
			if( materialList.TryGetValue( name, out result ) )
				return result;

			unsafe
			{
				//check exists
				OgreInterop2.MaterialPtrInterop* mat = (OgreInterop2.MaterialPtrInterop*)OgreInterop2.MaterialManager2.getByName( RendererWorld.NativeRoot, name );
				if( mat != null )
				{
					result = new Material( mat, true );
					materialList.Add( name, result );
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns whether a given material exists in the system.
		/// </summary>
		unsafe public bool Exists( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return false;

			if( materialList.ContainsKey( name ) )
				return true;

			bool exists = OgreInterop2.MaterialManager2.exists( RendererWorld.NativeRoot, name );
			if( exists )
				GetByName( name );
			return exists;
		}

		unsafe public Material Create( string name )
		{
			OgreInterop2.MaterialPtrInterop* ptr = (OgreInterop2.MaterialPtrInterop*)OgreInterop2.MaterialManager2.create( RendererWorld.NativeRoot, name );
			OgreInterop2.MaterialPtrInterop.removeAllTechniques( ptr );
			return RegisterMaterial( ptr, true );
		}

		unsafe public Material Clone( Material sourceMaterial, string newName )
		{
			OgreInterop2.MaterialPtrInterop* mat = (OgreInterop2.MaterialPtrInterop*)OgreInterop2.MaterialPtrInterop.clone( sourceMaterial.nativeMaterial, newName );
			if( mat == null )
				return null;
			Material result = RegisterMaterial( mat, true );

			//fix textures
			foreach( Technique tech in result.Techniques )
			{
				foreach( Pass pass in tech.Passes )
				{
					foreach( TextureUnitState texture in pass.TextureUnitStates )
					{
						if( texture.TextureNameAlias.Length == 1 )
							texture.TextureNameAlias = "";
					}
				}
			}

			return result;
		}

		public string GetUniqueName( string prefix )
		{
			while( true )
			{
				string name = prefix + createUniqueNameCounter.ToString();
				if( GetByName( name ) == null )
					return name;

				//generate a new test name
				createUniqueNameCounter++;

				if( createUniqueNameCounter == int.MaxValue )
					createUniqueNameCounter = 0;
			}
		}

		unsafe public void UnloadMaterial( string name )
		{
			Material material = GetByName( name );

			if( material == null )
				return;

			material.Dispose();

			OgreInterop2.MaterialManager2.unload( RendererWorld.NativeRoot, name );
			OgreInterop2.MaterialManager2.remove( RendererWorld.NativeRoot, name );
		}

		unsafe public void ParseFile( string fileName )
		{
			fileName = fileName.Replace( '/', '\\' );

			//read data
			try
			{
				VirtualFileStream stream = VirtualFile.Open( fileName );
				using( stream )
				{
					int dataLength = (int)stream.Length;
					byte[] data = new byte[ dataLength ];
					stream.Read( data, 0, dataLength );

					fixed( byte* pData = data )
					{
						IntPtr message;
						if( !OgreInterop2.MaterialManager2.parseScript( RendererWorld.NativeRoot, fileName, pData, dataLength, out message ) )
						{
							string error = OgreInterop2.NativeBridge.ReadOutString( message );
							Log.Warning( "MaterialManager: Parsing file failed \"{0}\" ({1}).", fileName, error );
						}
					}
				}
			}
			catch( Exception e )
			{
				Log.Error( "Reading file failed \"{0}\" ({1}).", fileName, e.Message );
			}
		}

		unsafe public void SetDefaultTextureFiltering( TextureFilterOptions filterOptions )
		{
			OgreInterop2.MaterialManager2.setDefaultTextureFiltering( RendererWorld.NativeRoot, filterOptions );
		}

		unsafe public int DefaultAnisotropy
		{
			set { OgreInterop2.MaterialManager2.setDefaultAnisotropy( RendererWorld.NativeRoot, value ); }
			get { return OgreInterop2.MaterialManager2.getDefaultAnisotropy( RendererWorld.NativeRoot ); }
		}

		public string[] ReadMaterialNamesFromFile( string fileName )
		{
			List<string> names = new List<string>();

			if( !VirtualFile.Exists( fileName ) )
			{
				Log.Warning( "Material file not exists \"{0}\".", fileName );
				return new string[ 0 ];
			}

			Stream stream = null;
			StreamReader reader = null;
			try
			{
				//open input
				stream = VirtualFile.Open( fileName );
				reader = new StreamReader( stream );

				string line;
				while( !reader.EndOfStream )
				{
					line = reader.ReadLine();
					string[] tokens = line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );

					if( tokens.Length >= 2 && tokens[ 0 ] == "material" )
						names.Add( tokens[ 1 ] );
				}
			}
			catch( Exception )
			{
				Log.Warning( "Invalid material file \"{0}\".", fileName );
				return new string[ 0 ];
			}
			finally
			{
				if( reader != null )
					reader.Dispose();
				if( stream != null )
					stream.Close();
			}

			return names.ToArray();
		}

		static void GetMaterial( string name )
		{
			instance.GetByName( name );
		}

		unsafe internal Material RegisterMaterial( OgreInterop2.MaterialPtrInterop* nativePtr, bool internalCreating )
		{
			string name = OgreInterop2.NativeBridge.ReadOutString( OgreInterop2.MaterialPtrInterop.getName( nativePtr ) );

			Material result;
			if( !materialList.TryGetValue( name, out result ) )
			{
				result = new Material( nativePtr, internalCreating );
				materialList.Add( name, result );
			}
			return result;
		}

		unsafe internal void RemoveMaterial( Material material, bool internalCreating )
		{
			var name = material.Name;
			materialList.Remove( name );

			if( internalCreating )
			{
				OgreInterop2.MaterialManager2.unload( RendererWorld.NativeRoot, name );
				OgreInterop2.MaterialManager2.remove( RendererWorld.NativeRoot, name );
			}
		}

		public unsafe IEnumerable<Material> Materials
		{
			get
			{
				if( !enumeratedMaterialsAll )
				{
					OgreInterop2.MaterialManager2.getMaterialsNotEmptyNameAndNotManuallyLoaded( RendererWorld.NativeRoot,
						new OgreInterop2.MaterialManager2.getMaterialsNotEmptyNameAndNotManuallyLoadedDelegate( GetMaterial ) );
					enumeratedMaterialsAll = true;
				}

				return materialList.Values;
			}
		}
		bool enumeratedMaterialsAll;

		/// <summary>
		/// Gets the number of material definitions that have been parsed by the system, but not yet used.
		/// </summary>
		/// <remarks>
		/// You can use this method to monitor the balance between scripts being parsed and
		/// materials that are actually used.
		/// </remarks>
		/// <returns>Number of material definitions that are still to be queried by name.</returns>
		/// <seealso cref="Material"/>
		unsafe public int GetMaterialCount()
		{
			return OgreInterop2.MaterialManager2.getMaterialCount( RendererWorld.NativeRoot );
		}
	}
}
