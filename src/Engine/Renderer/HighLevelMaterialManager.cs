/*
 * Keeps the engine's high-level material templates and materials, both keyed by case-sensitive
 * name. Initialize creates the single instance and registers one template per HighLevelMaterial
 * subclass found in the plugin assemblies listed in Definitions/Renderer.config, then subscribes
 * to SceneManager fog and shadow changes. Materials come from .highmaterial files, from
 * CreateMaterial or from Clone. Each one also gets a plain Material of the same name from
 * MaterialManager, so a name must be free in both managers. Disposing a material removes it from
 * here through RemoveMaterial, and Shutdown disposes whatever remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Engine.Utils;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Class with registered in engine high level material templates and loaded high level materials.
	/// </summary>
	public sealed class HighLevelMaterialManager
	{
		static HighLevelMaterialManager instance;

		//

		Dictionary<string, HighLevelMaterialTemplate> templates = new Dictionary<string, HighLevelMaterialTemplate>();
		/// <summary>
		/// Materials keyed by name. HighLevelMaterial.Dispose removes entries, so code that
		/// disposes materials while enumerating must copy the collection or restart the
		/// enumeration.
		/// </summary>
		Dictionary<string, HighLevelMaterial> materials = new Dictionary<string, HighLevelMaterial>();
		/// <summary>
		/// The next suffix GetUniqueMaterialName tries; it persists between calls, so each search
		/// continues where the last one stopped.
		/// </summary>
		int defaultNameCounter;

		bool needLoadAllMaterialsAtStartup = true;

		//

		public HighLevelMaterialManager()
		{
		}

		/////////////////////////////////////////

		internal static bool Initialize()
		{
			Trace.Assert( instance == null, "HighLevelMaterialManager: instance == null." );
			instance = new HighLevelMaterialManager();

			if( !instance.OnInit() )
			{
				// Shutdown after a failed OnInit still calls OnShutdown. Removing an event handler
				// that was never added has no effect, so the unsubscribe there does no harm.
				Shutdown();
				return false;
			}

			return true;
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.OnShutdown();
				instance = null;
			}
		}

		/////////////////////////////////////////

		bool OnInit()
		{
			//Load plugins
			if( !LoadPlugins() )
				return false;

			// Subscribed only after every template is registered; OnShutdown removes the same
			// handler.
			SceneManager.Instance.FogAndShadowSettingsChanged +=
				new SceneManager.FogAndShadowSettingsChangedDelegate( _FogAndShadowSettingsChanged );

			return true;
		}

		/////////////////////////////////////////

		public bool LoadAllMaterials()
		{
			List<Renderer.HighLevelMaterial> ls;
			// The list of loaded materials is discarded; only success or failure is returned.
			if( !LoadMaterials( "", System.IO.SearchOption.AllDirectories, out ls ) )
				return false;
			return true;
		}

		public bool NeedLoadAllMaterialsAtStartup
		{
			get { return needLoadAllMaterialsAtStartup; }
			set { needLoadAllMaterialsAtStartup = value; }
		}

		/////////////////////////////////////////

		bool LoadPlugins()
		{
			// A missing config file, or one that yields no block, is not an error: the manager
			// simply starts with no templates.
			if( !VirtualFile.Exists( "Definitions/Renderer.config" ) )
				return true;

			TextBlock textBlock = TextBlockUtils.LoadFromVirtualFile( "Definitions/Renderer.config" );
			if( textBlock == null )
				return true;

			//high level material class assemblies
			{
				TextBlock assemblies = textBlock.FindChild( "highLevelMaterialClassAssemblies" );
				if( assemblies != null )
				{
					foreach( TextBlock child in assemblies.Children )
					{
						// Each child names one assembly file. Every type in it that derives from
						// HighLevelMaterial is registered under its short class name, so two
						// plugins with a class of the same name make initialization fail.
						string file = child.GetAttribute( "file" );
						System.Reflection.Assembly assembly = AssemblyUtils.LoadAssemblyByRealFileName( file );

						//add template
						Type baseType = typeof( HighLevelMaterial );
						foreach( Type classType in assembly.GetTypes() )
						{
							if( classType == baseType )
								continue;
							if( !baseType.IsAssignableFrom( classType ) )
								continue;
							if( !RegisterTemplate( classType.Name, classType ) )
								return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Loads all <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> from the specified directory.
		/// </summary>
		/// <param name="directory"></param>
		/// <returns></returns>
		public bool LoadMaterials( string directory, SearchOption searchOption, out List<HighLevelMaterial> loadedMaterials )
		{
			// Stays null if the file listing fails. Afterwards the list holds every material
			// loaded before any failure.
			loadedMaterials = null;

			string path = directory;
			LongOperationCallbackManager.CallCallback( "HighLevelMaterialManager: LoadMaterials: " + path );

			string[] files;
			try
			{
				files = VirtualDirectory.GetFiles( directory, "*.highmaterial", searchOption );
			}
			catch
			{
				Log.Fatal( "HighLevelMaterialManager: LoadMaterials: Getting material files failed." );
				return false;
			}

			loadedMaterials = new List<HighLevelMaterial>( files.Length );

			foreach( string file in files )
			{
				HighLevelMaterial material = LoadMaterial( file );
				// Stops at the first file that fails and returns false; materials loaded before it
				// stay registered and remain in loadedMaterials.
				if( material == null )
					return false;
				loadedMaterials.Add( material );
			}

			return true;
		}

		/// <summary>
		/// Loads a single <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> of the specified file.
		/// </summary>
		/// <remarks></remarks>
		/// <returns>Returns the <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> instance on success, or null on failure.</returns>
		public HighLevelMaterial LoadMaterial( string path )
		{
			LongOperationCallbackManager.CallCallback( "HighLevelMaterialManager: LoadMaterial: " + path );

			TextBlock textBlock = TextBlockUtils.LoadFromVirtualFile( path );
			if( textBlock == null )
				return null;

			// A valid file has exactly one root child, named highLevelMaterial in any letter case.
			// Its data is the material name, and its template attribute names a registered
			// template.
			if( textBlock.Children.Count != 1 )
			{
				Log.Error( "HighLevelMaterialManager: Invalid high material file \"{0}\".", path );
				return null;
			}
			TextBlock materialBlock = textBlock.Children[ 0 ];
			if( string.Compare( materialBlock.Name, "highLevelMaterial", true ) != 0 )
			{
				Log.Error( "HighLevelMaterialManager: Invalid material file \"{0}\".", path );
				return null;
			}

			//get name
			string name = materialBlock.Data;
			if( string.IsNullOrEmpty( name ) )
			{
				string text = "Cannot load material. Empty material name. \n" +
					string.Format( "File: \"{0}\".", path );
				Log.Error( text );
				return null;
			}

			//look for already loaded materials with same name
			if( GetMaterialByName( name ) != null || MaterialManager.Instance.GetByName( name ) != null )
			{
				string file;
				if( GetMaterialByName( name ) != null )
					file = GetMaterialByName( name ).FileName;
				else
					file = MaterialManager.Instance.GetByName( name ).FileName;

				string text = "Cannot load material. " +
					string.Format( "Found two materials with the same name.\n", name ) +
					string.Format( "Material name: \"{0}\"\n", name ) +
					"Files:\n" +
					string.Format( "\"{0}\"\n", path ) +
					string.Format( "\"{0}\"\n", file );
				Log.Error( text );
				return null;
			}

			//get template
			string templateName = materialBlock.GetAttribute( "template" );
			HighLevelMaterialTemplate template = GetTemplateByName( templateName );
			if( template == null )
			{
				Log.Error( "HighLevelMaterialManager: Material template \"{0}\" is not exists ({1}).",
					templateName, path );
				return null;
			}

			//create material
			HighLevelMaterial material = CreateMaterial( name, template );
			// Set before OnLoad and PostCreate so that OnInitBaseMaterial can log the file it is
			// initializing.
			material.FilePath = path;

			if( !material.OnLoad( materialBlock ) )
			{
				// Dispose here also removes the half-built material from the dictionary and frees
				// its plain Material.
				material.Dispose();
				return null;
			}

			if( !material.PostCreate() )
			{
				material.Dispose();
				return null;
			}
			// Tags the plain material with the file it came from; materials made by CreateMaterial
			// or Clone do not get this tag.
			material.BaseMaterial._OwnerHighLevelMaterialFileName = path;

			return material;
		}

		/////////////////////////////////////////

		void OnShutdown()
		{
			SceneManager.Instance.FogAndShadowSettingsChanged -=
				new SceneManager.FogAndShadowSettingsChangedDelegate( _FogAndShadowSettingsChanged );

			//destroy materials
			while( materials.Count != 0 )
			{
				// Dispose removes the material from the dictionary, which would break a running
				// foreach. Each pass therefore disposes one element and breaks, so the next pass
				// starts a fresh enumeration.
				foreach( HighLevelMaterial m in materials.Values )
				{
					m.Dispose();
					break;
				}
			}

			templates.Clear();
		}

		/////////////////////////////////////////

		/// <summary>
		/// Gets the default instance.
		/// </summary>
		public static HighLevelMaterialManager Instance
		{
			get { return instance; }
		}

		/////////////////////////////////////////

		/// <summary>
		/// Gets the <see cref="Engine.Renderer.HighLevelMaterialTemplate">HighLevelMaterialTemplate</see> record with the specified name.
		/// </summary>
		/// <param name="name">The case sensitive name of the <see cref="Engine.Renderer.HighLevelMaterialTemplate">HighLevelMaterialTemplate</see> record to get.</param>
		public HighLevelMaterialTemplate GetTemplateByName( string name )
		{
			// Null or empty names return null before the lookup, since Dictionary throws on a null
			// key.
			if( string.IsNullOrEmpty( name ) )
				return null;

			HighLevelMaterialTemplate template;
			if( !templates.TryGetValue( name, out template ) )
				return null;

			return template;
		}

		/// <summary>
		/// Gets all loaded <see cref="Engine.Renderer.HighLevelMaterialTemplate">HighLevelMaterialTemplate</see> records.
		/// </summary>
		public IEnumerable<HighLevelMaterialTemplate> Templates
		{
			// A live view of the dictionary, not a copy; it changes as templates are registered.
			get { return templates.Values; }
		}

		/////////////////////////////////////////

		/// <summary>
		/// Gets the <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> record with the specified name.
		/// </summary>
		/// <param name="name">The case sensitive name of the <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> record to get.</param>
		public HighLevelMaterial GetMaterialByName( string name )
		{
			// Same null guard as GetTemplateByName; the lookup uses the dictionary's default
			// ordinal, case-sensitive comparison.
			if( string.IsNullOrEmpty( name ) )
				return null;

			HighLevelMaterial material;
			if( !materials.TryGetValue( name, out material ) )
				return null;

			return material;
		}

		/// <summary>
		/// Gets all loaded <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> records.
		/// </summary>
		public ICollection<HighLevelMaterial> Materials
		{
			// A live view; disposing a material while iterating it changes the underlying
			// dictionary.
			get { return materials.Values; }
		}

		/////////////////////////////////////////

		bool RegisterTemplate( string name, Type classType )
		{
			// A duplicate name logs an error and returns false, which LoadPlugins turns into a
			// failed initialization.
			if( GetTemplateByName( name ) != null )
			{
				Log.Error( "HighLevelMaterialManager: RegisterTemplate: Template with name \"{0}\" already exists.",
					name );
				return false;
			}

			HighLevelMaterialTemplate template = new HighLevelMaterialTemplate( name, classType );
			templates.Add( name, template );

			return true;
		}

		public string GetUniqueMaterialName( string prefix )
		{
			while( true )
			{
				// For example, with prefix "Material" and the counter at 3, this tries
				// "Material3", then "Material4" and so on until neither manager knows the name.
				// The counter is not advanced past a returned name, so calling again before
				// creating that material returns the same name.
				string name = prefix + defaultNameCounter;
				if( GetMaterialByName( name ) == null )
					if( !MaterialManager.Instance.Exists( name ) )
						return name;

				//search next
				defaultNameCounter++;
				// Wraps to zero rather than overflowing; after a wrap the search starts again at
				// the low suffixes.
				if( defaultNameCounter == int.MaxValue )
					defaultNameCounter = 0;
			}
		}

		/// <summary>
		/// Creates a new <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> record.
		/// </summary>
		/// <param name="name">The unique name of the <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> record to be created.</param>
		/// <returns>Returns the <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> instance on success, or null on failure.</returns>
		public HighLevelMaterial CreateMaterial( string name, HighLevelMaterialTemplate template )
		{
			if( GetMaterialByName( name ) != null || MaterialManager.Instance.GetByName( name ) != null )
			{
				Log.Fatal( "HighLevelMaterialManager: CreateMaterial: Material with name \"{0}\" already exists.", name );
				return null;
			}

			//create material
			HighLevelMaterial material;

			// GetConstructor with an empty type array finds only a public parameterless
			// constructor, so each template class must declare one.
			System.Reflection.ConstructorInfo ci = template.ClassType.GetConstructor( new Type[] { } );
			material = (HighLevelMaterial)ci.Invoke( new object[] { } );

			{
				material.MaterialName = name;
				material.MaterialTemplate = template;
				// The plain Material gets the same name, which is why the name check above also
				// asks MaterialManager.
				material.BaseMaterialInstance = MaterialManager.Instance.Create( name );
			}
			// PostCreate is not called here; the caller must call it, as LoadMaterial does, before
			// the base material is set up.
			materials.Add( name, material );

			return material;
		}

		/// <summary>
		/// Creates a new <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> record.
		/// </summary>
		/// <param name="name">The unique name of the <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> record to be created.</param>
		/// <returns>Returns the <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> instance on success, or null on failure.</returns>
		public HighLevelMaterial CreateMaterial( string name, string templateName )
		{
			HighLevelMaterialTemplate template = GetTemplateByName( templateName );
			if( template == null )
			{
				Log.Fatal( "HighLevelMaterialManager: Template \"{0}\" not exists", templateName );
				return null;
			}

			return CreateMaterial( name, template );
		}

		public HighLevelMaterial Clone( HighLevelMaterial sourceMaterial, string newName )
		{
			if( GetMaterialByName( newName ) != null || MaterialManager.Instance.GetByName( newName ) != null )
			{
				Log.Fatal( "HighLevelMaterialManager: Clone: Material with name \"{0}\" already exists.", newName );
				return null;
			}

			//create material
			HighLevelMaterial material;

			// The clone uses the source's template class, so it has the same concrete type as the
			// source.
			System.Reflection.ConstructorInfo ci = sourceMaterial.MaterialTemplate.ClassType.GetConstructor( new Type[] { } );
			material = (HighLevelMaterial)ci.Invoke( new object[] { } );

			{
				material.MaterialName = newName;
				material.MaterialTemplate = sourceMaterial.MaterialTemplate;
				material.BaseMaterialInstance = MaterialManager.Instance.Create( newName );
			}
			materials.Add( newName, material );

			// OnClone runs after registration, and PostCreate is again left to the caller.
			material.OnClone( sourceMaterial );

			return material;
		}

		internal void RemoveMaterial( HighLevelMaterial material )
		{
			// Keyed by the material's name; called from HighLevelMaterial.Dispose.
			materials.Remove( material.Name );
		}

		/////////////////////////////////////////

		/// <summary>
		/// Reads <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> name without loading the material.
		/// </summary>
		/// <param name="virtualFileName"></param>
		/// <returns></returns>
		public string ReadMaterialNameFromFile( string virtualFileName )
		{
			string result = "";

			if( !VirtualFile.Exists( virtualFileName ) )
			{
				Log.Warning( "Material file not exists \"{0}\".", virtualFileName );
				return "";
			}

			try
			{
				string sourceFileName;
				TextBlock parentTextBlock = TextBlockUtils.LoadFromVirtualFile( virtualFileName, out sourceFileName );
				if( parentTextBlock == null )
					throw new Exception();

				if( parentTextBlock.Children.Count == 0 )
					throw new Exception();

				// Only the first root child is checked here, while LoadMaterial also requires it
				// to be the only child.
				TextBlock block = parentTextBlock.Children[ 0 ];

				if( string.Compare( block.Name, "highLevelMaterial", true ) != 0 )
					throw new Exception();

				result = block.Data;
			}
			catch
			{
				Log.Warning( "Invalid high level material file \"{0}\".", virtualFileName );
				return "";
			}

			return result;
		}

		/// <summary>
		/// Reads <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> data source without loading the material.
		/// </summary>
		/// <param name="virtualFileName"></param>
		/// <returns></returns>
		public string ReadMaterialDataSourceFromFile( string virtualFileName )
		{
			// Every failure, including a missing file, returns an empty string without logging,
			// unlike ReadMaterialNameFromFile.
			if( !VirtualFile.Exists( virtualFileName ) )
				return "";

			try
			{
				string sourceFileName;
				TextBlock parentTextBlock = TextBlockUtils.LoadFromVirtualFile( virtualFileName, out sourceFileName );
				if( parentTextBlock == null )
					return "";

				if( parentTextBlock.Children.Count == 0 )
					return "";

				TextBlock block = parentTextBlock.Children[ 0 ];

				if( string.Compare( block.Name, "highLevelMaterial", true ) != 0 )
					return "";

				return block.GetAttribute( "dataSource" );
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Saves <see cref="Engine.Renderer.HighLevelMaterial">HighLevelMaterial</see> as file.
		/// Serializes all settings.
		/// </summary>
		/// <param name="material"></param>
		/// <param name="realFileName"></param>
		/// <returns></returns>
		public bool SaveMaterial( HighLevelMaterial material, string realFileName )
		{
			TextBlock textBlock = new TextBlock();

			// Writes the same shape LoadMaterial reads: one highLevelMaterial block holding the
			// name as its data and the template attribute, followed by whatever the subclass adds
			// in OnSave.
			TextBlock materialBlock = textBlock.AddChild( "highLevelMaterial", material.Name );
			materialBlock.SetAttribute( "template", material.Template.Name );

			material.OnSave( materialBlock );

			//save file
			try
			{
				// realFileName is a real disk path, not a virtual one; StreamWriter creates or
				// overwrites the file.
				using( StreamWriter writer = new StreamWriter( realFileName ) )
				{
					writer.Write( textBlock.DumpToString() );
				}
			}
			catch( Exception e )
			{
				Log.Error( "Unable to save file \"{0}\" ({1}).", realFileName, e.Message );
				return false;
			}


			return true;
		}

		void _FogAndShadowSettingsChanged( bool fogModeChanged, bool shadowTechniqueChanged )
		{
			if( fogModeChanged )
			{
				// On a fog mode change, every GUI renderer that is not the screen is flushed;
				// screen renderers are left as they are.
				foreach( GuiRenderer guiRenderer in RendererWorld.Instance.guiRenderers )
				{
					if( !guiRenderer.IsScreen )
						guiRenderer.FlushAll();
				}
			}

			// Handlers work on a copy, so a material created or disposed during the notification
			// cannot invalidate the enumeration of the dictionary.
			HighLevelMaterial[] materials2 = new HighLevelMaterial[ materials.Count ];
			materials.Values.CopyTo( materials2, 0 );
			foreach( HighLevelMaterial material in materials2 )
				material.OnFogAndShadowSettingsChanged( fogModeChanged, shadowTechniqueChanged );
		}
	}
}
