/*
 * Holds the settings for turning a scene file into engine meshes, skeletons, materials and
 * textures, reads and writes them as TextBlock attributes, and writes the output files.
 * LoadFromTextBlock and SaveToTextBlock store only values that differ from the field defaults, and
 * hand each child block to an ImportObject, which here is always an ImportMesh. GenerateFiles
 * checks IsValid, then builds a name table for every scene material and lets each ImportMesh write
 * its skeleton and mesh and mark the materials its submeshes use. It then writes the marked
 * materials, collecting the textures they reference, and last copies or converts those textures.
 * GetOutputVirtualFileNames runs the same sequence without writing anything, so the two must
 * change together.
 */
#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Renderer.DDSFormat;

#endregion

namespace Engine.Renderer.ModelImporting
{
	/// <summary>
	/// Model import settings.
	/// </summary>
	public class ModelImportConfiguration
	{
		/// <summary>
		/// Virtual path of the configuration itself, set only by the constructor. Its directory is
		/// the fallback output directory for meshes, materials and textures, and it is written into
		/// every generated mesh and material as their data source.
		/// </summary>
		string fileName = "";

		//general
		string sourceFile = "";
		/// <summary>
		/// Multiplies vertex positions in SaveMergedMesh and root bone scale in SaveSkeleton; saved
		/// only when it differs from 1.
		/// </summary>
		float outputScale = 1;

		//objects
		List<ImportObject> objects = new List<ImportObject>();

		//mesh
		string overrideMeshDirectory = "";
		/// <summary>
		/// Upper limit on texture coordinate channels written per submesh: the written count is the
		/// smaller of this and the scene mesh's own count. The setter turns negative values into 0,
		/// and the file keeps it only when it is not 4.
		/// </summary>
		int maxTexCoordChannelCount = 4;

		//materials
		bool generateMaterials = true;
		/// <summary>
		/// When empty, materials are written next to the configuration file; the same rule is
		/// repeated in CalculateMaterialOutputFileNames, GenerateMaterial and GenerateFiles.
		/// </summary>
		string overrideMaterialDirectory = "";
		/// <summary>
		/// Prepended after renaming, so scene material "Wood" renamed to "Oak" with prefix "Crate_"
		/// becomes "Crate_Oak", which is both the submesh material name and the ".highMaterial"
		/// file name.
		/// </summary>
		string materialsNamePrefix = "";
		/// <summary>
		/// Pairs with an empty original or new name are ignored when the rename tables are built,
		/// and for a repeated original name the later pair wins because the table is filled by
		/// index assignment.
		/// </summary>
		List<RenameMaterialItem> renameMaterials = new List<RenameMaterialItem>();

		//textures
		bool generateTextures = false;
		/// <summary>
		/// When empty, textures go next to the configuration file; GetTextureVirtualFileName also
		/// uses it to decide whether material texture paths can be written as ".\\" relative paths.
		/// </summary>
		string overrideTextureDirectory = "";
		/// <summary>
		/// Target format for textures marked as base maps in material parameters; Original keeps
		/// the source file name and extension.
		/// </summary>
		MapFormats baseMapFormat = MapFormats.Original;
		MapFormats normalMapFormat = MapFormats.Original;
		/// <summary>
		/// Used by SaveToTextBlock to omit the two format attributes when they equal these values;
		/// they must stay equal to the field initializers above.
		/// </summary>
		const MapFormats defaultBaseMapFormat = MapFormats.Original;
		const MapFormats defaultNormalMapFormat = MapFormats.Original;

		/// <summary>
		/// Original means copy the texture unchanged; every other value decides the output
		/// extension through GetFileExtension and, for the DDS values, the compression passed to
		/// DDSImageManager in GenerateTexture.
		/// </summary>
		[TypeConverter( typeof( LocalizedEnumConverter ) )]
		public enum MapFormats
		{
			[LocalizedDisplayName( "Original", "ModelImportConfiguration" )]
			Original = 0,
			TGA,
			JPG,
			PNG,
			DDS_DXT1,
			DDS_DXT5,
			DDS_3DC,
			DDS_ARGB,
		}

		/// <summary>
		/// Internal, so configurations are only created from within this assembly; the file name
		/// cannot be changed afterwards.
		/// </summary>
		internal ModelImportConfiguration( string fileName )
		{
			this.fileName = fileName;
		}

		[Browsable( false )]
		public string FileName
		{
			get { return fileName; }
		}

		//general

		[LocalizedCategory( "_General", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "SourceFile", "ModelImportConfiguration" )]
		[Editor( typeof( Editor3DModelSourceUITypeEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
		public string SourceFile
		{
			get { return sourceFile; }
			set { sourceFile = value; }
		}

		[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "OutputScale", "ModelImportConfiguration" )]
		[DefaultValue( 1.0f )]
		public float OutputScale
		{
			get { return outputScale; }
			set { outputScale = value; }
		}

		//objects

		[Browsable( false )]
		public IList<ImportObject> Objects
		{
			// Read-only wrapper over the live list: objects are added through CreateMeshObject or
			// LoadFromTextBlock and removed through RemoveObject.
			get { return objects.AsReadOnly(); }
		}

		/// <summary>
		/// Maps a child block name under "objects" to the ImportObject type to create; only "mesh"
		/// is known, and null lets LoadFromTextBlock warn and skip the block.
		/// </summary>
		Type GetImportObjectTypeByBlockName( string blockName )
		{
			if( blockName == "mesh" )
				return typeof( ImportMesh );
			return null;
		}

		/// <summary>
		/// Reverse of GetImportObjectTypeByBlockName; the two must list the same names, or saved
		/// objects could not be read back. Any other type is a fatal log.
		/// </summary>
		string GetBlockNameByImportObject( ImportObject importObject )
		{
			if( importObject is ImportMesh )
				return "mesh";

			Log.Fatal( "ModelImportConfiguration: GetBlockNameByImportObject: Not implemented type." );
			return null;
		}

		/// <summary>
		/// Clears the object list first, but every scalar whose attribute is missing keeps its
		/// current value rather than being reset, and rename items are appended to whatever the
		/// list already holds. Bad int, float or bool text throws out of this method; bad map
		/// format names are ignored. In the shown code it never returns false.
		/// </summary>
		public bool LoadFromTextBlock( TextBlock block )
		{
			RemoveAllObjects();

			//general
			if( block.IsAttributeExist( "sourceFile" ) )
				sourceFile = block.GetAttribute( "sourceFile" );
			// Parsed with the current culture, the same culture SaveToTextBlock uses when writing
			// the value with ToString.
			if( block.IsAttributeExist( "outputScale" ) )
				outputScale = float.Parse( block.GetAttribute( "outputScale" ) );

			//mesh
			if( block.IsAttributeExist( "overrideMeshDirectory" ) )
				overrideMeshDirectory = block.GetAttribute( "overrideMeshDirectory" );
			if( block.IsAttributeExist( "maxTexCoordChannelCount" ) )
				maxTexCoordChannelCount = int.Parse( block.GetAttribute( "maxTexCoordChannelCount" ) );

			//materials
			if( block.IsAttributeExist( "generateMaterials" ) )
				generateMaterials = bool.Parse( block.GetAttribute( "generateMaterials" ) );
			if( block.IsAttributeExist( "overrideMaterialDirectory" ) )
				overrideMaterialDirectory = block.GetAttribute( "overrideMaterialDirectory" );
			if( block.IsAttributeExist( "materialsNamePrefix" ) )
				materialsNamePrefix = block.GetAttribute( "materialsNamePrefix" );

			// Each child of "renameMaterials" becomes one pair; the child names themselves are not
			// checked.
			TextBlock renameMaterialsBlock = block.FindChild( "renameMaterials" );
			if( renameMaterialsBlock != null )
			{
				foreach( TextBlock itemBlock in renameMaterialsBlock.Children )
				{
					RenameMaterialItem item = new RenameMaterialItem();
					item.OriginalName = itemBlock.GetAttribute( "originalName" );
					item.NewName = itemBlock.GetAttribute( "newName" );
					renameMaterials.Add( item );
				}
			}

			//textures
			if( block.IsAttributeExist( "generateTextures" ) )
				generateTextures = bool.Parse( block.GetAttribute( "generateTextures" ) );
			if( block.IsAttributeExist( "overrideTextureDirectory" ) )
				overrideTextureDirectory = block.GetAttribute( "overrideTextureDirectory" );
			if( block.IsAttributeExist( "baseMapFormat" ) )
			{
				// An unrecognized format name leaves the previous value in place instead of
				// failing the whole load.
				try
				{
					baseMapFormat = (MapFormats)Enum.Parse( typeof( MapFormats ), block.GetAttribute( "baseMapFormat" ) );
				}
				catch
				{
				}
			}
			// Same tolerant parsing as the base map format.
			if( block.IsAttributeExist( "normalMapFormat" ) )
			{
				try
				{
					normalMapFormat = (MapFormats)Enum.Parse( typeof( MapFormats ), block.GetAttribute( "normalMapFormat" ) );
				}
				catch
				{
				}
			}

			//objects
			TextBlock objectsBlock = block.FindChild( "objects" );
			if( objectsBlock != null )
			{
				// The child block's name picks the object type; an unknown name is logged and
				// skipped so the remaining objects still load.
				foreach( TextBlock objectBlock in objectsBlock.Children )
				{
					string blockName = objectBlock.Name;
					Type type = GetImportObjectTypeByBlockName( blockName );
					if( type == null )
					{
						string error = string.Format( "Unable to load model import configuration \"{0}\". Object class name is not registered \"{1}\".", FileName, blockName );
						Log.Warning( error );
						continue;
					}

					// CreateInstance with NonPublic binding finds the constructor that takes a
					// ModelImportConfiguration, so the new object is tied to this configuration
					// before OnLoad reads its settings.
					ImportObject importObject = (ImportObject)type.InvokeMember( "",
						BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
						null, null, new object[] { this } );
					importObject.OnLoad( objectBlock );
					objects.Add( importObject );
				}
			}

			return true;
		}

		/// <summary>
		/// Writes sourceFile always and every other setting only when it differs from its default,
		/// so files stay short and a reader must start from defaults. An "objects" child is always
		/// added, even when there are no objects.
		/// </summary>
		public void SaveToTextBlock( TextBlock block )
		{
			//general
			block.SetAttribute( "sourceFile", sourceFile );
			// The compared defaults here must match the field initializers; if one changes without
			// the other, files saved at the old default read back with the new one.
			if( outputScale != 1 )
				block.SetAttribute( "outputScale", outputScale.ToString() );

			//mesh
			if( !string.IsNullOrEmpty( overrideMeshDirectory ) )
				block.SetAttribute( "overrideMeshDirectory", overrideMeshDirectory );
			if( maxTexCoordChannelCount != 4 )
				block.SetAttribute( "maxTexCoordChannelCount", maxTexCoordChannelCount.ToString() );

			//materials
			if( !generateMaterials )
				block.SetAttribute( "generateMaterials", generateMaterials.ToString() );
			if( !string.IsNullOrEmpty( overrideMaterialDirectory ) )
				block.SetAttribute( "overrideMaterialDirectory", overrideMaterialDirectory );
			if( !string.IsNullOrEmpty( materialsNamePrefix ) )
				block.SetAttribute( "materialsNamePrefix", materialsNamePrefix );
			// The rename block is written only when there is at least one pair, so an empty list
			// produces no child block.
			if( renameMaterials.Count != 0 )
			{
				TextBlock renameMaterialsBlock = block.AddChild( "renameMaterials" );
				foreach( RenameMaterialItem item in renameMaterials )
				{
					TextBlock itemBlock = renameMaterialsBlock.AddChild( "item" );
					itemBlock.SetAttribute( "originalName", item.OriginalName );
					itemBlock.SetAttribute( "newName", item.NewName );
				}
			}

			//textures
			if( generateTextures )
				block.SetAttribute( "generateTextures", generateTextures.ToString() );
			if( !string.IsNullOrEmpty( overrideTextureDirectory ) )
				block.SetAttribute( "overrideTextureDirectory", overrideTextureDirectory );
			// Compared against the constants, not the attribute defaults, so those must agree.
			if( baseMapFormat != defaultBaseMapFormat )
				block.SetAttribute( "baseMapFormat", baseMapFormat.ToString() );
			if( normalMapFormat != defaultNormalMapFormat )
				block.SetAttribute( "normalMapFormat", normalMapFormat.ToString() );

			//objects
			TextBlock objectsBlock = block.AddChild( "objects" );
			// Each object writes into its own child named by GetBlockNameByImportObject, which
			// LoadFromTextBlock uses to recreate the same type.
			foreach( ImportObject importObject in objects )
			{
				string blockName = GetBlockNameByImportObject( importObject );
				TextBlock objectBlock = objectsBlock.AddChild( blockName );
				importObject.OnSave( objectBlock );
			}
		}

		/// <summary>
		/// Appends a new mesh with no name set; callers assign Name before saving or generating,
		/// since output file names are built from it.
		/// </summary>
		public ImportMesh CreateMeshObject()
		{
			ImportMesh importMesh = new ImportMesh( this );
			objects.Add( importMesh );
			return importMesh;
		}

		public void RemoveObject( ImportObject importObject )
		{
			objects.Remove( importObject );
		}

		/// <summary>
		/// Removes from the end so no elements shift, going through RemoveObject for each item.
		/// </summary>
		public void RemoveAllObjects()
		{
			while( objects.Count != 0 )
				RemoveObject( objects[ objects.Count - 1 ] );
		}

		//mesh

		[LocalizedCategory( "Meshes", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "OverrideMeshDirectory", "ModelImportConfiguration" )]
		[DefaultValue( "" )]
		[Editor( "Engine.Renderer.Editor.ModelImportConfigurationChooseDirectoryUITypeEditor, Renderer.Editor", typeof( System.Drawing.Design.UITypeEditor ) )]
		public string OverrideMeshDirectory
		{
			get { return overrideMeshDirectory; }
			set { overrideMeshDirectory = value; }
		}

		[LocalizedCategory( "Meshes", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "MaxTexCoordChannelCount", "ModelImportConfiguration" )]
		[DefaultValue( 4 )]
		public int MaxTexCoordChannelCount
		{
			get { return maxTexCoordChannelCount; }
			set
			{
				// Negative counts become 0, in which case no texture coordinate elements are
				// written and every source counts as having 0 channels when merging is checked.
				if( value < 0 )
					value = 0;
				maxTexCoordChannelCount = value;
			}
		}

		//materials

		[LocalizedCategory( "Materials", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "GenerateMaterials", "ModelImportConfiguration" )]
		[DefaultValue( true )]
		[TypeConverter( typeof( LocalizedBooleanConverter ) )]
		public bool GenerateMaterials
		{
			get { return generateMaterials; }
			set { generateMaterials = value; }
		}

		[LocalizedCategory( "Materials", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "OverrideMaterialDirectory", "ModelImportConfiguration" )]
		[DefaultValue( "" )]
		[Editor( "Engine.Renderer.Editor.ModelImportConfigurationChooseDirectoryUITypeEditor, Renderer.Editor", typeof( System.Drawing.Design.UITypeEditor ) )]
		public string OverrideMaterialDirectory
		{
			get { return overrideMaterialDirectory; }
			set { overrideMaterialDirectory = value; }
		}

		[LocalizedCategory( "Materials", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "MaterialsNamePrefix", "ModelImportConfiguration" )]
		[DefaultValue( "" )]
		public string MaterialsNamePrefix
		{
			get { return materialsNamePrefix; }
			set { materialsNamePrefix = value; }
		}

		[LocalizedCategory( "Materials", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "RenameMaterials", "ModelImportConfiguration" )]
		public List<RenameMaterialItem> RenameMaterials
		{
			// Returns the live list, so edits made through it are saved and used by the rename
			// tables.
			get { return renameMaterials; }
		}

		//textures

		[LocalizedCategory( "Textures", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "GenerateTextures", "ModelImportConfiguration" )]
		[DefaultValue( false )]
		[TypeConverter( typeof( LocalizedBooleanConverter ) )]
		public bool GenerateTextures
		{
			get { return generateTextures; }
			set { generateTextures = value; }
		}

		[LocalizedCategory( "Textures", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "OverrideTextureDirectory", "ModelImportConfiguration" )]
		[DefaultValue( "" )]
		[Editor( "Engine.Renderer.Editor.ModelImportConfigurationChooseDirectoryUITypeEditor, Renderer.Editor", typeof( System.Drawing.Design.UITypeEditor ) )]
		public string OverrideTextureDirectory
		{
			get { return overrideTextureDirectory; }
			set { overrideTextureDirectory = value; }
		}

		[LocalizedCategory( "Textures", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "BaseMapFormat", "ModelImportConfiguration" )]
		[LocalizedDescription( "The most appropriate format is DXT1 for non-transparent and DXT5 for transparent textures.", "ModelImportConfiguration" )]
		[DefaultValue( MapFormats.Original )]
		public MapFormats BaseMapFormat
		{
			get { return baseMapFormat; }
			set { baseMapFormat = value; }
		}

		[LocalizedCategory( "Textures", "ModelImportConfiguration" )]
		[LocalizedDisplayName( "NormalMapFormat", "ModelImportConfiguration" )]
		[LocalizedDescription( "The most appropriate format for Normal Map is 3Dc.", "ModelImportConfiguration" )]
		[DefaultValue( MapFormats.Original )]
		public MapFormats NormalMapFormat
		{
			get { return normalMapFormat; }
			set { normalMapFormat = value; }
		}

		/// <summary>
		/// Only called for non-Original formats; all four DDS variants share the "dds" extension
		/// and differ only in the compression chosen later.
		/// </summary>
		string GetFileExtension( MapFormats format )
		{
			switch( format )
			{
			case MapFormats.TGA:
				return "tga";
			case MapFormats.JPG:
				return "jpg";
			case MapFormats.PNG:
				return "png";
			case MapFormats.DDS_DXT1:
			case MapFormats.DDS_DXT5:
			case MapFormats.DDS_3DC:
			case MapFormats.DDS_ARGB:
				return "dds";
			default:
				return "";
			}
		}

		/// <summary>
		/// Used as the display text of the configuration, combining a translated label with the
		/// source file.
		/// </summary>
		public override string ToString()
		{
			return Translate( "Configuration" ) + ": " + sourceFile;
		}

		/// <summary>
		/// Stops at the first problem and returns its translated message: no objects, a mesh
		/// without sources, a source name the scene does not contain, or a skeleton requested from
		/// a scene with no bones. On success error is null. GenerateFiles depends on these checks,
		/// since later code looks up sources by name without null checks.
		/// </summary>
		public bool IsValid( ModelImportSceneSource sceneSource, out string error )
		{
			if( Objects.Count == 0 )
			{
				error = Translate( "No objects in current configuration." );
				return false;
			}

			foreach( ImportObject importObject in Objects )
			{
				ImportMesh importMesh = importObject as ImportMesh;
				if( importMesh == null )
					continue;

				if( importMesh.Sources.Count == 0 )
				{
					error = string.Format( Translate( "Mesh \"{0}\" has no sources." ), importMesh.Name );
					return false;
				}

				foreach( ImportMesh.Source source in importMesh.Sources )
				{
					if( sceneSource.GetMeshByName( source.Name ) == null )
					{
						error = string.Format( Translate( "Source \"{0}\" is not available." ), source.Name );
						return false;
					}
				}

				// Meshes without CreateSkeleton never need bones, so a boneless scene is valid for
				// them.
				if( importMesh.CreateSkeleton && sceneSource.Bones.Count == 0 )
				{
					error = Translate( "There are no bones in the scene for write a skeleton file." );
					return false;
				}
			}

			error = null;
			return true;
		}

		/// <summary>
		/// Builds the virtual path a texture will have after import: only the file name of the
		/// source is kept, its extension is swapped for non-Original formats, and a directory is
		/// chosen. Example: source "C:\art\wood.png" with DDS_DXT1 and no override directories
		/// gives ".\\wood.dds" when relativeToMaterial is true, and the configuration file's
		/// directory plus "wood.dds" when false.
		/// </summary>
		string GetTextureVirtualFileName( string sourceFileName, MapFormats format, bool relativeToMaterial )
		{
			string name = Path.GetFileName( sourceFileName );
			if( name.Length >= 2 && name.Substring( 0, 2 ) == "./" )
				name = name.Substring( 2 );

			// Only the extension changes; the file name stays the same so a texture used by
			// several materials maps to one output file.
			if( format != MapFormats.Original )
				name = Path.ChangeExtension( name, "." + GetFileExtension( format ) );

			// The override texture directory wins. Otherwise, when the caller wants a path
			// relative to the material and the two override directories are equal (both empty
			// here, since the first test failed), textures and materials land in the same
			// directory and ".\\" suffices.
			string dir;
			if( !string.IsNullOrEmpty( OverrideTextureDirectory ) )
				dir = OverrideTextureDirectory;
			else if( relativeToMaterial && OverrideTextureDirectory == OverrideMaterialDirectory )
				dir = ".\\";
			else
				dir = Path.GetDirectoryName( FileName );

			return Path.Combine( dir, name );
		}

		/// <summary>
		/// Copies a material parameter tree depth-first, children before attributes, and rewrites
		/// every attribute carrying a texture marker. The rewritten value points to the output
		/// texture relative to the material, while the textures table records, once per source
		/// name, the path relative to the configuration and whether it is a normal map, for
		/// GenerateTexture.
		/// </summary>
		void CopyMaterialParameters( TextBlock destBlock, TextBlock sourceBlock, Dictionary<string, TextureGenerationData> textures )
		{
			foreach( TextBlock sourceChild in sourceBlock.Children )
			{
				TextBlock destChild = destBlock.AddChild( sourceChild.Name, sourceChild.Data );
				CopyMaterialParameters( destChild, sourceChild, textures );
			}

			foreach( TextBlock.Attribute attribute in sourceBlock.Attributes )
			{
				string value = attribute.Value;
				string newValue = value;

				// The marker is assumed to lead the value: the first marker-length characters are
				// cut off, so "<BASE_MAP>wood.png" gives the texture name "wood.png". A base map
				// marker takes precedence when both appear.
				if( value.Contains( "<BASE_MAP>" ) || value.Contains( "<NORMAL_MAP>" ) )
				{
					string textureName = value;
					bool normalMap = false;
					if( textureName.Contains( "<BASE_MAP>" ) )
						textureName = textureName.Substring( "<BASE_MAP>".Length );
					else if( textureName.Contains( "<NORMAL_MAP>" ) )
					{
						textureName = textureName.Substring( "<NORMAL_MAP>".Length );
						normalMap = true;
					}

					// Same format choice as the table entry below, so the material refers to
					// exactly the file GenerateTexture will write.
					newValue = GetTextureVirtualFileName( textureName, normalMap ? NormalMapFormat : BaseMapFormat, true );

					// Keyed by the source texture name, so a texture met again keeps the normal
					// map flag and path of its first use.
					if( !textures.ContainsKey( textureName ) )
					{
						TextureGenerationData data = new TextureGenerationData();
						data.newVirtualFileName = GetTextureVirtualFileName( textureName, normalMap ? NormalMapFormat : BaseMapFormat, false );
						data.normalMap = normalMap;
						textures.Add( textureName, data );
					}
				}

				destBlock.SetAttribute( attribute.Name, newValue );
			}
		}

		/// <summary>
		/// Dry-run twin of GenerateMaterial: computes the same material path and still runs
		/// CopyMaterialParameters, only so the textures table gets filled for
		/// GetOutputVirtualFileNames. Any change to the path rule in GenerateMaterial must be
		/// repeated here.
		/// </summary>
		void CalculateMaterialOutputFileNames( ModelImportSceneSource.MaterialSource material, MaterialGenerationData data, Dictionary<string, TextureGenerationData> textures, List<string> outputFiles )
		{
			TextBlock rootBlock = new TextBlock();
			TextBlock materialBlock = rootBlock.AddChild( "highLevelMaterial", data.newName );
			materialBlock.SetAttribute( "dataSource", FileName );

			string dir;
			if( !string.IsNullOrEmpty( OverrideMaterialDirectory ) )
				dir = OverrideMaterialDirectory;
			else
				dir = Path.GetDirectoryName( FileName );

			string materialFileName = Path.Combine( dir, data.newName + ".highMaterial" );
			outputFiles.Add( materialFileName );

			CopyMaterialParameters( materialBlock, material.MaterialParametersBlock, textures );
		}

		/// <summary>
		/// Writes one ".highMaterial" file named after the material's final name, with dataSource
		/// set to this configuration so a later run can recognise it as generated. Texture
		/// references found in the parameters are added to the textures table as a side effect.
		/// Write errors throw to GenerateFiles' handler; otherwise it returns true.
		/// </summary>
		bool GenerateMaterial( ModelImportSceneSource.MaterialSource material, MaterialGenerationData data, Dictionary<string, TextureGenerationData> textures, List<CreatedFileItem> createdFiles )
		{
			TextBlock rootBlock = new TextBlock();
			TextBlock materialBlock = rootBlock.AddChild( "highLevelMaterial", data.newName );
			materialBlock.SetAttribute( "dataSource", FileName );

			CopyMaterialParameters( materialBlock, material.MaterialParametersBlock, textures );

			string dir;
			if( !string.IsNullOrEmpty( OverrideMaterialDirectory ) )
				dir = OverrideMaterialDirectory;
			else
				dir = Path.GetDirectoryName( FileName );

			string materialFileName = Path.Combine( dir, data.newName + ".highMaterial" );
			// Existence is checked before writing so the created file item can record whether an
			// existing file was overwritten.
			string realFileName = VirtualFileSystem.GetRealPathByVirtual( materialFileName );
			bool exists = File.Exists( realFileName );
			using( StreamWriter writer = new StreamWriter( realFileName ) )
			{
				writer.Write( rootBlock.DumpToString() );
			}
			// Changed is true when a previous file was replaced and false for a new file.
			createdFiles.Add( new CreatedFileItem( realFileName, exists ) );

			return true;
		}

		/// <summary>
		/// Copies or converts one texture into its output location. The source is found either as
		/// an existing rooted path or, failing that, by its bare file name in the configuration's
		/// directory. Equal extensions mean a plain copy; otherwise the image is decoded and
		/// written as TGA, JPG, PNG or DDS. Returns false with a warning on any missing file,
		/// decode or save failure, or unsupported layout.
		/// </summary>
		bool GenerateTexture( string sourceFileName, TextureGenerationData data, List<CreatedFileItem> createdFiles )
		{
			string realSourceFileName = null;
			// Absolute paths from the scene file are used only if the file is actually there;
			// otherwise the name is retried locally.
			if( Path.IsPathRooted( sourceFileName ) && File.Exists( sourceFileName ) )
				realSourceFileName = sourceFileName;

			// Fallback: the file name alone, looked up next to the configuration file through the
			// virtual file system.
			if( realSourceFileName == null )
			{
				string name = sourceFileName;
				if( name.Length >= 2 && name.Substring( 0, 2 ) == "./" )
					name = name.Substring( 2 );
				string shortName = Path.GetFileName( name );
				string path = VirtualFileSystem.GetRealPathByVirtual( Path.Combine( Path.GetDirectoryName( FileName ), shortName ) );
				if( File.Exists( path ) )
					realSourceFileName = path;
			}

			if( realSourceFileName == null )
			{
				Log.Warning( Translate( "Model Import Configuration \"{0}\": File is not exists \"{1}\"." ), FileName, sourceFileName );
				return false;
			}

			string realDestFileName = VirtualFileSystem.GetRealPathByVirtual( data.newVirtualFileName );
			string sourceExtension = Path.GetExtension( realSourceFileName ).ToLower();
			string destExtension = Path.GetExtension( realDestFileName ).ToLower();

			// Same extension means no conversion; paths are compared lower-cased with slashes
			// unified, so "C:/a/B.png" and "c:\a\b.png" count as the same file and nothing is
			// copied onto itself.
			if( sourceExtension == destExtension )
			{
				//copy the file
				if( realSourceFileName.ToLower().Replace( '/', '\\' ) != realDestFileName.ToLower().Replace( '/', '\\' ) )
				{
					bool exists = File.Exists( realDestFileName );
					File.Copy( realSourceFileName, realDestFileName, true );
					createdFiles.Add( new CreatedFileItem( realDestFileName, exists ) );
				}
				return true;
			}

			//convert the image
			byte[] sourceData = File.ReadAllBytes( realSourceFileName );
			// The loader takes the extension without its dot, so ".png" is passed as "png".
			string fileType = sourceExtension;
			if( fileType.Length > 0 && fileType[ 0 ] == '.' )
				fileType = fileType.Substring( 1 );

			byte[] imageData;
			Vec2I size;
			int depth;
			PixelFormat format;
			int numFaces;
			int numMipmaps;
			string error;
			// Decodes into raw pixels plus size and pixel format, which drive both output branches
			// below.
			if( !ImageManager.LoadFromBuffer( sourceData, fileType, out imageData, out size, out depth, out format, out numFaces, out numMipmaps, out error ) )
			{
				Log.Warning( Translate( "Model Import Configuration \"{0}\": Loading image \"{1}\" failed. {2}." ), FileName, realSourceFileName, error );
				return false;
			}

			// Plain image formats are written straight from the decoded pixels in their decoded
			// pixel format.
			if( destExtension == ".tga" || destExtension == ".jpg" || destExtension == ".png" )
			{
				bool exists = File.Exists( realDestFileName );
				string saveError;
				if( !ImageManager.Save( realDestFileName, imageData, size, 1, format, 1, 0, out saveError ) )
				{
					Log.Warning( Translate( "Model Import Configuration \"{0}\": Saving image \"{1}\" failed. {2}." ), FileName, realSourceFileName, saveError );
					return false;
				}
				createdFiles.Add( new CreatedFileItem( realDestFileName, exists ) );
			}
			else if( destExtension == ".dds" )
			{
				// The DDS generator takes four bytes per pixel in red, green, blue, alpha order,
				// so a 4 by 2 image needs 32 bytes.
				byte[] rgbaData = new byte[ size.X * size.Y * 4 ];
				// R8G8B8A8 is packed from the high bits down, so its bytes run alpha, blue, green, red.
				if( format == PixelFormat.R8G8B8A8 )
				{
					for( int index = 0; index < rgbaData.Length; index += 4 )
					{
						rgbaData[ index ] = imageData[ index + 3 ];
						rgbaData[ index + 1 ] = imageData[ index + 2 ];
						rgbaData[ index + 2 ] = imageData[ index + 1 ];
						rgbaData[ index + 3 ] = imageData[ index ];
					}
				}
				if( format != PixelFormat.R8G8B8A8 )
				{
					for( int y = 0; y < size.Y; y++ )
					{
						for( int x = 0; x < size.X; x++ )
						{
							byte red;
							byte green;
							byte blue;
							byte alpha = 255;
							int index;

							switch( format )
							{
							case PixelFormat.R8G8B8:
								// In these source layouts blue is the lowest byte. Example: in an
								// R8G8B8 image 4 pixels wide, pixel (2, 1) starts at byte (1 * 4 +
								// 2) * 3 = 18, so bytes 18, 19 and 20 are read as blue, green and
								// red, and alpha stays 255.
								index = ( y * size.X + x ) * 3;
								red = imageData[ index + 2 ];
								green = imageData[ index + 1 ];
								blue = imageData[ index ];
								break;

							case PixelFormat.X8R8G8B8:
								index = ( y * size.X + x ) * 4;
								red = imageData[ index + 2 ];
								green = imageData[ index + 1 ];
								blue = imageData[ index ];
								break;

							case PixelFormat.A8R8G8B8:
								index = ( y * size.X + x ) * 4;
								alpha = imageData[ index + 3 ];
								red = imageData[ index + 2 ];
								green = imageData[ index + 1 ];
								blue = imageData[ index ];
								break;

							default:
								Log.Warning( Translate( "Model Import Configuration \"{0}\": Conversion from \"{1}\" to \"DDS\" format is not supported." ), FileName, format );
								return false;
							}

							index = ( y * size.X + x ) * 4;
							rgbaData[ index ] = red;
							rgbaData[ index + 1 ] = green;
							rgbaData[ index + 2 ] = blue;
							rgbaData[ index + 3 ] = alpha;
						}
					}
				}

				// Original keeps the source extension and so always takes the copy branch, which
				// means the chosen format here is one of the DDS values; DXT1 is only the starting
				// value of the switch.
				MapFormats mapFormat = data.normalMap ? NormalMapFormat : BaseMapFormat;
				DDSImage.FormatTypes formatType = DDSImage.FormatTypes.DXT1;
				switch( mapFormat )
				{
				case MapFormats.DDS_DXT1:
					formatType = DDSImage.FormatTypes.DXT1;
					break;
				case MapFormats.DDS_DXT5:
					formatType = DDSImage.FormatTypes.DXT5;
					break;
				case MapFormats.DDS_3DC:
					formatType = DDSImage.FormatTypes._3DC;
					break;
				case MapFormats.DDS_ARGB:
					formatType = DDSImage.FormatTypes.A8R8G8B8;
					break;
				}

				// The converted RGBA buffer is compressed into the chosen DDS format and written
				// with FileMode.Create, replacing any older file.
				DDSImage ddsImage = DDSImageManager.Instance.Generate( rgbaData, size, formatType, true );
				bool exists = File.Exists( realDestFileName );
				using( FileStream stream = new FileStream( realDestFileName, FileMode.Create ) )
				{
					DDSImageManager.WriteFile( stream, ddsImage );
				}
				createdFiles.Add( new CreatedFileItem( realDestFileName, exists ) );
			}
			else
			{
				Log.Warning( Translate( "Model Import Configuration \"{0}\": Invalid output extension \"{1}\"." ), FileName, destExtension );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads the data source stored in a mesh, using the loaded instance when there is one, or
		/// loading it temporarily and disposing only what it loaded itself. Any exception yields
		/// "", so GenerateFiles treats a mesh that cannot be loaded the same as a hand-edited mesh
		/// with no data source.
		/// </summary>
		static string GetMeshDataSource( string meshName )
		{
			string dataSource = "";
			try
			{
				Mesh mesh = MeshManager.Instance.GetByName( meshName );
				if( mesh != null )
					dataSource = mesh.DataSource;
				else
				{
					mesh = MeshManager.Instance.Load( meshName );
					if( mesh != null )
					{
						dataSource = mesh.DataSource;
						mesh.Dispose();
					}
				}
			}
			catch
			{
			}
			return dataSource;
		}

		/// <summary>
		/// Lists the distinct material names that generation would assign to submeshes: for each
		/// source without an override material, its scene material renamed and prefixed. Sources
		/// missing from the scene are skipped, and the list is empty when material generation is
		/// off.
		/// </summary>
		public List<string> GetOutputMaterialNames( ModelImportSceneSource sceneSource )
		{
			Set<string> result = new Set<string>();

			if( GenerateMaterials )
			{
				Dictionary<string, string> renameDictionary = new Dictionary<string, string>();
				foreach( RenameMaterialItem item in RenameMaterials )
				{
					// Same rename table rules as in GetOutputVirtualFileNames and GenerateFiles:
					// empty names are ignored and later pairs replace earlier ones.
					if( !string.IsNullOrEmpty( item.OriginalName ) && !string.IsNullOrEmpty( item.NewName ) )
						renameDictionary[ item.OriginalName ] = item.NewName;
				}

				foreach( ImportObject importObject in Objects )
				{
					ImportMesh importMesh = importObject as ImportMesh;
					if( importMesh == null )
						continue;

					foreach( ImportMesh.Source source in importMesh.Sources )
					{
						if( !string.IsNullOrEmpty( source.OverrideMaterial ) )
							continue;

						ModelImportSceneSource.MeshSource meshSource = sceneSource.GetMeshByName( source.Name );
						if( meshSource != null && meshSource.Material != null )
						{
							string name = meshSource.Material.Name;
							string newName;
							if( renameDictionary.TryGetValue( name, out newName ) )
								name = newName;
							name = MaterialsNamePrefix + name;
							result.AddWithCheckAlreadyContained( name );
						}
					}
				}
			}

			return new List<string>( result );
		}

		/// <summary>
		/// Predicts every virtual file GenerateFiles would write, in the same order: meshes and
		/// skeletons, then the materials those meshes mark as needed, then the textures those
		/// materials reference. Unlike GenerateFiles it does not run IsValid and does not skip
		/// hand-edited files.
		/// </summary>
		public List<string> GetOutputVirtualFileNames( ModelImportSceneSource sceneSource )
		{
			List<string> result = new List<string>();

			Dictionary<string, string> renameDictionary = new Dictionary<string, string>();
			foreach( RenameMaterialItem item in renameMaterials )
			{
				if( !string.IsNullOrEmpty( item.OriginalName ) && !string.IsNullOrEmpty( item.NewName ) )
					renameDictionary[ item.OriginalName ] = item.NewName;
			}

			// Every scene material gets an entry with its final name and needGenerate false; only
			// meshes set needGenerate. Two scene materials can end up with the same final name and
			// then share one output file.
			Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData> materialInformations =
				new Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData>();
			foreach( ModelImportSceneSource.MaterialSource material in sceneSource.Materials )
			{
				MaterialGenerationData data = new MaterialGenerationData();
				data.newName = material.Name;
				string newName;
				if( renameDictionary.TryGetValue( data.newName, out newName ) )
					data.newName = newName;
				data.newName = MaterialsNamePrefix + data.newName;
				materialInformations.Add( material, data );
			}

			//meshes
			foreach( ImportObject importObject in Objects )
			{
				ImportMesh importMesh = importObject as ImportMesh;
				if( importMesh != null )
					importMesh.CalculateOutputFileNames( sceneSource, materialInformations, result );
			}

			//materials
			Dictionary<string, TextureGenerationData> textures = new Dictionary<string, TextureGenerationData>();
			// Must follow the mesh loop, because CalculateOutputFileNames is what sets
			// needGenerate.
			if( GenerateMaterials )
			{
				foreach( KeyValuePair<ModelImportSceneSource.MaterialSource, MaterialGenerationData> pair in materialInformations )
				{
					if( pair.Value.needGenerate )
						CalculateMaterialOutputFileNames( pair.Key, pair.Value, textures, result );
				}
			}

			//textures
			if( GenerateTextures )
			{
				// The textures table is filled only by CalculateMaterialOutputFileNames, so with
				// material generation off no textures are listed even when GenerateTextures is on.
				foreach( KeyValuePair<string, TextureGenerationData> pair in textures )
					result.Add( pair.Value.newVirtualFileName );
			}

			return result;
		}

		/// <summary>
		/// Writes all outputs and records each in createdFiles. With overwriteManuallyUpdatedFiles
		/// false, existing meshes and materials whose data source is empty are left untouched. The
		/// first failure returns false and files already written stay on disk; any exception is
		/// logged and also returns false.
		/// </summary>
		public bool GenerateFiles( ModelImportSceneSource sceneSource, bool overwriteManuallyUpdatedFiles, List<CreatedFileItem> createdFiles )
		{
			string error;
			if( !IsValid( sceneSource, out error ) )
			{
				Log.Warning( Translate( "Model Import Configuration \"{0}\": Configuration is not valid. {1}." ), FileName, error );
				return false;
			}

			try
			{
				// Rename table and per-material data are built exactly as in
				// GetOutputVirtualFileNames, so both predict the same names.
				Dictionary<string, string> renameDictionary = new Dictionary<string, string>();
				foreach( RenameMaterialItem item in renameMaterials )
				{
					if( !string.IsNullOrEmpty( item.OriginalName ) && !string.IsNullOrEmpty( item.NewName ) )
						renameDictionary[ item.OriginalName ] = item.NewName;
				}

				Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData> materialInformations =
					new Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData>();
				foreach( ModelImportSceneSource.MaterialSource material in sceneSource.Materials )
				{
					MaterialGenerationData data = new MaterialGenerationData();
					data.newName = material.Name;
					string newName;
					if( renameDictionary.TryGetValue( data.newName, out newName ) )
						data.newName = newName;
					data.newName = MaterialsNamePrefix + data.newName;
					materialInformations.Add( material, data );
				}

				//meshes
				string meshDirectory;
				// All meshes share one directory; ImportMesh.GenerateFiles and
				// CalculateOutputFileNames repeat this rule.
				if( !string.IsNullOrEmpty( OverrideMeshDirectory ) )
					meshDirectory = OverrideMeshDirectory;
				else
					meshDirectory = Path.GetDirectoryName( FileName );

				foreach( ImportObject importObject in Objects )
				{
					ImportMesh importMesh = importObject as ImportMesh;
					if( importMesh == null )
						continue;

					// Same name formula as ImportMesh.GenerateFiles, so the skip test below looks
					// at the very file that would be written.
					string meshName = Path.Combine( meshDirectory, importMesh.Name + ".mesh" );

					//manually updated, don't write
					if( !overwriteManuallyUpdatedFiles && VirtualFile.Exists( meshName ) && GetMeshDataSource( meshName ) == "" )
						continue;

					// The directory must already exist; nothing here creates it.
					string realDirectory = VirtualFileSystem.GetRealPathByVirtual( meshDirectory );
					if( !Directory.Exists( realDirectory ) )
					{
						Log.Warning( Translate( "Model Import Configuration \"{0}\": Directory is not exists \"{1}\"." ), FileName, realDirectory );
						return false;
					}

					// Besides writing the mesh and skeleton, this marks needGenerate on each scene
					// material a submesh uses, which the material loop below depends on.
					if( !importMesh.GenerateFiles( sceneSource, materialInformations, overwriteManuallyUpdatedFiles, createdFiles ) )
						return false;
				}

				//materials
				Dictionary<string, TextureGenerationData> textures = new Dictionary<string, TextureGenerationData>();
				if( GenerateMaterials )
				{
					string materialDirectory;
					if( !string.IsNullOrEmpty( OverrideMaterialDirectory ) )
						materialDirectory = OverrideMaterialDirectory;
					else
						materialDirectory = Path.GetDirectoryName( FileName );

					// A material is written only if a mesh written in this run used it, so
					// materials of meshes skipped as hand-edited are not regenerated either.
					foreach( KeyValuePair<ModelImportSceneSource.MaterialSource, MaterialGenerationData> pair in materialInformations )
					{
						MaterialGenerationData data = pair.Value;
						if( !data.needGenerate )
							continue;

						// Built like GenerateMaterial's path, so the hand-edited check below looks
						// at the file that would be replaced.
						string materialFileName = Path.Combine( materialDirectory, data.newName + ".highMaterial" );

						//manually updated, don't write
						if( !overwriteManuallyUpdatedFiles && VirtualFile.Exists( materialFileName ) &&
							HighLevelMaterialManager.Instance.ReadMaterialDataSourceFromFile( materialFileName ) == "" )
							continue;

						string realDirectory = VirtualFileSystem.GetRealPathByVirtual( materialDirectory );
						if( !Directory.Exists( realDirectory ) )
						{
							Log.Warning( Translate( "Model Import Configuration \"{0}\": Directory is not exists \"{1}\"." ), FileName, realDirectory );
							return false;
						}

						if( !GenerateMaterial( pair.Key, data, textures, createdFiles ) )
							return false;
					}
				}

				//textures
				if( GenerateTextures && textures.Count != 0 )
				{
					// Reached only when materials were generated, since only GenerateMaterial
					// fills the textures table.
					string textureDirectory;
					if( !string.IsNullOrEmpty( OverrideTextureDirectory ) )
						textureDirectory = OverrideTextureDirectory;
					else
						textureDirectory = Path.GetDirectoryName( FileName );

					string realDirectory = VirtualFileSystem.GetRealPathByVirtual( textureDirectory );
					if( !Directory.Exists( realDirectory ) )
					{
						Log.Warning( Translate( "Model Import Configuration \"{0}\": Directory is not exists \"{1}\"." ), FileName, realDirectory );
						return false;
					}

					// DDSImageManager is initialized once around all conversions and shut down in
					// finally, including on an early false return or an exception.
					try
					{
						DDSImageManager.Init();

						foreach( KeyValuePair<string, TextureGenerationData> pair in textures )
						{
							if( !GenerateTexture( pair.Key, pair.Value, createdFiles ) )
								return false;
						}
					}
					finally
					{
						DDSImageManager.Shutdown();
					}
				}
			}
			catch( Exception e )
			{
				Log.Warning( Translate( "Model Import Configuration \"{0}\": {1}." ), FileName, e.Message );
				return false;
			}

			return true;
		}

		internal static string Translate( string text )
		{
			return ToolsLocalization.Translate( "ModelImportConfiguration", text );
		}

		/// <summary>
		/// Returns the FrameStep of the first mesh that creates a skeleton and has at least one
		/// source, or 0 when there is none.
		/// </summary>
		public float FindModelImportLoaderFrameStep()
		{
			foreach( ImportObject importObject in Objects )
			{
				ImportMesh importMesh = importObject as ImportMesh;
				if( importMesh == null )
					continue;

				foreach( ImportMesh.Source source in importMesh.Sources )
				{
					if( importMesh.CreateSkeleton )
						return importMesh.FrameStep;
				}
			}
			return 0;
		}

		/// <summary>
		/// One written file: its real disk path and whether a file already existed there before
		/// this run wrote it.
		/// </summary>
		public class CreatedFileItem
		{
			string realPath;
			bool changed;

			public CreatedFileItem( string realPath, bool changed )
			{
				this.realPath = realPath;
				this.changed = changed;
			}

			public string RealPath
			{
				get { return realPath; }
				set { realPath = value; }
			}

			public bool Changed
			{
				get { return changed; }
				set { changed = value; }
			}
		}

		/// <summary>
		/// Per scene material during generation: the final name after rename and prefix, and
		/// whether any written submesh refers to it.
		/// </summary>
		internal class MaterialGenerationData
		{
			public bool needGenerate;
			public string newName;
		}

		/// <summary>
		/// Per source texture: its output virtual path relative to the configuration or texture
		/// directory, and whether it was referenced as a normal map, which selects NormalMapFormat
		/// instead of BaseMapFormat.
		/// </summary>
		internal class TextureGenerationData
		{
			public string newVirtualFileName;
			public bool normalMap;
		}

		/// <summary>
		/// Structure for storing new names for materials.
		/// </summary>
		public class RenameMaterialItem
		{
			/// <summary>
			/// Scene material name to match; pairs with either name empty are ignored when rename
			/// tables are built.
			/// </summary>
			string originalName = "";
			string newName = "";

			public RenameMaterialItem()
			{
			}

			public string OriginalName
			{
				get { return originalName; }
				set { originalName = value; }
			}

			public string NewName
			{
				get { return newName; }
				set { newName = value; }
			}

			public override string ToString()
			{
				return string.Format( ModelImportConfiguration.Translate( "From \"{0}\" to \"{1}\"" ), originalName, newName );
			}
		}

		/// <summary>
		/// Common base for objects that a configuration writes; it keeps the owning configuration
		/// and the name that output file names are built from.
		/// </summary>
		public abstract class ImportObject
		{
			ModelImportConfiguration configuration;
			string name;

			public ImportObject( ModelImportConfiguration configuration )
			{
				this.configuration = configuration;
			}

			[Browsable( false )]
			public ModelImportConfiguration Configuration
			{
				get { return configuration; }
			}

			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "Name", "ModelImportConfiguration" )]
			public string Name
			{
				get { return name; }
				set
				{
					// Empty names are rejected with a warning and the old name kept; OnLoad
					// assigns the field directly and does not pass through this check.
					if( string.IsNullOrEmpty( value ) )
					{
						Log.Warning( ModelImportConfiguration.Translate( "Name can't be empty." ) );
						return;
					}

					if( name == value )
						return;

					name = value;
				}
			}

			/// <summary>
			/// The name attribute is optional; when absent the current name stays.
			/// </summary>
			public virtual void OnLoad( TextBlock block )
			{
				if( block.IsAttributeExist( "name" ) )
					name = block.GetAttribute( "name" );
			}

			public virtual void OnSave( TextBlock block )
			{
				block.SetAttribute( "name", name );
			}
		}

		/// <summary>
		/// One output mesh built from one or more scene mesh sources, with optional skeleton,
		/// animations and LODs. GenerateFiles writes the skeleton first, because the mesh's bone
		/// assignments need the mapping from scene bone indices to skeleton bone indices that
		/// SaveSkeleton produces.
		/// </summary>
		public class ImportMesh : ImportObject
		{
			/// <summary>
			/// Scene meshes that feed this output mesh, each with its own transform and submesh
			/// settings.
			/// </summary>
			List<Source> sources = new List<Source>();

			//general
			bool tangents = true;
			bool vertexColors = false;
			bool edgeList = true;
			bool allowMergeSubMeshes = true;
			bool mergeCloseVertices = true;
			/// <summary>
			/// Largest position distance at which two vertices may merge, also the half-size of the
			/// box used to search the octree for merge candidates.
			/// </summary>
			float mergeCloseVerticesRadius = 0.001f;
			const float defaultMergeCloseVerticesRadius = 0.001f;
			/// <summary>
			/// Serves twice: as the tolerance for comparing normals when merging vertices, and as
			/// the fraction by which the octree bounds are grown.
			/// </summary>
			const float defaultIgnoreWorldSizeLess = 0.01f;

			//transform
			Vec3 pivotPosition = Vec3.Zero;
			/// <summary>
			/// The pivot is applied inversely to vertices and root bones, so a pivot at (0, 1, 0)
			/// moves the model down by 1.
			/// </summary>
			Quat pivotRotation = Quat.Identity;

			//LODs
			int lodsCount = 0;
			/// <summary>
			/// LOD n, counting from 0, starts at lodsDistance * (n + 1); with 3 LODs and distance
			/// 10 the distances are 10, 20 and 30.
			/// </summary>
			float lodsDistance = 10.0f;
			/// <summary>
			/// Passed to LOD generation as a proportional reduction per level, 0.3 by default.
			/// </summary>
			float lodsReduction = 0.3f; //30%
			const int defaultLODsCount = 0;
			const float defaultLODsDistance = 10.0f;
			const float defaultLODsReduction = 0.3f;

			//animation
			bool createSkeleton = false;
			bool removeUnusedBones = true;
			List<AnimationItem> animations = new List<AnimationItem>();
			float frameStep = 1;
			/// <summary>
			/// Largest world position error, in output units, that SkeletonAnimationOptimizer may
			/// introduce when it drops keys; 0 skips optimization.
			/// </summary>
			float interpolationError = 0.005f;
			/// <summary>
			/// Divides both animation length and key times, so 2 plays twice as fast: 30 frames at
			/// 30 frames per second last 0.5 seconds.
			/// </summary>
			float animationSpeed = 1.0f;

			/// <summary>
			/// AnimationItem's Is* helpers sort these values into skeleton and vertex animation;
			/// only skeleton kinds become skeleton tracks in SaveSkeleton.
			/// </summary>
			public enum AnimationTypes
			{
				Skeleton = 0,
				Morph,
				Pose,
				SkeletonAndMorph,
				SkeletonAndPose,
			}

			public enum DecalTypes
			{
				No = 0,
				OnlySmall,
				All,
			}

			public ImportMesh( ModelImportConfiguration configuration )
				: base( configuration )
			{
			}

			[Browsable( false )]
			public IList<Source> Sources
			{
				get { return sources.AsReadOnly(); }
			}

			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "Tangents", "ModelImportConfiguration" )]
			[DefaultValue( true )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool Tangents
			{
				get { return tangents; }
				set { tangents = value; }
			}

			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "VertexColors", "ModelImportConfiguration" )]
			[DefaultValue( false )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool VertexColors
			{
				get { return vertexColors; }
				set { vertexColors = value; }
			}

			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "EdgeList", "ModelImportConfiguration" )]
			[DefaultValue( true )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool EdgeList
			{
				get { return edgeList; }
				set { edgeList = value; }
			}

			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "AllowMergeSubMeshes", "ModelImportConfiguration" )]
			[DefaultValue( true )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool AllowMergeSubMeshes
			{
				get { return allowMergeSubMeshes; }
				set { allowMergeSubMeshes = value; }
			}

			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "MergeCloseVertices", "ModelImportConfiguration" )]
			[DefaultValue( true )]
			public bool MergeCloseVertices
			{
				get { return mergeCloseVertices; }
				set { mergeCloseVertices = value; }
			}

			[LocalizedCategory( "_General", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "MergeCloseVerticesRadius", "ModelImportConfiguration" )]
			[DefaultValue( defaultMergeCloseVerticesRadius )]
			public float MergeCloseVerticesRadius
			{
				get { return mergeCloseVerticesRadius; }
				set { mergeCloseVerticesRadius = value; }
			}

			[LocalizedCategory( "_Transform", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "PivotPosition", "ModelImportConfiguration" )]
			[DefaultValue( typeof( Vec3 ), "0 0 0" )]
			public Vec3 PivotPosition
			{
				get { return pivotPosition; }
				set { pivotPosition = value; }
			}

			[LocalizedCategory( "_Transform", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "PivotRotation", "ModelImportConfiguration" )]
			[DefaultValue( typeof( Quat ), "0 0 0" )]
			public Quat PivotRotation
			{
				get { return pivotRotation; }
				set { pivotRotation = value; }
			}

			//LODs

			[LocalizedCategory( "LODs", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "LODsCount", "ModelImportConfiguration" )]
			[DefaultValue( defaultLODsCount )]
			public int LODsCount
			{
				// Values of 0 or below produce no LOD levels in SaveMergedMesh.
				get { return lodsCount; }
				set { lodsCount = value; }
			}

			[LocalizedCategory( "LODs", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "LODsDistance", "ModelImportConfiguration" )]
			[DefaultValue( defaultLODsDistance )]
			public float LODsDistance
			{
				get { return lodsDistance; }
				set { lodsDistance = value; }
			}

			[LocalizedCategory( "LODs", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "LODsReduction", "ModelImportConfiguration" )]
			[DefaultValue( defaultLODsReduction )]
			public float LODsReduction
			{
				get { return lodsReduction; }
				set { lodsReduction = value; }
			}

			//animation

			[LocalizedCategory( "Animation", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "CreateSkeleton", "ModelImportConfiguration" )]
			[DefaultValue( false )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool CreateSkeleton
			{
				get { return createSkeleton; }
				set { createSkeleton = value; }
			}

			[LocalizedCategory( "Animation", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "RemoveUnusedBones", "ModelImportConfiguration" )]
			[DefaultValue( true )]
			[TypeConverter( typeof( LocalizedBooleanConverter ) )]
			public bool RemoveUnusedBones
			{
				get { return removeUnusedBones; }
				set { removeUnusedBones = value; }
			}

			[LocalizedCategory( "Animation", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "Animations", "ModelImportConfiguration" )]
			[TypeConverter( typeof( CollectionTypeConverter ) )]
			public List<AnimationItem> Animations
			{
				get { return animations; }
			}

			[LocalizedCategory( "Animation", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "FrameStep", "ModelImportConfiguration" )]
			[LocalizedDescription( "Discretization rate for animation frames. Set \"0\" for disable any discretization.", "ModelImportConfiguration" )]
			[DefaultValue( 1.0f )]
			public float FrameStep
			{
				get { return frameStep; }
				set { frameStep = value; }
			}

			[LocalizedCategory( "Animation", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "InterpolationError", "ModelImportConfiguration" )]
			[LocalizedDescription( "Maximal vertex coordinates error for export animation. By this parameter you can achieve better result between animation quality and model size. Set \"0\" for disable any optimization.", "ModelImportConfiguration" )]
			[DefaultValue( 0.005f )]
			public float InterpolationError
			{
				get { return interpolationError; }
				set { interpolationError = value; }
			}

			[LocalizedCategory( "Animation", "ModelImportConfiguration" )]
			[LocalizedDisplayName( "AnimationSpeed", "ModelImportConfiguration" )]
			[LocalizedDescription( "Animation speed multiplier.", "ModelImportConfiguration" )]
			[DefaultValue( 1.0f )]
			public float AnimationSpeed
			{
				get { return animationSpeed; }
				set { animationSpeed = value; }
			}

			/// <summary>
			/// Base name first, then the optional attributes; missing attributes keep current
			/// values. Sources and animations are appended to the existing lists, so this expects a
			/// fresh object, as LoadFromTextBlock creates. Bad numbers or bools throw.
			/// </summary>
			public override void OnLoad( TextBlock block )
			{
				base.OnLoad( block );

				//sources
				TextBlock sourcesBlock = block.FindChild( "sources" );
				// Each child of "sources" becomes a Source whose Load reads its own attributes.
				if( sourcesBlock != null )
				{
					foreach( TextBlock sourceBlock in sourcesBlock.Children )
					{
						Source source = new Source( this );
						source.Load( sourceBlock );
						sources.Add( source );
					}
				}

				//general
				if( block.IsAttributeExist( "tangents" ) )
					tangents = bool.Parse( block.GetAttribute( "tangents" ) );
				if( block.IsAttributeExist( "vertexColors" ) )
					vertexColors = bool.Parse( block.GetAttribute( "vertexColors" ) );
				if( block.IsAttributeExist( "edgeList" ) )
					edgeList = bool.Parse( block.GetAttribute( "edgeList" ) );
				if( block.IsAttributeExist( "allowMergeSubMeshes" ) )
					allowMergeSubMeshes = bool.Parse( block.GetAttribute( "allowMergeSubMeshes" ) );
				if( block.IsAttributeExist( "mergeCloseVertices" ) )
					mergeCloseVertices = bool.Parse( block.GetAttribute( "mergeCloseVertices" ) );
				if( block.IsAttributeExist( "mergeCloseVerticesRadius" ) )
					mergeCloseVerticesRadius = float.Parse( block.GetAttribute( "mergeCloseVerticesRadius" ) );

				//transform
				if( block.IsAttributeExist( "pivotPosition" ) )
					pivotPosition = Vec3.Parse( block.GetAttribute( "pivotPosition" ) );
				if( block.IsAttributeExist( "pivotRotation" ) )
					pivotRotation = Quat.Parse( block.GetAttribute( "pivotRotation" ) );

				//LODs
				if( block.IsAttributeExist( "lodsCount" ) )
					lodsCount = int.Parse( block.GetAttribute( "lodsCount" ) );
				if( block.IsAttributeExist( "lodsDistance" ) )
					lodsDistance = float.Parse( block.GetAttribute( "lodsDistance" ) );
				if( block.IsAttributeExist( "lodsReduction" ) )
					lodsReduction = float.Parse( block.GetAttribute( "lodsReduction" ) );

				//animation
				if( block.IsAttributeExist( "createSkeleton" ) )
					createSkeleton = bool.Parse( block.GetAttribute( "createSkeleton" ) );
				if( block.IsAttributeExist( "removeUnusedBones" ) )
					removeUnusedBones = bool.Parse( block.GetAttribute( "removeUnusedBones" ) );

				//animations
				{
					TextBlock animationsBlock = block.FindChild( "animations" );
					if( animationsBlock != null )
					{
						foreach( TextBlock itemBlock in animationsBlock.Children )
						{
							AnimationItem item = new AnimationItem();
							item.Load( itemBlock );
							animations.Add( item );
						}
					}
				}

				if( block.IsAttributeExist( "frameStep" ) )
					frameStep = float.Parse( block.GetAttribute( "frameStep" ) );
				if( block.IsAttributeExist( "interpolationError" ) )
					interpolationError = float.Parse( block.GetAttribute( "interpolationError" ) );
				if( block.IsAttributeExist( "animationSpeed" ) )
					animationSpeed = float.Parse( block.GetAttribute( "animationSpeed" ) );
			}

			/// <summary>
			/// Mirrors OnLoad: a "sources" child is always written, even when empty, and every
			/// other value only when it differs from its default.
			/// </summary>
			public override void OnSave( TextBlock block )
			{
				base.OnSave( block );

				//sources
				{
					// Each source is written as an "item" child; OnLoad accepts any child name
					// there.
					TextBlock sourcesBlock = block.AddChild( "sources" );
					foreach( Source source in Sources )
					{
						TextBlock sourceBlock = sourcesBlock.AddChild( "item" );
						source.Save( sourceBlock );
					}
				}

				//general
				if( !tangents )
					block.SetAttribute( "tangents", tangents.ToString() );
				if( vertexColors )
					block.SetAttribute( "vertexColors", vertexColors.ToString() );
				if( !edgeList )
					block.SetAttribute( "edgeList", edgeList.ToString() );
				if( !allowMergeSubMeshes )
					block.SetAttribute( "allowMergeSubMeshes", allowMergeSubMeshes.ToString() );
				if( !mergeCloseVertices )
					block.SetAttribute( "mergeCloseVertices", mergeCloseVertices.ToString() );
				// Exact float comparison with the constant, so a value read back from text that
				// rounds differently is written again.
				if( mergeCloseVerticesRadius != defaultMergeCloseVerticesRadius )
					block.SetAttribute( "mergeCloseVerticesRadius", mergeCloseVerticesRadius.ToString() );

				//transform
				if( pivotPosition != Vec3.Zero )
					block.SetAttribute( "pivotPosition", pivotPosition.ToString() );
				if( pivotRotation != Quat.Identity )
					block.SetAttribute( "pivotRotation", pivotRotation.ToString() );

				//LODs
				if( lodsCount != 0 )
					block.SetAttribute( "lodsCount", lodsCount.ToString() );
				if( lodsDistance != defaultLODsDistance )
					block.SetAttribute( "lodsDistance", lodsDistance.ToString() );
				if( lodsReduction != defaultLODsReduction )
					block.SetAttribute( "lodsReduction", lodsReduction.ToString() );

				//animation

				if( createSkeleton != false )
					block.SetAttribute( "createSkeleton", createSkeleton.ToString() );
				if( !removeUnusedBones )
					block.SetAttribute( "removeUnusedBones", removeUnusedBones.ToString() );

				//animations
				if( animations.Count != 0 )
				{
					TextBlock animationsBlock = block.AddChild( "animations" );

					foreach( AnimationItem item in animations )
					{
						TextBlock itemBlock = animationsBlock.AddChild( "item" );
						item.Save( itemBlock );
					}
				}

				if( frameStep != 1.0f )
					block.SetAttribute( "frameStep", frameStep.ToString() );
				if( interpolationError != 0.005f )
					block.SetAttribute( "interpolationError", interpolationError.ToString() );
				if( animationSpeed != 1.0f )
					block.SetAttribute( "animationSpeed", animationSpeed.ToString() );
			}

			/// <summary>
			/// True only when every submesh's vertex declaration has both texture coordinates and
			/// normals, which tangent building needs; a mesh with no submeshes also passes.
			/// </summary>
			static bool CheckUVAndNormalExists( Mesh mesh )
			{
				foreach( SubMesh subMesh in mesh.SubMeshes )
				{
					VertexData data = subMesh.UseSharedVertices ? mesh.SharedVertexData : subMesh.VertexData;

					VertexDeclaration declaration = data.VertexDeclaration;
					if( declaration.FindElementBySemantic( VertexElementSemantic.TextureCoordinates ) == -1 )
						return false;
					if( declaration.FindElementBySemantic( VertexElementSemantic.Normal ) == -1 )
						return false;
				}
				return true;
			}

			public override string ToString()
			{
				return ModelImportConfiguration.Translate( "Mesh" ) + ": " + Name;
			}

			/// <summary>
			/// The name goes through the setter, so an empty name logs a warning and the source
			/// keeps "".
			/// </summary>
			public Source AddSource( string sourceName )
			{
				Source source = new Source( this );
				source.Name = sourceName;
				sources.Add( source );

				return source;
			}

			public void RemoveSource( Source source )
			{
				sources.Remove( source );
			}

			/// <summary>
			/// Equal when both hold the same keys with the same values; order does not matter.
			/// </summary>
			bool CompareDictionaries( Dictionary<string, string> dictionary1, Dictionary<string, string> dictionary2 )
			{
				if( dictionary1.Count != dictionary2.Count )
					return false;

				foreach( KeyValuePair<string, string> item in dictionary1 )
				{
					string value;
					if( !dictionary2.TryGetValue( item.Key, out value ) )
						return false;
					if( item.Value != value )
						return false;
				}

				return true;
			}

			/// <summary>
			/// Two sources share a submesh only when every setting that becomes a submesh property
			/// matches and their scene data give the same vertex layout. Any animation item turns
			/// merging off, and with a skeleton only sources without bone assignments merge. Scene
			/// lookups are not null-checked, so IsValid must have confirmed both names.
			/// </summary>
			bool CanMergeSubMeshes( ModelImportSceneSource scene, Source source1, Source source2 )
			{
				if( source1.AllowCollision != source2.AllowCollision )
					return false;

				if( source1.UVUnwrapChannel != source2.UVUnwrapChannel )
					return false;

				if( source1.OverrideMaterial != source2.OverrideMaterial )
					return false;

				if( !CompareDictionaries( source1.textUserDictionary, source2.textUserDictionary ) )
					return false;

				if( source1.InvertNormals != source2.InvertNormals )
					return false;

				// Scene data decide which vertex elements the shared submesh would get, so they
				// must agree on the elements that will be written.
				ModelImportSceneSource.MeshSource scene1 = scene.GetMeshByName( source1.Name );
				ModelImportSceneSource.MeshSource scene2 = scene.GetMeshByName( source2.Name );

				if( Tangents && scene1.HasTangents != scene2.HasTangents )
					return false;
				if( VertexColors && scene1.HasVertexColor != scene2.HasVertexColor )
					return false;

				// Only channels that will actually be written must match: scene counts 3 and 2
				// with a limit of 4 give 3 and 2 and block merging, while a limit of 2 gives 2 and
				// 2 and allows it.
				int count1 = Math.Min( scene1.TextureCoordsCount, Configuration.MaxTexCoordChannelCount );
				int count2 = Math.Min( scene2.TextureCoordsCount, Configuration.MaxTexCoordChannelCount );
				if( count1 != count2 )
					return false;

				if( string.IsNullOrEmpty( source1.OverrideMaterial ) && string.IsNullOrEmpty( source2.OverrideMaterial ) && scene1.Material != scene2.Material )
					return false;

				// Merged skinned submeshes would need bone assignments renumbered, so only sources
				// with no assignments at all may merge.
				if( createSkeleton )
				{
					if( !( scene1.BoneAssignments == null && scene2.BoneAssignments == null ) )
						return false;
				}

				// Animated meshes always keep one submesh per source.
				if( animations.Count > 0 )
					return false;

				return true;
			}

			/// <summary>
			/// Greedy grouping: each source joins the first group whose first member accepts it,
			/// else starts a new group. Only the first member is compared, so source order decides
			/// grouping: with A, B, C where only B fits with A, the result is [[A, B], [C]].
			/// </summary>
			List<List<Source>> CreateSourcesListForMerging( ModelImportSceneSource scene )
			{
				List<List<Source>> result = new List<List<Source>>();

				foreach( Source source in Sources )
				{
					bool added = false;
					foreach( List<Source> group in result )
					{
						if( CanMergeSubMeshes( scene, group[ 0 ], source ) )
						{
							group.Add( source );
							added = true;
							break;
						}
					}

					if( !added )
					{
						var group2 = new List<Source>();
						group2.Add( source );
						result.Add( group2 );
					}
				}

				return result;
			}

			/// <summary>
			/// Collects the sorted distinct key times of all three tracks that lie strictly inside
			/// the clip range and then adds both range ends. Example: keys at 0, 5, 10, 15 with
			/// range 0 to 10 give [0, 5, 10]. A bone with no key strictly inside the range gets an
			/// empty array and therefore no track.
			/// </summary>
			double[] CalculateFrameKeys( ModelImportSceneSource.BoneSource.BoneVec3Key[] positionKeys, ModelImportSceneSource.BoneSource.BoneQuatKey[] rotationKeys, ModelImportSceneSource.BoneSource.BoneVec3Key[] scalingKeys, double outBegin, double outEnd )
			{
				SortedDictionary<double, int> sortedKeys = new SortedDictionary<double, int>();
				foreach( ModelImportSceneSource.BoneSource.BoneVec3Key key in positionKeys )
				{
					if( ( outBegin < key.Time ) && ( key.Time < outEnd ) )
						sortedKeys[ key.Time ] = 0;
				}
				foreach( var key in rotationKeys )
				{
					if( ( outBegin < key.Time ) && ( key.Time < outEnd ) )
						sortedKeys[ key.Time ] = 0;
				}
				foreach( var key in scalingKeys )
				{
					if( ( outBegin < key.Time ) && ( key.Time < outEnd ) )
						sortedKeys[ key.Time ] = 0;
				}

				// Keys exactly on the ends alone do not count, so such a bone is treated as not
				// animated in this clip.
				if( sortedKeys.Keys.Count == 0 )
					return new double[ 0 ];

				// Adding both ends makes every animated bone start and finish exactly at the clip
				// boundaries.
				sortedKeys[ outBegin ] = 0;
				sortedKeys[ outEnd ] = 0;

				return new List<double>( sortedKeys.Keys ).ToArray();
			}

			/// <summary>
			/// Linear search for the last key at or before time. Example with key times 0, 5, 10:
			/// time 7 gives 1, time 12 gives 2, and time -1 gives 0. Callers must pass at least one
			/// key, since index 0 is returned for an empty array too.
			/// </summary>
			int FindKeyIndexByTime( double time, ModelImportSceneSource.BoneSource.BoneVec3Key[] keys )
			{
				int i;
				for( i = 0; i < keys.Length - 1; i++ )
				{
					if( keys[ i + 1 ].Time > time )
						break;
				}
				return i;
			}

			int FindKeyIndexByTime( double time, ModelImportSceneSource.BoneSource.BoneQuatKey[] keys )
			{
				int i;
				for( i = 0; i < keys.Length - 1; i++ )
				{
					if( keys[ i + 1 ].Time > time )
						break;
				}
				return i;
			}

			/// <summary>
			/// Linear blend by elapsed fraction of the interval: keys at 0 and 10 with time 2.5
			/// give factor 0.25.
			/// </summary>
			Vec3 Interpolate( double time, ModelImportSceneSource.BoneSource.BoneVec3Key key1, ModelImportSceneSource.BoneSource.BoneVec3Key key2 )
			{
				double interval = key2.Time - key1.Time;
				float factor = (float)( ( time - key1.Time ) / interval );

				return ( 1.0f - factor ) * key1.Offset + factor * key2.Offset;
			}

			/// <summary>
			/// Same factor as the vector version, applied along the rotation arc with Slerp.
			/// </summary>
			Quat Interpolate( double time, ModelImportSceneSource.BoneSource.BoneQuatKey key1, ModelImportSceneSource.BoneSource.BoneQuatKey key2 )
			{
				double interval = key2.Time - key1.Time;
				float factor = (float)( ( time - key1.Time ) / interval );

				return Quat.Slerp( key1.Rotation, key2.Rotation, factor );
			}

			/// <summary>
			/// Samples position, rotation and scale tracks at every frame time. A time between two
			/// keys is interpolated, while a time equal to a key or at or past the last key copies
			/// that key's value. All three key arrays must be non-empty; SaveSkeleton ensures this
			/// before calling.
			/// </summary>
			void InterpolateKeys( ModelImportSceneSource.BoneSource.BoneVec3Key[] positionKeys, ModelImportSceneSource.BoneSource.BoneQuatKey[] rotationKeys, ModelImportSceneSource.BoneSource.BoneVec3Key[] scalingKeys, double[] frameKeys, out Vec3[] framePositions, out Quat[] frameRotations, out Vec3[] frameScalings )
			{
				framePositions = new Vec3[ frameKeys.Length ];
				frameRotations = new Quat[ frameKeys.Length ];
				frameScalings = new Vec3[ frameKeys.Length ];

				for( int nFrame = 0; nFrame < frameKeys.Length; nFrame++ )
				{
					double time = frameKeys[ nFrame ];

					Vec3 positionFrame;
					int positionKeyIndex = FindKeyIndexByTime( time, positionKeys );
					// Interpolates only when a following key exists and the time is not exactly on
					// the found key.
					if( positionKeyIndex < positionKeys.Length - 1 && positionKeys[ positionKeyIndex ].Time != time )
					{
						var positionKey1 = positionKeys[ positionKeyIndex ];
						var positionKey2 = positionKeys[ positionKeyIndex + 1 ];
						positionFrame = Interpolate( time, positionKey1, positionKey2 );
					}
					else
						positionFrame = positionKeys[ positionKeyIndex ].Offset;

					Quat rotationFrame;
					int rotationKeyIndex = FindKeyIndexByTime( time, rotationKeys );
					if( rotationKeyIndex < rotationKeys.Length - 1 && rotationKeys[ rotationKeyIndex ].Time != time )
					{
						var rotationKey1 = rotationKeys[ rotationKeyIndex ];
						var rotationKey2 = rotationKeys[ rotationKeyIndex + 1 ];
						rotationFrame = Interpolate( time, rotationKey1, rotationKey2 );
					}
					else
						rotationFrame = rotationKeys[ rotationKeyIndex ].Rotation;

					Vec3 scalingFrame;
					int scalingKeyIndex = FindKeyIndexByTime( time, scalingKeys );
					if( scalingKeyIndex < scalingKeys.Length - 1 && scalingKeys[ scalingKeyIndex ].Time != time )
					{
						var scalingKey1 = scalingKeys[ scalingKeyIndex ];
						var scalingKey2 = scalingKeys[ scalingKeyIndex + 1 ];
						scalingFrame = Interpolate( time, scalingKey1, scalingKey2 );
					}
					else
						scalingFrame = scalingKeys[ scalingKeyIndex ].Offset;

					framePositions[ nFrame ] = positionFrame;
					frameRotations[ nFrame ] = rotationFrame;
					frameScalings[ nFrame ] = scalingFrame;
				}
			}

			/// <summary>
			/// Drops per-bone keys while every affected bone's world position stays within
			/// interpolationError of the original. Bones must be ordered parents first, which
			/// SaveSkeleton's creation order gives because a parent has to exist before its child
			/// is created. Keys are the union of all bones' frame times; local and original world
			/// transforms are computed once, then bones are thinned in order and each thinned
			/// bone's world transforms are recomputed for its descendants.
			/// </summary>
			class SkeletonAnimationOptimizer
			{
				List<Bone> bones;
				/// <summary>
				/// Distance threshold compared against world position errors in CheckError.
				/// </summary>
				float interpolationError;

				//all keys of the animation
				List<double> keys;
				//frame keys and transformations of the bones
				double[][] frameKeys;
				Vec3[][] framePositions;
				Quat[][] frameRotations;
				Vec3[][] frameScalings;

				//local frame transformations of the bones
				Dictionary<double, Vec3[]> decompositedFramePositions;
				Dictionary<double, Quat[]> decompositedFrameRotations;
				Dictionary<double, Vec3[]> decompositedFrameScalings;

				//original absolute frame transformations of the bones
				Dictionary<double, Vec3[]> absoluteFramePositions;
				Dictionary<double, Quat[]> absoluteFrameRotations;
				Dictionary<double, Vec3[]> absoluteFrameScalings;

				//absolute frame transformations of the bones after optimization
				Dictionary<double, Vec3[]> relativeFramePositions;
				Dictionary<double, Quat[]> relativeFrameRotations;
				Dictionary<double, Vec3[]> relativeFrameScalings;

				//indices of bones in the list
				Dictionary<Bone, int> indices;

				/// <summary>
				/// Maps each bone to its list position so parents can be found in the per-time
				/// arrays; the same bone appearing twice would throw here.
				/// </summary>
				public SkeletonAnimationOptimizer( List<Bone> bones, float interpolationError )
				{
					this.bones = bones;
					this.interpolationError = interpolationError;

					//create dictionary "bone -> index"
					indices = new Dictionary<Bone, int>();
					for( int i = 0; i < bones.Count; i++ )
					{
						indices.Add( bones[ i ], i );
					}

					decompositedFramePositions = new Dictionary<double, Vec3[]>();
					decompositedFrameRotations = new Dictionary<double, Quat[]>();
					decompositedFrameScalings = new Dictionary<double, Vec3[]>();

					absoluteFramePositions = new Dictionary<double, Vec3[]>();
					absoluteFrameRotations = new Dictionary<double, Quat[]>();
					absoluteFrameScalings = new Dictionary<double, Vec3[]>();

					relativeFramePositions = new Dictionary<double, Vec3[]>();
					relativeFrameRotations = new Dictionary<double, Quat[]>();
					relativeFrameScalings = new Dictionary<double, Vec3[]>();
				}

				/// <summary>
				/// Same linear blend as the outer class, but on bare times and values so it can
				/// span non-adjacent kept keys.
				/// </summary>
				Vec3 Interpolate( double time, double time1, Vec3 position1, double time2, Vec3 position2 )
				{
					double interval = time2 - time1;
					float factor = (float)( ( time - time1 ) / interval );

					return ( 1.0f - factor ) * position1 + factor * position2;
				}

				Quat Interpolate( double time, double time1, Quat rotation1, double time2, Quat rotation2 )
				{
					double interval = time2 - time1;
					float factor = (float)( ( time - time1 ) / interval );

					return Quat.Slerp( rotation1, rotation2, factor );
				}

				/// <summary>
				/// Same search rule as the outer helper: index of the last time at or before the
				/// requested time, clamped to the array.
				/// </summary>
				int FindKeyIndexByTime( double time, double[] keys )
				{
					int i;
					for( i = 0; i < keys.Length - 1; i++ )
					{
						if( keys[ i + 1 ] > time )
							break;
					}
					return i;
				}

				/// <summary>
				/// Samples a thinned track: from the bracketing key it steps back to the nearest
				/// kept key and forward to the next kept key, and interpolates between them, or
				/// holds the last kept value when none follows. Example: keys at 0, 1, 2, 3 with 1
				/// and 2 dropped, time 1.5 blends keys 0 and 3 with factor 0.5.
				/// </summary>
				Vec3 FindValue( double[] bonesFrames, bool[] optimizedKeys, double time, Vec3[] values )
				{
					int index = FindKeyIndexByTime( time, bonesFrames );

					int index1 = index;
					// Key 0 is never dropped, so this backward scan always stops.
					for( ; optimizedKeys[ index1 ]; --index1 );
					int index2 = index + 1;
					for( ; ( index2 < optimizedKeys.Length ) && optimizedKeys[ index2 ]; index2++ );

					if( index2 < optimizedKeys.Length )
						return Interpolate( time, bonesFrames[ index1 ], values[ index1 ], bonesFrames[ index2 ], values[ index2 ] );
					else
						return values[ index1 ];
				}

				/// <summary>
				/// Rotation twin of the method above; bonesFrames and optimizedKeys have equal
				/// length, so its bounds test behaves the same.
				/// </summary>
				Quat FindValue( double[] bonesFrames, bool[] optimizedKeys, double time, Quat[] values )
				{
					int index = FindKeyIndexByTime( time, bonesFrames );

					int index1 = index;
					for( ; optimizedKeys[ index1 ]; --index1 );
					int index2 = index + 1;
					for( ; ( index2 < optimizedKeys.Length ) && optimizedKeys[ index2 ]; index2++ );

					if( index2 < bonesFrames.Length )
						return Interpolate( time, bonesFrames[ index1 ], values[ index1 ], bonesFrames[ index2 ], values[ index2 ] );
					else
						return values[ index1 ];
				}

				/// <summary>
				/// Samples an unthinned track with the same rule as InterpolateKeys.
				/// </summary>
				Vec3 FindValue( double[] bonesFrames, Vec3[] values, double time )
				{
					int index = FindKeyIndexByTime( time, bonesFrames );

					if( ( index < bonesFrames.Length - 1 ) && ( bonesFrames[ index ] != time ) )
						return Interpolate( time, bonesFrames[ index ], values[ index ], bonesFrames[ index + 1 ], values[ index + 1 ] );
					else
						return values[ index ];
				}

				Quat FindValue( double[] bonesFrames, Quat[] values, double time )
				{
					int index = FindKeyIndexByTime( time, bonesFrames );

					if( ( index < bonesFrames.Length - 1 ) && ( bonesFrames[ index ] != time ) )
						return Interpolate( time, bonesFrames[ index ], values[ index ], bonesFrames[ index + 1 ], values[ index + 1 ] );
					else
						return values[ index ];
				}

				/// <summary>
				/// For every union time, stores each bone's local transform in fresh per-time
				/// arrays, sampled from its own frames.
				/// </summary>
				void Decompress()
				{
					foreach( double key in keys )
					{
						var key1 = (double)key;
						var framePosition0 = new Vec3[ bones.Count ];
						var frameRotation0 = new Quat[ bones.Count ];
						var frameScaling0 = new Vec3[ bones.Count ];

						decompositedFramePositions.Add( key1, framePosition0 );
						decompositedFrameRotations.Add( key1, frameRotation0 );
						decompositedFrameScalings.Add( key1, frameScaling0 );

						for( int boneIndex = 0; boneIndex < bones.Count; boneIndex++ )
						{
							var bone = bones[ boneIndex ];

							Vec3 position;
							Quat rotation;
							Vec3 scale;

							// Bones with no frames in this clip sit at their bind pose at every
							// time.
							if( frameKeys[ boneIndex ].Length == 0 )
							{
								position = bone.Position;
								rotation = bone.Rotation;
								scale = bone.Scale;
							}
							else
							{
								position = FindValue( frameKeys[ boneIndex ], framePositions[ boneIndex ], key1 );
								rotation = FindValue( frameKeys[ boneIndex ], frameRotations[ boneIndex ], key1 );
								scale = FindValue( frameKeys[ boneIndex ], frameScalings[ boneIndex ], key1 );
							}
							framePosition0 = decompositedFramePositions[ key1 ];
							frameRotation0 = decompositedFrameRotations[ key1 ];
							frameScaling0 = decompositedFrameScalings[ key1 ];
							framePosition0[ boneIndex ] = position;
							frameRotation0[ boneIndex ] = rotation;
							frameScaling0[ boneIndex ] = scale;

							decompositedFramePositions[ key1 ] = framePosition0;
							decompositedFrameRotations[ key1 ] = frameRotation0;
							decompositedFrameScalings[ key1 ] = frameScaling0;
						}
					}
				}

				/// <summary>
				/// Composes original world transforms per time from local ones: position = parent
				/// rotation * (parent scale * local position) + parent position, rotations
				/// multiply, scales multiply per component. Example: parent at (0, 1, 0), no
				/// rotation, scale 2, child local (1, 0, 0) gives world (2, 1, 0).
				/// </summary>
				void BuildAbsoluteSkeletonTransformations()
				{
					foreach( double key in keys )
					{
						var key1 = (double)key;
						var framePosition0 = new Vec3[ bones.Count ];
						var frameRotation0 = new Quat[ bones.Count ];
						var frameScaling0 = new Vec3[ bones.Count ];

						absoluteFramePositions.Add( key1, framePosition0 );
						absoluteFrameRotations.Add( key1, frameRotation0 );
						absoluteFrameScalings.Add( key1, frameScaling0 );

						for( int i = 0; i < bones.Count; i++ )
						{
							var bone = bones[ i ];

							var parentPosition = Vec3.Zero;
							var parentRotation = Quat.Identity;
							var parentScaling = new Vec3( 1.0f, 1.0f, 1.0f );
							if( bone.Parent != null )
							{
								int parentIndex = indices[ bone.Parent ];
								parentPosition = absoluteFramePositions[ key1 ][ parentIndex ];
								parentRotation = absoluteFrameRotations[ key1 ][ parentIndex ];
								parentScaling = absoluteFrameScalings[ key1 ][ parentIndex ];
							}

							var position0 = decompositedFramePositions[ key1 ][ i ];
							var rotation0 = decompositedFrameRotations[ key1 ][ i ];
							var scaling0 = decompositedFrameScalings[ key1 ][ i ];

							// The parent's entry for this time must already be filled, which the
							// parents-first bone order guarantees.
							var positionAbs = parentRotation * ( parentScaling * position0 ) + parentPosition;
							var rotationAbs = parentRotation * rotation0;
							var scaleAbs = parentScaling * scaling0;

							framePosition0 = absoluteFramePositions[ key1 ];
							frameRotation0 = absoluteFrameRotations[ key1 ];
							frameScaling0 = absoluteFrameScalings[ key1 ];
							framePosition0[ i ] = positionAbs;
							frameRotation0[ i ] = rotationAbs;
							frameScaling0[ i ] = scaleAbs;

							absoluteFramePositions[ key1 ] = framePosition0;
							absoluteFrameRotations[ key1 ] = frameRotation0;
							absoluteFrameScalings[ key1 ] = frameScaling0;
						}
					}
				}

				/// <summary>
				/// Starts the optimized world transforms as copies of the originals, so later
				/// updates never change the reference values used for error checks.
				/// </summary>
				void ExtractDecompositedSkeleton()
				{
					foreach( double key in keys )
					{
						var key1 = (double)key;

						var framePosition0 = new Vec3[ bones.Count ];
						absoluteFramePositions[ key1 ].CopyTo( framePosition0, 0 );
						var frameRotation0 = new Quat[ bones.Count ];
						absoluteFrameRotations[ key1 ].CopyTo( frameRotation0, 0 );
						var frameScaling0 = new Vec3[ bones.Count ];
						absoluteFrameScalings[ key1 ].CopyTo( frameScaling0, 0 );

						relativeFramePositions.Add( key1, framePosition0 );
						relativeFrameRotations.Add( key1, frameRotation0 );
						relativeFrameScalings.Add( key1, frameScaling0 );
					}
				}

				/// <summary>
				/// Recomputes one bone's optimized world transform at every union time from its
				/// thinned keys and its parent's optimized transform. Because bones are processed
				/// parents first, a child optimized later composes against its parent's already
				/// thinned motion.
				/// </summary>
				void BuildRelativeSkeleton( int boneIndex )
				{
					foreach( double key in keys )
					{
						var key1 = (double)key;
						var frameRelativePosition = relativeFramePositions[ key1 ];
						var frameRelativeRotation = relativeFrameRotations[ key1 ];
						var frameRelativeScaling = relativeFrameScalings[ key1 ];

						var bone = bones[ boneIndex ];

						var parentPosition = Vec3.Zero;
						var parentRotation = Quat.Identity;
						var parentScale = new Vec3( 1.0f, 1.0f, 1.0f );
						// Root bones compose against the identity transform.
						if( bone.Parent != null )
						{
							int parentIndex = indices[ bone.Parent ];
							parentPosition = relativeFramePositions[ key1 ][ parentIndex ];
							parentRotation = relativeFrameRotations[ key1 ][ parentIndex ];
							parentScale = relativeFrameScalings[ key1 ][ parentIndex ];
						}

						Vec3 position;
						Quat rotation;
						Vec3 scale;

						if( frameKeys[ boneIndex ].Length == 0 )
						{
							position = bone.Position;
							rotation = bone.Rotation;
							scale = bone.Scale;
						}
						else
						{
							position = FindValue( frameKeys[ boneIndex ], framePositions[ boneIndex ], key1 );
							rotation = FindValue( frameKeys[ boneIndex ], frameRotations[ boneIndex ], key1 );
							scale = FindValue( frameKeys[ boneIndex ], frameScalings[ boneIndex ], key1 );
						}

						var curentPosition0 = parentRotation * ( parentScale * position ) + parentPosition;
						var curentRotation0 = parentRotation * rotation;
						var curentScaling0 = parentScale * scale;

						frameRelativePosition[ boneIndex ] = curentPosition0;
						frameRelativeRotation[ boneIndex ] = curentRotation0;
						frameRelativeScaling[ boneIndex ] = curentScaling0;

						relativeFramePositions[ key1 ] = frameRelativePosition;
						relativeFrameRotations[ key1 ] = frameRelativeRotation;
						relativeFrameScalings[ key1 ] = frameRelativeScaling;
					}
				}

				/// <summary>
				/// Decides whether the key just flagged at firstInvalidFrameIndex may be dropped.
				/// Over union times from the last kept key to the key after the flagged one, it
				/// rebuilds the optimized bone from kept keys and its descendants from their
				/// original local values, composes them from the parent's optimized transform, and
				/// compares each world position with the original. Rotation and scale errors count
				/// only through the positions they move.
				/// </summary>
				bool CheckError( LinkedList<Bone> skeletonSequence, int optimizedBoneIndex, int firstInvalidFrameIndex, bool[] optimizedKeys )
				{
					//find the last frame which wasn't optimized
					int lastValidFrameIndex = firstInvalidFrameIndex - 1;
					// Walks back past dropped keys to the last kept one; key 0 is always kept, so
					// this stops.
					for( ; optimizedKeys[ lastValidFrameIndex ]; lastValidFrameIndex-- );
					double lastValidFrameTime = frameKeys[ optimizedBoneIndex ][ lastValidFrameIndex ];
					double firstInvalidFrameTime;
					// When the flagged key is the bone's last, the check runs to the end of the
					// animation.
					if( ( firstInvalidFrameIndex + 1 ) < frameKeys[ optimizedBoneIndex ].Length )
						firstInvalidFrameTime = frameKeys[ optimizedBoneIndex ][ firstInvalidFrameIndex + 1 ];
					else
						firstInvalidFrameTime = double.MaxValue;

					foreach( double key in keys )
					{
						var key1 = (double)key;

						//skip frames before the last frame which wasn't optimized
						if( key1 < lastValidFrameTime )
							continue;

						//stop after the next frame
						if( key1 > firstInvalidFrameTime )
							return true;

						Vec3[] localPositions = decompositedFramePositions[ key1 ];
						Quat[] localRotations = decompositedFrameRotations[ key1 ];
						Vec3[] localScalings = decompositedFrameScalings[ key1 ];

						Vec3[] originalPositions = absoluteFramePositions[ key1 ];

						Vec3[] relativePositions = relativeFramePositions[ key1 ];
						Quat[] relativeRotations = relativeFrameRotations[ key1 ];
						Vec3[] relativeScalings = relativeFrameScalings[ key1 ];

						Vec3[] compositedPositions = new Vec3[ bones.Count ];
						Quat[] compositedRotations = new Quat[ bones.Count ];
						Vec3[] compositedScalings = new Vec3[ bones.Count ];

						// The optimized bone's parent is seeded with its already optimized
						// transform, since the subtree walk starts below it.
						Bone parent = bones[ optimizedBoneIndex ].Parent;
						if( parent != null )
						{
							int parentIndex = indices[ parent ];

							compositedPositions[ parentIndex ] = relativePositions[ parentIndex ];
							compositedRotations[ parentIndex ] = relativeRotations[ parentIndex ];
							compositedScalings[ parentIndex ] = relativeScalings[ parentIndex ];
						}

						// The sequence is breadth-first from the optimized bone, so each bone's
						// parent is composed before the bone itself.
						foreach( Bone bone in skeletonSequence )
						{
							int boneIndex = indices[ bone ];

							Vec3 originalPosition = originalPositions[ boneIndex ];

							var positionParent = Vec3.Zero;
							var rotationParent = Quat.Identity;
							var scalingParent = new Vec3( 1.0f, 1.0f, 1.0f );
							if( bone.Parent != null )
							{
								int parentIndex = indices[ bone.Parent ];
								positionParent = compositedPositions[ parentIndex ];
								rotationParent = compositedRotations[ parentIndex ];
								scalingParent = compositedScalings[ parentIndex ];
							}

							Vec3 position;
							Quat rotation;
							Vec3 scaling;
							// Only the bone being thinned uses kept keys; every descendant keeps
							// its original local motion.
							if( boneIndex == optimizedBoneIndex )
							{
								position = FindValue( frameKeys[ boneIndex ], optimizedKeys, key1, framePositions[ boneIndex ] );
								rotation = FindValue( frameKeys[ boneIndex ], optimizedKeys, key1, frameRotations[ boneIndex ] );
								scaling = FindValue( frameKeys[ boneIndex ], optimizedKeys, key1, frameScalings[ boneIndex ] );
							}
							else
							{
								position = localPositions[ boneIndex ];
								rotation = localRotations[ boneIndex ];
								scaling = localScalings[ boneIndex ];
							}

							var positionComposited = rotationParent * ( scalingParent * position ) + positionParent;
							var rotationComposited = rotationParent * rotation;
							var scalingComposited = scalingParent * scaling;

							compositedPositions[ boneIndex ] = positionComposited;
							compositedRotations[ boneIndex ] = rotationComposited;
							compositedScalings[ boneIndex ] = scalingComposited;

							var positionError = positionComposited - originalPosition;
							// Failing at equality: with a threshold of 0.005, an error of 0.004
							// passes and 0.005 rejects the drop.
							if( positionError.Length() >= interpolationError )
								return false;
						}
					}

					return true;
				}

				/// <summary>
				/// Thins every bone's keys in place: the element arrays of the caller's jagged
				/// arrays are replaced, so the caller sees the thinned data. Bones without frames
				/// or without children are left as they are.
				/// </summary>
				public void OptimizeSkeletonAnimation( ref double[][] frameKeys, ref Vec3[][] framePositions, ref Quat[][] frameRotations, ref Vec3[][] frameScalings )
				{
					//get initial animation data
					this.frameKeys = frameKeys;
					this.framePositions = framePositions;
					this.frameRotations = frameRotations;
					this.frameScalings = frameScalings;

					// Union of all bones' key times, sorted, shared by every later stage as the
					// set of times to check.
					var sortedKeys = new SortedDictionary<double, int>();
					for( int i = 0; i < bones.Count; i++ )
						for( int j = 0; j < frameKeys[ i ].Length; ++j )
							sortedKeys[ frameKeys[ i ][ j ] ] = 0;
					this.keys = new List<double>( sortedKeys.Keys.Count );
					this.keys.AddRange( sortedKeys.Keys );

					// These three stages must run in this order: local values, then original world
					// values, then the working copy of them.
					Decompress();

					BuildAbsoluteSkeletonTransformations();

					ExtractDecompositedSkeleton();

					//iterate all bones
					for( int boneIndex = 0; boneIndex < bones.Count; boneIndex++ )
					{
						// Leaf bones and bones with no frames in the clip keep all their keys.
						if( ( frameKeys[ boneIndex ].Length == 0 ) || ( bones[ boneIndex ].Children.Count == 0 ) )
							continue;

						//build sequence of bones for recalculations
						var skeletonSequence = new LinkedList<Bone>();
						// The optimized bone and all its descendants, since moving it moves every
						// one of them.
						Bone rootBone = bones[ boneIndex ];
						var nextBone = new Queue<Bone>();
						nextBone.Enqueue( rootBone );
						while( nextBone.Count > 0 )
						{
							var current = nextBone.Dequeue();
							skeletonSequence.AddLast( current );

							//add children
							foreach( Bone bone in current.Children )
								nextBone.Enqueue( bone );
						}

						//search optimized keys
						var optimizedKeys = new bool[ frameKeys[ boneIndex ].Length ];
						for( int i = 0; i < frameKeys[ boneIndex ].Length; ++i )
							optimizedKeys[ i ] = false;

						var optimizedKeys2 = new List<double>();
						// The first key is always kept. Each later key is flagged as dropped and
						// kept again only if CheckError fails. Example: keys t0 to t4 where
						// dropping t1 and t2 passes, t3 fails and t4 passes leaves [t0, t3]; the
						// bone then holds t3's value to the end.
						optimizedKeys2.Add( frameKeys[ boneIndex ][ 0 ] );
						for( int i = 1; i < frameKeys[ boneIndex ].Length; ++i )
						{
							optimizedKeys[ i ] = true;
							if( !CheckError( skeletonSequence, boneIndex, i, optimizedKeys ) )
							{
								optimizedKeys[ i ] = false;
								optimizedKeys2.Add( frameKeys[ boneIndex ][ i ] );
							}
						}

						var newPositions = new Vec3[ optimizedKeys2.Count ];
						var newRotations = new Quat[ optimizedKeys2.Count ];
						var newScalings = new Vec3[ optimizedKeys2.Count ];

						// Compacts the kept keys in their original order into the new value
						// arrays.
						int index = 0;
						for( int i = 0; i < frameKeys[ boneIndex ].Length; ++i )
						{
							if( !optimizedKeys[ i ] )
							{
								newPositions[ index ] = framePositions[ boneIndex ][ i ];
								newRotations[ index ] = frameRotations[ boneIndex ][ i ];
								newScalings[ index ] = frameScalings[ boneIndex ][ i ];
								index += 1;
							}
						}

						//update keys of optimized bone
						frameKeys[ boneIndex ] = optimizedKeys2.ToArray();
						// Frame times, positions, rotations and scales of the bone are replaced
						// together, so their lengths always match.
						framePositions[ boneIndex ] = newPositions;
						frameRotations[ boneIndex ] = newRotations;
						frameScalings[ boneIndex ] = newScalings;

						// Must follow the replacement above, so that children checked later
						// compose against this bone's thinned motion.
						BuildRelativeSkeleton( boneIndex );
					}
				}
			}

			/// <summary>
			/// One scene mesh taken into the owner's output mesh, with its own transform,
			/// collision, unwrap channel, user values, material override and UV and normal
			/// inversion.
			/// </summary>
			public sealed class Source
			{
				ImportMesh owner;

				//variables
				string name = "";
				Vec3 position = Vec3.Zero;
				Quat rotation = Quat.Identity;
				Vec3 scale = new Vec3( 1, 1, 1 );

				//general
				bool allowCollision = true;
				UVUnwrapChannels uvUnwrapChannel = UVUnwrapChannels.None;
				/// <summary>
				/// Internal so CanMergeSubMeshes can compare two sources' values directly;
				/// SaveMergedMesh copies the values into the submesh.
				/// </summary>
				internal Dictionary<string, string> textUserDictionary = new Dictionary<string, string>();

				//material
				string overrideMaterial = "";
				bool invertUCoordinate = false;
				bool invertVCoordinate = false;

				//geometry
				bool invertNormals = false;

				[TypeConverter( typeof( LocalizedEnumConverter ) )]
				public enum UVUnwrapChannels
				{
					[LocalizedDisplayName( "None", "ModelImportConfiguration" )]
					None = 0,
					TexCoord0,
					TexCoord1,
					TexCoord2,
					TexCoord3,
				}

				internal Source( ImportMesh owner )
				{
					this.owner = owner;
				}

				[Browsable( false )]
				public ImportMesh Owner
				{
					get { return owner; }
				}

				[LocalizedCategory( "Source", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "Name", "ModelImportConfiguration" )]
				public string Name
				{
					get { return name; }
					set
					{
						if( string.IsNullOrEmpty( value ) )
						{
							Log.Warning( ModelImportConfiguration.Translate( "Name can't be empty." ) );
							return;
						}

						if( name == value )
							return;

						name = value;
					}
				}

				/// <summary>
				/// With a skeleton the per-source transform is not applied to vertices, so the
				/// setters below force identity values. Load assigns the fields directly and is not
				/// affected by this.
				/// </summary>
				bool IsOffsetsEditable()
				{
					if( owner != null && owner.createSkeleton )
						return false;
					return true;
				}

				[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "Position", "ModelImportConfiguration" )]
				[DefaultValue( typeof( Vec3 ), "0 0 0" )]
				public Vec3 Position
				{
					get { return position; }
					set
					{
						if( !IsOffsetsEditable() )
							value = Vec3.Zero;
						position = value;
					}
				}

				[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "Rotation", "ModelImportConfiguration" )]
				[DefaultValue( typeof( Quat ), "0 0 0" )]
				public Quat Rotation
				{
					get { return rotation; }
					set
					{
						if( !IsOffsetsEditable() )
							value = Quat.Identity;
						rotation = value;
					}
				}

				[LocalizedCategory( "Transform", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "Scale", "ModelImportConfiguration" )]
				[DefaultValue( typeof( Vec3 ), "1 1 1" )]
				public Vec3 Scale
				{
					get { return scale; }
					set
					{
						if( !IsOffsetsEditable() )
							value = new Vec3( 1, 1, 1 );
						scale = value;
					}
				}

				//general

				[LocalizedCategory( "General", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "AllowCollision", "ModelImportConfiguration" )]
				[DefaultValue( true )]
				[TypeConverter( typeof( LocalizedBooleanConverter ) )]
				public bool AllowCollision
				{
					get { return allowCollision; }
					set { allowCollision = value; }
				}

				[LocalizedCategory( "General", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "UVUnwrapChannel", "ModelImportConfiguration" )]
				[DefaultValue( UVUnwrapChannels.None )]
				public UVUnwrapChannels UVUnwrapChannel
				{
					get { return uvUnwrapChannel; }
					set { uvUnwrapChannel = value; }
				}

				public class SourceTextUserDictionaryTypeConverter : TypeConverter
				{
					public override object ConvertTo( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType )
					{
						return ModelImportConfiguration.Translate( "(Collection)" );
					}
				}

				[LocalizedCategory( "General", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "TextUserDictionary", "ModelImportConfiguration" )]
				[TypeConverter( typeof( SourceTextUserDictionaryTypeConverter ) )]
				[Editor( "Engine.Renderer.Editor.ModelImportMeshSourceCollectionEditor, Renderer.Editor", typeof( System.Drawing.Design.UITypeEditor ) )]
				public ICollection<KeyValuePair<string, string>> TextUserDictionary
				{
					get { return textUserDictionary; }
				}

				//material
				[LocalizedCategory( "Material", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "OverrideMaterial", "ModelImportConfiguration" )]
				[DefaultValue( "" )]
				[Editor( typeof( EditorMaterialUITypeEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
				public string OverrideMaterial
				{
					get { return overrideMaterial; }
					set { overrideMaterial = value; }
				}

				[LocalizedCategory( "Material", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "InvertUCoordinate", "ModelImportConfiguration" )]
				[DefaultValue( false )]
				[TypeConverter( typeof( LocalizedBooleanConverter ) )]
				public bool InvertUCoordinate
				{
					get { return invertUCoordinate; }
					set { invertUCoordinate = value; }
				}

				[LocalizedCategory( "Material", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "InvertVCoordinate", "ModelImportConfiguration" )]
				[DefaultValue( false )]
				[TypeConverter( typeof( LocalizedBooleanConverter ) )]
				public bool InvertVCoordinate
				{
					get { return invertVCoordinate; }
					set { invertVCoordinate = value; }
				}

				[LocalizedCategory( "Geometry", "ModelImportConfiguration" )]
				[LocalizedDisplayName( "InvertNormals", "ModelImportConfiguration" )]
				[DefaultValue( false )]
				[TypeConverter( typeof( LocalizedBooleanConverter ) )]
				public bool InvertNormals
				{
					get { return invertNormals; }
					set { invertNormals = value; }
				}

				/// <summary>
				/// Optional attributes keep current values when absent. Unlike the configuration's
				/// map formats, an unrecognized unwrap channel name throws here.
				/// </summary>
				public void Load( TextBlock block )
				{
					if( block.IsAttributeExist( "name" ) )
						name = block.GetAttribute( "name" );

					if( block.IsAttributeExist( "position" ) )
						position = Vec3.Parse( block.GetAttribute( "position" ) );
					if( block.IsAttributeExist( "rotation" ) )
						rotation = Quat.Parse( block.GetAttribute( "rotation" ) );
					if( block.IsAttributeExist( "scale" ) )
						scale = Vec3.Parse( block.GetAttribute( "scale" ) );

					//general
					if( block.IsAttributeExist( "allowCollision" ) )
						allowCollision = bool.Parse( block.GetAttribute( "allowCollision" ) );
					// Parsed by enum name, as Save writes it with ToString.
					if( block.IsAttributeExist( "uvUnwrapChannel" ) )
						uvUnwrapChannel = (UVUnwrapChannels)Enum.Parse( typeof( UVUnwrapChannels ), block.GetAttribute( "uvUnwrapChannel" ) );
					{
						TextBlock childBlock = block.FindChild( "textUserDictionary" );
						if( childBlock != null )
						{
							// User values from the file are merged into any already present, later
							// names overwriting earlier ones.
							foreach( TextBlock.Attribute attribute in childBlock.Attributes )
								textUserDictionary[ attribute.Name ] = attribute.Value;
						}
					}

					//material
					if( block.IsAttributeExist( "overrideMaterial" ) )
						overrideMaterial = block.GetAttribute( "overrideMaterial" );
					if( block.IsAttributeExist( "invertUCoordinate" ) )
						invertUCoordinate = bool.Parse( block.GetAttribute( "invertUCoordinate" ) );
					if( block.IsAttributeExist( "invertVCoordinate" ) )
						invertVCoordinate = bool.Parse( block.GetAttribute( "invertVCoordinate" ) );

					//geometry
					if( block.IsAttributeExist( "invertNormals" ) )
						invertNormals = bool.Parse( block.GetAttribute( "invertNormals" ) );
				}

				/// <summary>
				/// The name is always written; other values only when not at their defaults,
				/// mirroring Load.
				/// </summary>
				public void Save( TextBlock block )
				{
					block.SetAttribute( "name", name.ToString() );

					if( position != Vec3.Zero )
						block.SetAttribute( "position", position.ToString() );
					if( rotation != Quat.Identity )
						block.SetAttribute( "rotation", rotation.ToString() );
					if( scale != new Vec3( 1, 1, 1 ) )
						block.SetAttribute( "scale", scale.ToString() );

					//general
					if( !allowCollision )
						block.SetAttribute( "allowCollision", allowCollision.ToString() );
					if( uvUnwrapChannel != UVUnwrapChannels.None )
						block.SetAttribute( "uvUnwrapChannel", uvUnwrapChannel.ToString() );
					if( textUserDictionary.Count != 0 )
					{
						TextBlock childBlock = block.AddChild( "textUserDictionary" );
						foreach( var item in textUserDictionary )
							childBlock.SetAttribute( item.Key, item.Value );
					}

					//material
					if( !string.IsNullOrEmpty( overrideMaterial ) )
						block.SetAttribute( "overrideMaterial", overrideMaterial.ToString() );
					if( invertUCoordinate )
						block.SetAttribute( "invertUCoordinate", invertUCoordinate.ToString() );
					if( invertVCoordinate )
						block.SetAttribute( "invertVCoordinate", invertVCoordinate.ToString() );

					//geometry
					if( invertNormals )
						block.SetAttribute( "invertNormals", invertNormals.ToString() );
				}

				public override string ToString()
				{
					string s = ModelImportConfiguration.Translate( "Source" );
					if( !string.IsNullOrEmpty( Name ) )
						s += ": " + Name;
					return s;
				}

				//others

				public string GetTextUserValue( string key )
				{
					string value;
					if( textUserDictionary.TryGetValue( key, out value ) )
						return value;
					return null;
				}

				/// <summary>
				/// Empty keys are refused with a warning; a null value is stored as "" so lookups
				/// never return null for an existing key.
				/// </summary>
				public void SetTextUserValue( string key, string value )
				{
					if( string.IsNullOrEmpty( key ) )
					{
						Log.Warning( "ModelImportConfiguration.ImportMesh.Source: SetTextUserValue: Key is null or empty." );
						return;
					}

					if( value == null )
						value = "";

					textUserDictionary[ key ] = value;
				}

				public void RemoveTextUserValue( string key )
				{
					textUserDictionary.Remove( key );
				}

				public void RemoveAllTextUserValues()
				{
					textUserDictionary.Clear();
				}
			}

			/// <summary>
			/// One named clip cut from the scene timeline, with its frame range, kind and bones
			/// whose motion is left out.
			/// </summary>
			public class AnimationItem
			{
				AnimationTypes format = AnimationTypes.Skeleton;

				string name = "";
				/// <summary>
				/// Range ends in scene frames; SaveSkeleton turns them into seconds through the
				/// scene frame rate and the animation speed.
				/// </summary>
				double frameBegin;
				double frameEnd;

				string disableBones = "";

				public AnimationItem()
				{
				}

				[LocalizedDisplayName( "_Name", "ModelImportConfiguration" )]
				public string Name
				{
					get { return name; }
					set { name = value; }
				}

				[LocalizedDisplayName( "FrameBegin", "ModelImportConfiguration" )]
				[DefaultValue( 0.0 )]
				public double FrameBegin
				{
					get { return frameBegin; }
					set { frameBegin = value; }
				}

				[LocalizedDisplayName( "FrameEnd", "ModelImportConfiguration" )]
				[DefaultValue( 0.0 )]
				public double FrameEnd
				{
					get { return frameEnd; }
					set { frameEnd = value; }
				}

				[LocalizedDisplayName( "DisableBones", "ModelImportConfiguration" )]
				[LocalizedDescription( "The list of bones for which transformation is ignored. Example: \"name1;name2;name3\".", "ModelImportConfiguration" )]
				[DefaultValue( "" )]
				public string DisableBones
				{
					get { return disableBones; }
					set { disableBones = value; }
				}

				public override string ToString()
				{
					return Name;
				}

				public void Load( TextBlock block )
				{
					if( block.IsAttributeExist( "name" ) )
						name = block.GetAttribute( "name" );
					if( block.IsAttributeExist( "frameBegin" ) )
						frameBegin = double.Parse( block.GetAttribute( "frameBegin" ) );
					if( block.IsAttributeExist( "frameEnd" ) )
						frameEnd = double.Parse( block.GetAttribute( "frameEnd" ) );
					if( block.IsAttributeExist( "format" ) )
					{
						try
						{
							format = (AnimationTypes)Enum.Parse( typeof( AnimationTypes ), block.GetAttribute( "format" ) );
						}
						catch
						{
						}
					}
					if( block.IsAttributeExist( "disableBones" ) )
						disableBones = block.GetAttribute( "disableBones" );
				}

				public void Save( TextBlock block )
				{
					block.SetAttribute( "name", name );
					block.SetAttribute( "frameBegin", frameBegin.ToString() );
					block.SetAttribute( "frameEnd", frameEnd.ToString() );
					if( format != AnimationTypes.Skeleton )
						block.SetAttribute( "format", format.ToString() );
					if( !string.IsNullOrEmpty( disableBones ) )
						block.SetAttribute( "disableBones", disableBones );
				}

				/// <summary>
				/// True for the three kinds that include skeleton motion; only these become tracks
				/// in SaveSkeleton.
				/// </summary>
				public bool IsSkeletonAnimation()
				{
					return format == AnimationTypes.Skeleton || format == AnimationTypes.SkeletonAndPose || format == AnimationTypes.SkeletonAndMorph;
				}

				public bool IsPoseAnimation()
				{
					return format == AnimationTypes.Pose || format == AnimationTypes.SkeletonAndPose;
				}

				public bool IsMorphAnimation()
				{
					return format == AnimationTypes.Morph || format == AnimationTypes.SkeletonAndMorph;
				}

				/// <summary>
				/// True for every kind except plain Skeleton.
				/// </summary>
				public bool IsVertexAnimation()
				{
					return ( format == AnimationTypes.Morph || format == AnimationTypes.Pose || format == AnimationTypes.SkeletonAndPose || format == AnimationTypes.SkeletonAndMorph );
				}
			}

			/// <summary>
			/// Concatenates the parts into one vertex list and one index list, optionally merging
			/// vertices that match within tolerance. Part indices are translated through
			/// resultIndexList, so a part whose vertex 0 matches vertex 2 of an earlier 3-vertex
			/// part gets index 2 for it and 3, 4 and so on for new vertices. Without merging,
			/// output vertices keep their concatenated order.
			/// </summary>
			void DecomposeMesh( bool mergeCloseVertices, ModelImportSceneSource.MeshSource.Vertex[][] inputVertexList,
				int[][] inputIndicesList, ModelImportSceneSource.MeshSource.BoneAssignmentItem[][][] inputBoneAssignmentsList,
				out ModelImportSceneSource.MeshSource.Vertex[] outputVertexList, out int[] outputIndicesList,
				out ModelImportSceneSource.MeshSource.BoneAssignmentItem[][] outputBoneAssignmentsList )
			{
				var vertexList = new List<ModelImportSceneSource.MeshSource.Vertex>( 2048 );
				var indicesList = new List<int>( 2048 );
				var boneAssignmentsList = new List<ModelImportSceneSource.MeshSource.BoneAssignmentItem[]>( 512 );

				OctreeContainer octree = null;
				List<int> octreeIndexToResultVerticesList = null;

				//create octree for searching close vertices
				if( mergeCloseVertices )
				{
					// Octree bounds must contain every vertex's search box: they cover all
					// positions, grow by the merge radius, and get at least 0.001 per axis so a
					// flat mesh still has volume.
					Bounds globalBounds = Bounds.Cleared;
					foreach( ModelImportSceneSource.MeshSource.Vertex[] partVertexList in inputVertexList )
					{
						foreach( ModelImportSceneSource.MeshSource.Vertex vertex in partVertexList )
							globalBounds.Add( vertex.position );
					}
					// Every search box reaches out by the merge radius, so the tree is widened by
					// the same amount.
					globalBounds.Expand( mergeCloseVerticesRadius );

					if( globalBounds.GetSize().X < 0.001f )
						globalBounds.Expand( new Vec3( 0.001f, 0, 0 ) );
					if( globalBounds.GetSize().Y < 0.001f )
						globalBounds.Expand( new Vec3( 0, 0.001f, 0 ) );
					if( globalBounds.GetSize().Z < 0.001f )
						globalBounds.Expand( new Vec3( 0, 0, 0.001f ) );
					// Grows by a further 1 percent of the size in each direction.
					globalBounds.Expand( globalBounds.GetSize() * defaultIgnoreWorldSizeLess );

					OctreeContainer.InitSettings settings = new OctreeContainer.InitSettings();
					settings.InitialOctreeBounds = globalBounds;
					settings.OctreeBoundsRebuildExpand = Vec3.Zero;
					// Octree nodes are limited to one fiftieth of the bounds size per axis.
					settings.MinNodeSize = globalBounds.GetSize() / 50;
					octree = new OctreeContainer( settings );
					octreeIndexToResultVerticesList = new List<int>( 512 );
				}

				int count = inputVertexList.Length;

				//create vertex and indices array
				bool hasBones = inputBoneAssignmentsList != null;
				// Parts are handled in order, so earlier parts' vertices are available as merge
				// targets for later parts.
				for( int nPart = 0; nPart < count; nPart++ )
				{
					var partVertexList = inputVertexList[ nPart ];
					var partIndexList = inputIndicesList[ nPart ];
					var resultIndexList = new int[ partVertexList.Length ];

					for( int nVertex = 0; nVertex < partVertexList.Length; nVertex++ )
					{
						ModelImportSceneSource.MeshSource.Vertex vertex = partVertexList[ nVertex ];

						ModelImportSceneSource.MeshSource.BoneAssignmentItem[] boneAssignments = null;
						if( hasBones )
							boneAssignments = inputBoneAssignmentsList[ nPart ][ nVertex ];

						//find index of vertices inside output buffer
						int index = -1;

						Bounds vertexBounds = new Bounds( vertex.position );
						vertexBounds.Expand( mergeCloseVerticesRadius );

						//search current vertex inside result buffer
						if( mergeCloseVertices )
						{
							// Candidates are kept vertices whose boxes overlap this vertex's box;
							// the first that also passes the full comparison and has the same bone
							// assignments is reused.
							foreach( int octreeIndex in octree.GetObjects( vertexBounds, uint.MaxValue ) )
							{
								int index2 = octreeIndexToResultVerticesList[ octreeIndex ];
								if( index2 == -1 )
									Log.Warning( "ERROR: Internal error: octreeIndexToResultVerticesList[ octreeIndex ] == -1." );

								// The octree only narrows the search; the full attribute
								// comparison decides.
								if( !CompareVerticesByAccurateMerging( vertexList[ index2 ], vertex ) )
									continue;
								if( hasBones && !CompareSkeletonAssignmentItems( boneAssignmentsList[ index2 ], boneAssignments ) )
									continue;

								index = index2;
								break;
							}
						}

						//add new record to vertex array
						if( index == -1 )
						{
							// A new output vertex gets the next index, and its bone assignments
							// are stored at the same position so both lists stay parallel.
							index = vertexList.Count;
							vertexList.Add( vertex );
							if( hasBones )
								boneAssignmentsList.Add( boneAssignments );

							if( octree != null )
							{
								int objectIndex = octree.AddObject( vertexBounds, 1 );
								// Octree object numbers need not be dense, so the lookup list
								// grows with -1 placeholders up to the returned number.
								while( octreeIndexToResultVerticesList.Count <= objectIndex )
									octreeIndexToResultVerticesList.Add( -1 );
								octreeIndexToResultVerticesList[ objectIndex ] = index;
							}
						}

						//add record to index buffer
						resultIndexList[ nVertex ] = index;
					}

					//add indices to index buffer
					foreach( int partIndex in partIndexList )
					{
						// Part index buffers refer to part-local vertices; this turns them into
						// merged output indices.
						int n = resultIndexList[ partIndex ];
						indicesList.Add( n );
					}
				}

				if( octree != null )
					octree.Dispose();

				outputVertexList = vertexList.ToArray();
				outputIndicesList = indicesList.ToArray();
				// When no bone assignments were given this list is empty.
				outputBoneAssignmentsList = boneAssignmentsList.ToArray();
			}

			/// <summary>
			/// Vertices merge only when position is within the merge radius, normal within 0.01,
			/// and color and all four texture coordinate sets within 0.001 per component.
			/// </summary>
			bool CompareVerticesByAccurateMerging( ModelImportSceneSource.MeshSource.Vertex v1, ModelImportSceneSource.MeshSource.Vertex v2 )
			{
				//position
				if( !v1.position.Equals( v2.position, mergeCloseVerticesRadius ) )
					return false;

				//normal
				if( !v1.normal.Equals( v2.normal, defaultIgnoreWorldSizeLess ) )
					return false;

				//color
				if( !v1.color.Equals( v2.color, 0.001f ) )
					return false;

				//texCoord
				if( !v1.texCoord0.Equals( v2.texCoord0, 0.001f ) )
					return false;
				if( !v1.texCoord1.Equals( v2.texCoord1, 0.001f ) )
					return false;
				if( !v1.texCoord2.Equals( v2.texCoord2, 0.001f ) )
					return false;
				if( !v1.texCoord3.Equals( v2.texCoord3, 0.001f ) )
					return false;

				return true;
			}

			/// <summary>
			/// Same number of assignments in the same order, same bones, and weights within 0.001.
			/// </summary>
			bool CompareSkeletonAssignmentItems( ModelImportSceneSource.MeshSource.BoneAssignmentItem[] v1, ModelImportSceneSource.MeshSource.BoneAssignmentItem[] v2 )
			{
				if( v1.Length != v2.Length )
					return false;

				for( int n = 0; n < v1.Length; n++ )
				{
					ModelImportSceneSource.MeshSource.BoneAssignmentItem item1 = v1[ n ];
					ModelImportSceneSource.MeshSource.BoneAssignmentItem item2 = v2[ n ];

					if( item1.BoneIndex != item2.BoneIndex )
						return false;

					// A weight difference of 0.0005 still counts as equal.
					if( Math.Abs( item1.Weight - item2.Weight ) > 0.001f )
						return false;
				}

				return true;
			}

			/// <summary>
			/// Builds a temporary skeleton from the scene bones, sets the bind pose, adds one
			/// animation per skeleton clip, applies pivot and output scale to the root bones, saves
			/// and disposes it. The output maps scene bone indices to skeleton bone indices for
			/// bone assignments; bones left out keep the default 0, so assignments to them point at
			/// the first bone.
			/// </summary>
			bool SaveSkeleton( ModelImportSceneSource scene, string skeletonName, List<CreatedFileItem> createdFiles, out int[] sceneBoneIndexToCurrentBone )
			{
				// A unique temporary name keeps this skeleton apart from any skeleton already
				// registered.
				string skeletonTempName = SkeletonManager.Instance.GetUniqueName( "_TempSkeletonName" );
				Skeleton skeleton = SkeletonManager.Instance.Create( skeletonTempName );

				//create bones
				sceneBoneIndexToCurrentBone = new int[ scene.Bones.Count ];
				// Bones are created in scene order, so each new bone's list index is its final
				// skeleton index.
				for( int n = 0; n < scene.Bones.Count; n++ )
				{
					var sourceBone = scene.Bones[ n ];

					// Bones flagged as unused are left out only when RemoveUnusedBones is on.
					if( RemoveUnusedBones && !sourceBone.Used )
						continue;

					Bone parentBone = null;
					ModelImportSceneSource.BoneSource sourceParentBone = null;
					if( sourceBone.Parent != null )
					{
						// The parent must have been created earlier; if it was left out or comes
						// later in scene order the export stops with a warning.
						parentBone = skeleton.GetBone( sourceBone.Parent.Name );
						if( parentBone == null )
						{
							Log.Warning( "ERROR: Internal error: SaveSkeleton: parentBone == null." );
							skeleton.Dispose();
							return false;
						}

						sourceParentBone = scene.GetBoneByName( sourceBone.Parent.Name );
						if( sourceParentBone == null )
						{
							Log.Warning( "ERROR: Internal error: SaveSkeleton: sourceParentBone == null." );
							skeleton.Dispose();
							return false;
						}
					}

					var position = sourceBone.Position;
					var rotation = sourceBone.Rotation;
					var scale = sourceBone.Scale;

					// Records the index the bone is about to get, the current bone count.
					sceneBoneIndexToCurrentBone[ n ] = skeleton.Bones.Count;
					var currentBone = skeleton.CreateBone( parentBone, sourceBone.Name );
					currentBone.Position = position;
					currentBone.Rotation = rotation;
					currentBone.Scale = scale;
				}

				// The bind pose is taken from the local transforms just set, before any root
				// adjustments below.
				skeleton.SetBindingPose();

				// Length of one scene frame in seconds: a frame rate of 30 gives 1/30.
				float minFrameLength = 1.0f / scene.AnimationFrameRate;

				//create animations
				foreach( var item in animations )
				{
					if( !item.IsSkeletonAnimation() )
						continue;

					//disabled bones
					var disabledBones = new Set<string>();
					// Split on ";" so "Hip;Knee" disables both bones by name.
					foreach( string boneName in item.DisableBones.Split( ';' ) )
						disabledBones.Add( boneName );

					// Example: frames 10 to 40 at 30 frames per second and speed 2 give 30 *
					// (1/30) / 2 = 0.5 seconds.
					float duration = (float)( item.FrameEnd - item.FrameBegin ) * minFrameLength / animationSpeed;

					var animation = skeleton.CreateAnimation( item.Name, duration );

					double outBegin = item.FrameBegin;
					double outEnd = item.FrameEnd;

					// Disabled bones get an empty frame list and therefore no track, so they stay
					// at their bind pose.
					var disableAnimation = new bool[ skeleton.Bones.Count ];
					for( int n = 0; n < skeleton.Bones.Count; n++ )
					{
						if( disabledBones.Contains( skeleton.Bones[ n ].Name ) )
							disableAnimation[ n ] = true;
					}

					var framePositions = new Vec3[ skeleton.Bones.Count ][];
					var frameRotations = new Quat[ skeleton.Bones.Count ][];
					var frameScalings = new Vec3[ skeleton.Bones.Count ][];
					var frameKeys = new double[ skeleton.Bones.Count ][];

					//create frames
					for( int n = 0; n < skeleton.Bones.Count; n++ )
					{
						if( disableAnimation[ n ] )
						{
							frameKeys[ n ] = new double[ 0 ];
							continue;
						}

						//get source bone
						ModelImportSceneSource.BoneSource sceneBone = null;
						foreach( var bone in scene.Bones )
						{
							if( bone.Name == skeleton.Bones[ n ].Name )
							{
								sceneBone = bone;
								break;
							}
						}

						var positionKeys = sceneBone.PositionKeys.ToArray();
						var rotationKeys = sceneBone.RotationKeys.ToArray();
						var scalingKeys = sceneBone.ScalingKeys.ToArray();

						// Frame times are the clip-internal key times of this bone plus both clip
						// ends.
						var frameKeys_ = CalculateFrameKeys( positionKeys, rotationKeys, scalingKeys, outBegin, outEnd );
						frameKeys[ n ] = frameKeys_;

						// With no frames the bone gets no track. Otherwise tracks with no keys at
						// all get one key at time 0 with the bind value, so InterpolateKeys can
						// sample them and returns that value at every frame.
						if( frameKeys_.Length == 0 )
							continue;

						//use the bone transform when there are no keys
						if( positionKeys.Length == 0 )
							positionKeys = new ModelImportSceneSource.BoneSource.BoneVec3Key[] { new ModelImportSceneSource.BoneSource.BoneVec3Key( 0, sceneBone.Position ) };
						if( rotationKeys.Length == 0 )
							rotationKeys = new ModelImportSceneSource.BoneSource.BoneQuatKey[] { new ModelImportSceneSource.BoneSource.BoneQuatKey( 0, sceneBone.Rotation ) };
						if( scalingKeys.Length == 0 )
							scalingKeys = new ModelImportSceneSource.BoneSource.BoneVec3Key[] { new ModelImportSceneSource.BoneSource.BoneVec3Key( 0, sceneBone.Scale ) };

						Vec3[] positions;
						Quat[] rotations;
						Vec3[] scalings;
						InterpolateKeys( positionKeys, rotationKeys, scalingKeys, frameKeys_, out positions, out rotations, out scalings );
						framePositions[ n ] = positions;
						frameRotations[ n ] = rotations;
						frameScalings[ n ] = scalings;
					}

					// InterpolationError 0 keeps every sampled frame.
					if( InterpolationError != 0 )
					{
						// The optimizer works on skeleton bones in creation order, whose
						// parents-first ordering it relies on.
						var optimizer = new SkeletonAnimationOptimizer( skeleton.Bones, InterpolationError );
						optimizer.OptimizeSkeletonAnimation( ref frameKeys, ref framePositions, ref frameRotations, ref frameScalings );
					}

					//save frame transformations
					for( int n = 0; n < skeleton.Bones.Count; n++ )
					{
						if( disableAnimation[ n ] )
							continue;

						//get source bone
						ModelImportSceneSource.BoneSource sceneBone = null;
						foreach( var bone in scene.Bones )
						{
							if( bone.Name == skeleton.Bones[ n ].Name )
							{
								sceneBone = bone;
								break;
							}
						}

						var frameKeys_ = frameKeys[ n ];
						if( frameKeys_.Length == 0 )
							continue;

						var framePositions2 = framePositions[ n ];
						var frameRotations2 = frameRotations[ n ];
						var frameScalings2 = frameScalings[ n ];

						var track = animation.CreateNodeTrack( skeleton.Bones[ n ].Handle, skeleton.Bones[ n ] );
						for( int n2 = 0; n2 < frameKeys_.Length; n2++ )
						{
							var frameTime = frameKeys_[ n2 ];
							// Key times start at the clip begin: frame 25 in a clip from frame 10
							// at 30 frames per second and speed 1 is 0.5 seconds.
							var time = (float)( frameTime - outBegin ) * minFrameLength / animationSpeed;

							var position = framePositions2[ n2 ];
							var rotation = frameRotations2[ n2 ];
							var scaling = frameScalings2[ n2 ];

							// Keys are stored relative to the bind pose: bind position (0, 1, 0)
							// and sampled (0, 1.5, 0) give (0, 0.5, 0); rotation is the inverse
							// bind rotation times the sample, and scale is divided per component.
							var position2 = position - sceneBone.Position;
							var rotation2 = sceneBone.Rotation.GetInverse() * rotation;
							var scaling2 = scaling / sceneBone.Scale;

							var frame = track.CreateNodeKeyFrame( time );
							frame.Position = position2;
							frame.Rotation = rotation2;
							frame.Scale = scaling2;
						}

						track.Optimize();
					}
				}

				//apply pivot and output scale to the root bones
				float scale2 = Configuration.OutputScale;
				// Only root bones are moved, rotated and scaled; children inherit the change
				// through the hierarchy.
				var inverseRootRotation = pivotRotation.GetInverse();
				foreach( var bone in skeleton.RootBones )
				{
					bone.Position = inverseRootRotation * ( bone.Position - pivotPosition );
					bone.Rotation = inverseRootRotation * bone.Rotation;
					bone.Scale = bone.Scale * scale2;
				}

				//save skeleton
				string outputFileSkeleton = VirtualFileSystem.GetRealPathByVirtual( skeletonName );
				// True when a file was already there and is being replaced, as CreatedFileItem
				// expects.
				bool skeletonCreated = File.Exists( outputFileSkeleton );
				if( !skeleton.Save( outputFileSkeleton ) )
				{
					Log.Warning( "Skeleton saving failed \"{0}\".", outputFileSkeleton );
					skeleton.Dispose();
					return false;
				}
				createdFiles.Add( new CreatedFileItem( outputFileSkeleton, skeletonCreated ) );

				skeleton.Dispose();
				return true;
			}

			/// <summary>
			/// Grows bounds and radius by sampling every animation of the object: each is enabled
			/// alone and evaluated at 40 evenly spaced times, from 0 to 39/40 of its length, and
			/// every animated vertex is added. Example: a 2 second clip is sampled every 0.05
			/// seconds. The last animation found enabled is restored with its time afterwards.
			/// </summary>
			void GetMeshBounds( MeshObject meshObject, ref Bounds bounds, ref float vertexDataRadius )
			{
				List<Vec3> meshData = null;
				if( meshObject != null && meshObject.AnimationStates != null )
				{
					MeshObject.AnimationState enabledAnimation = null;
					float enabledAnimationTimePosition = 0;

					foreach( MeshObject.AnimationState animationState in meshObject.AnimationStates )
					{
						if( animationState.Enable )
						{
							enabledAnimation = animationState;
							enabledAnimationTimePosition = animationState.TimePosition;
							animationState.Enable = false;
						}
					}

					foreach( MeshObject.AnimationState animationState in meshObject.AnimationStates )
					{
						animationState.Enable = true;
						animationState.Weight = 1;

						// Forty samples per clip; bounds between samples are not measured.
						for( int n = 0; n < 40; n++ )
						{
							float position = (float)n / (float)40 * animationState.Length;
							animationState.TimePosition = position;
							meshObject._UpdateAnimation( true );

							//add to bounds

							//shared data
							VertexData vertexData = meshObject.GetSharedVerticesVertexDataAnimationBinding();
							if( vertexData != null )
							{
								vertexData.GetSomeGeometry( ref meshData );
								foreach( Vec3 vertex in meshData )
								{
									bounds.Add( vertex );

									float length = vertex.Length();
									if( length > vertexDataRadius )
										vertexDataRadius = length;
								}
							}

							//sub mesh data
							foreach( MeshObject.SubObject subObject in meshObject.SubObjects )
							{
								vertexData = subObject.GetVertexDataAnimationBinding();
								if( vertexData != null )
								{
									vertexData.GetSomeGeometry( ref meshData );
									foreach( Vec3 vertex in meshData )
									{
										bounds.Add( vertex );

										float length = vertex.Length();
										if( length > vertexDataRadius )
											vertexDataRadius = length;
									}
								}
							}
						}

						animationState.Enable = false;
					}

					// Only the last enabled animation is tracked, so exactly that one is
					// re-enabled.
					if( enabledAnimation != null )
					{
						enabledAnimation.Enable = true;
						enabledAnimation.TimePosition = enabledAnimationTimePosition;
					}
				}
			}

			/// <summary>
			/// U is flipped only when invertU is set, while V is flipped unless invertV is set:
			/// (0.25, 0.1) with both false becomes (0.25, 0.9).
			/// </summary>
			Vec2 TransformUVCoordinates( Vec2 value, bool invertU, bool invertV )
			{
				return new Vec2( invertU ? ( 1 - value.X ) : value.X, invertV ? value.Y : ( 1 - value.Y ) );
			}

			/// <summary>
			/// Builds the output mesh: sources are grouped, each group's vertices transformed and
			/// concatenated into one submesh, packed into a native vertex buffer and given indices,
			/// material, user values and, for skinned meshes, bone assignments. LODs, tangents,
			/// edge list and bounds follow, then the mesh is saved and disposed. Materials used by
			/// submeshes are marked for generation as a side effect.
			/// </summary>
			unsafe bool SaveMergedMesh( ModelImportSceneSource scene, string realFileName, string skeletonName, Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData> materialInformations, List<CreatedFileItem> createdFiles, int[] sceneBoneIndexToCurrentBone )
			{
				string tempMeshName = MeshManager.Instance.GetUniqueName( "_TempMeshName" );
				var mesh = MeshManager.Instance.CreateManual( tempMeshName );
				mesh.DataSource = Configuration.FileName;

				// Internal log messages are turned off while the skeleton name is set, then
				// restored in finally even if the assignment throws.
				bool logged = RendererWorld.Instance._EnableInternalLogMessages;
				try
				{
					RendererWorld.Instance._EnableInternalLogMessages = false;
					if( skeletonName != null )
						mesh.SkeletonName = skeletonName;
				}
				finally
				{
					RendererWorld.Instance._EnableInternalLogMessages = logged;
				}

				//check tangents exist in all sources
				bool allSourcesHaveTangents = true;
				foreach( Source source in Sources )
				{
					var meshSource = scene.GetMeshByName( source.Name );
					if( !meshSource.HasTangents )
					{
						allSourcesHaveTangents = false;
						break;
					}
				}

				// Starts empty; a cleared bounds or a radius still at -1 afterwards is replaced by
				// small fallback values.
				Bounds meshBounds = Bounds.Cleared;
				float meshVertexDataRadius = -1;

				// Without merging, every source becomes a group of its own and so its own submesh.
				List<List<Source>> sourceGroups;
				if( AllowMergeSubMeshes )
					sourceGroups = CreateSourcesListForMerging( scene );
				else
				{
					sourceGroups = new List<List<Source>>();
					foreach( var source in Sources )
					{
						var group = new List<Source>();
						group.Add( source );
						sourceGroups.Add( group );
					}
				}

				foreach( List<Source> sourceGroup in sourceGroups )
				{
					//get MeshSources
					var meshSources = new ModelImportSceneSource.MeshSource[ sourceGroup.Count ];
					for( int n = 0; n < meshSources.Length; n++ )
						meshSources[ n ] = scene.GetMeshByName( sourceGroup[ n ].Name );

					Source source0 = sourceGroup[ 0 ];

					ModelImportSceneSource.MeshSource meshSource0 = meshSources[ 0 ];

					// Grouping guarantees all sources in a group write the same channel count, so
					// the first source decides the vertex layout.
					int currentOutputTextureCoordsCount = Math.Min( meshSource0.TextureCoordsCount, Configuration.MaxTexCoordChannelCount );

					var decompositionVertexList = new ModelImportSceneSource.MeshSource.Vertex[ meshSources.Length ][];
					for( int n = 0; n < sourceGroup.Count; n++ )
					{
						Source source = sourceGroup[ n ];

						ModelImportSceneSource.MeshSource meshSource = meshSources[ n ];
						var vertices = new ModelImportSceneSource.MeshSource.Vertex[ meshSource.Vertices.Length ];

						float outputScale = Configuration.OutputScale;

						//calculate transform
						Mat4 transform;
						Quat normalRotation;
						// Skinned meshes apply only the inverse pivot and the output scale, since
						// their per-source transform is forced to identity. Static meshes
						// additionally apply the source's rotation, scale and position. Normals
						// get only the rotation part and are normalized again.
						if( skeletonName != null )
						{
							transform = new Mat4( pivotRotation.ToMat3(), pivotPosition ).GetInverse() * Mat3.FromScale( new Vec3( outputScale, outputScale, outputScale ) ).ToMat4();
							normalRotation = pivotRotation.GetInverse();
						}
						else
						{
							var m = Mat3.FromScale( new Vec3( outputScale, outputScale, outputScale ) ).ToMat4() * new Mat4( pivotRotation.ToMat3(), pivotPosition ).GetInverse();
							transform = m * new Mat4( source.Rotation.ToMat3() * Mat3.FromScale( source.Scale ), source.Position );
							normalRotation = pivotRotation.GetInverse() * source.Rotation;
						}

						for( int n2 = 0; n2 < meshSource.Vertices.Length; n2++ )
						{
							ModelImportSceneSource.MeshSource.Vertex value = meshSource.Vertices[ n2 ];

							// Inverted normals are flipped here and the triangle winding is
							// reversed below, so faces stay consistent.
							if( source.InvertNormals )
								value.normal = -value.normal;

							ModelImportSceneSource.MeshSource.Vertex value2 = value;
							value2.position = transform * value.position;

							// Normals and tangent directions ignore scale and translation and are
							// normalized; the tangent's W sign is kept.
							var nn = normalRotation * value.normal;
							value2.normal = nn.GetNormalize();

							if( Tangents && allSourcesHaveTangents )
							{
								var nn2 = normalRotation * value.tangent.ToVec3();
								Vec3 normalize2 = nn2.GetNormalize();
								value2.tangent = new Vec4( normalize2, value.tangent.W );
							}

							//convert texture coords
							if( meshSource.TextureCoordsCount >= 1 )
							{
								value2.texCoord0 = TransformUVCoordinates( value.texCoord0, source.InvertUCoordinate, source.InvertVCoordinate );
								if( meshSource.TextureCoordsCount >= 2 )
								{
									value2.texCoord1 = TransformUVCoordinates( value.texCoord1, source.InvertUCoordinate, source.InvertVCoordinate );
									if( meshSource.TextureCoordsCount >= 3 )
									{
										value2.texCoord2 = TransformUVCoordinates( value.texCoord2, source.InvertUCoordinate, source.InvertVCoordinate );
										if( meshSource.TextureCoordsCount >= 4 )
										{
											value2.texCoord3 = TransformUVCoordinates( value.texCoord3, source.InvertUCoordinate, source.InvertVCoordinate );
										}
									}
								}
							}

							vertices[ n2 ] = value2;
						}

						decompositionVertexList[ n ] = vertices;
					}

					var decompositionIndicesList = new int[ meshSources.Length ][];
					// Index buffers stay part-local here; DecomposeMesh offsets them when
					// concatenating.
					for( int n = 0; n < meshSources.Length; n++ )
					{
						decompositionIndicesList[ n ] = meshSources[ n ].Indices;
						// All sources in a group share InvertNormals, so the first source decides.
						// Swapping the last two indices reverses winding: triangle (0, 1, 2)
						// becomes (0, 2, 1).
						if( source0.InvertNormals )
						{
							//revert the order of the triangle points
							int[] originalIndices = meshSources[ n ].Indices;
							int[] temp = new int[ decompositionIndicesList[ n ].Length ];

							for( int i = 0; i < temp.Length / 3; i++ )
							{
								temp[ i * 3 ] = originalIndices[ i * 3 ];
								temp[ i * 3 + 1 ] = originalIndices[ i * 3 + 2 ];
								temp[ i * 3 + 2 ] = originalIndices[ i * 3 + 1 ];
							}
							decompositionIndicesList[ n ] = temp;
						}
					}

					ModelImportSceneSource.MeshSource.Vertex[] vertexList;
					int[] indicesList;
					ModelImportSceneSource.MeshSource.BoneAssignmentItem[][] boneAssignmentsList;
					// Merging is off for skinned meshes: bone assignments below are numbered by
					// the concatenated source vertex order, which only stays valid when no
					// vertices are merged.
					bool mergeClosePositions = mergeCloseVertices && skeletonName == null;
					DecomposeMesh( mergeClosePositions, decompositionVertexList, decompositionIndicesList, null, out vertexList, out indicesList, out boneAssignmentsList );

					//get bounds
					foreach( ModelImportSceneSource.MeshSource.Vertex v in vertexList )
					{
						meshBounds.Add( v.position );

						float length = v.position.Length();
						if( length > meshVertexDataRadius )
							meshVertexDataRadius = length;
					}

					var subMesh = mesh.CreateSubMesh();

					subMesh.UseSharedVertices = false;
					subMesh.AllowCollision = source0.AllowCollision;

					//set material
					if( string.IsNullOrEmpty( source0.OverrideMaterial ) )
					{
						// A scene material gives the submesh its final name and marks it for
						// generation; no material leaves the name empty, and an override is used
						// as is.
						if( meshSource0.Material != null )
						{
							MaterialGenerationData data = materialInformations[ meshSource0.Material ];
							subMesh.MaterialName = data.newName;
							data.needGenerate = true;
						}
						else
							subMesh.MaterialName = "";
					}
					else
						subMesh.MaterialName = source0.OverrideMaterial;

					//unwrapped UV
					if( source0.UVUnwrapChannel != Source.UVUnwrapChannels.None )
						subMesh.UnwrappedTexCoordIndex = (int)source0.UVUnwrapChannel - 1;

					//copy "UserDictionary"
					foreach( var item in source0.TextUserDictionary )
						subMesh.SetTextUserValue( item.Key, item.Value );

					//create vertex buffer
					int vertexSizeInBytes_0 = 0;
					int vertexSizeInBytes_3 = 0;
					int vertexSizeInBytes_colorDiffuse = 0;
					int[] vertexSizeInBytes_textureCoords = new int[ currentOutputTextureCoordsCount ];
					int vertexSizeInBytes_tangent = 0;

					// Each element is added at the current vertex size, recording that offset
					// first. Example with two texture channels, no colors and tangents: position
					// 0, normal 12, channel 0 at 24, channel 1 at 32, tangent 40, vertex size 56
					// bytes.
					VertexDeclaration vertexDeclaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
					vertexSizeInBytes_0 = vertexDeclaration.GetVertexSizeInBytes( 0 );
					vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.Float3, VertexElementSemantic.Position );
					vertexSizeInBytes_3 = vertexDeclaration.GetVertexSizeInBytes( 0 );
					vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.Float3, VertexElementSemantic.Normal );
					if( VertexColors && meshSource0.HasVertexColor )
					{
						vertexSizeInBytes_colorDiffuse = vertexDeclaration.GetVertexSizeInBytes( 0 );
						vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.ColorARGB, VertexElementSemantic.Diffuse );
					}
					for( int n = 0; n < currentOutputTextureCoordsCount; n++ )
					{
						vertexSizeInBytes_textureCoords[ n ] = vertexDeclaration.GetVertexSizeInBytes( 0 );
						vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.Float2, VertexElementSemantic.TextureCoordinates, n );
					}
					if( Tangents && allSourcesHaveTangents )
					{
						vertexSizeInBytes_tangent = vertexDeclaration.GetVertexSizeInBytes( 0 );
						vertexDeclaration.AddElement( 0, vertexDeclaration.GetVertexSizeInBytes( 0 ), VertexElementType.Float4, VertexElementSemantic.Tangent );
					}

					//fill vertex data
					int vertexSize = vertexDeclaration.GetVertexSizeInBytes( 0 );
					// One native block holds all vertices back to back, each vertexSize bytes
					// long, and is freed once the vertex data has been created from it.
					IntPtr vertexMemory = NativeUtils.Alloc( NativeMemoryAllocationType.PlatformWrapBase, vertexList.Length * vertexSize );

					byte* vertexPointer = (byte*)vertexMemory;
					int vertexIndex = 0;
					foreach( ModelImportSceneSource.MeshSource.Vertex v in vertexList )
					{
						*(Vec3*)( vertexPointer + vertexSizeInBytes_0 ) = v.position;
						*(Vec3*)( vertexPointer + vertexSizeInBytes_3 ) = v.normal;

						if( VertexColors && meshSource0.HasVertexColor )
						{
							// Color bytes are stored blue, green, red, alpha from the lowest byte
							// up: color (1, 0.5, 0, 1) becomes 0, 127, 255, 255.
							byte* c = vertexPointer + vertexSizeInBytes_colorDiffuse;
							*( c + 3 ) = (byte)( v.color.W * 255 );
							*( c + 2 ) = (byte)( v.color.X * 255 );
							*( c + 1 ) = (byte)( v.color.Y * 255 );
							*( c + 0 ) = (byte)( v.color.Z * 255 );
						}

						// Only the channels present in the layout are written; the nesting matches
						// the element order above.
						if( currentOutputTextureCoordsCount >= 1 )
						{
							*(Vec2*)( vertexPointer + vertexSizeInBytes_textureCoords[ 0 ] ) = v.texCoord0;
							if( currentOutputTextureCoordsCount >= 2 )
							{
								*(Vec2*)( vertexPointer + vertexSizeInBytes_textureCoords[ 1 ] ) = v.texCoord1;
								if( currentOutputTextureCoordsCount >= 3 )
								{
									*(Vec2*)( vertexPointer + vertexSizeInBytes_textureCoords[ 2 ] ) = v.texCoord2;
									if( currentOutputTextureCoordsCount >= 4 )
									{
										*(Vec2*)( vertexPointer + vertexSizeInBytes_textureCoords[ 3 ] ) = v.texCoord3;
									}
								}
							}
						}

						if( Tangents && allSourcesHaveTangents )
							*(Vec4*)( vertexPointer + vertexSizeInBytes_tangent ) = v.tangent;

						vertexPointer += vertexSize;
						vertexIndex++;
					}

					subMesh.VertexData = VertexData.CreateFromArray( vertexDeclaration, vertexMemory, vertexList.Length * vertexSize );
					HardwareBufferManager.Instance.DestroyVertexDeclaration( vertexDeclaration );

					NativeUtils.Free( vertexMemory );

					subMesh.IndexData = IndexData.CreateFromArray( indicesList, 0, indicesList.Length, true );

					// Bone assignments use the concatenated vertex numbering: a vertex of the
					// second source is offset by the first source's vertex count.
					if( skeletonName != null )
					{
						//calculate vertex counter
						int vertexCount = 0;
						foreach( var meshSource in meshSources )
							vertexCount += meshSource.Vertices.Length;

						// Running offset of the current source inside the submesh's vertex list.
						int vertexCounter = 0;
						for( int n = 0; n < sourceGroup.Count; n++ )
						{
							var meshSource = meshSources[ n ];

							var usedVertices = new bool[ meshSource.VertexCount ];
							for( int i = 0; i < meshSource.VertexCount; i++ )
								usedVertices[ i ] = false;

							//add assigments
							if( meshSource.BoneAssignments != null )
							{
								for( int i = 0; i < meshSource.BoneAssignments.Length; i++ )
								{
									ModelImportSceneSource.MeshSource.BoneAssignmentItem[] boneAssignments = meshSource.BoneAssignments[ i ];
									foreach( ModelImportSceneSource.MeshSource.BoneAssignmentItem item in boneAssignments )
									{
										// Assignments pointing past the submesh's vertices are
										// skipped with a warning.
										if( vertexCounter + item.VertexIndex >= vertexCount )
										{
											Log.Warning( ModelImportConfiguration.Translate( "Model Import Configuration: Save mesh: Bone assignment vertex index larger than vertex count." ) );
											continue;
										}

										int assignmentVertexIndex = vertexCounter + item.VertexIndex;
										subMesh.AddBoneAssignment( assignmentVertexIndex, sceneBoneIndexToCurrentBone[ item.BoneIndex ], item.Weight );
										usedVertices[ item.VertexIndex ] = true;
									}
								}
							}

							//bind vertices without assignments to the first bone
							for( int i = 0; i < meshSource.VertexCount; i++ )
							{
								// Vertices with no assignment are bound to skeleton bone 0 with
								// weight 1.
								if( !usedVertices[ i ] )
									subMesh.AddBoneAssignment( vertexCounter + i, 0, 1 );
							}

							vertexCounter += meshSource.Vertices.Length;
						}
					}
				}

				// Buffers are reorganized, with the skinning flag, before LODs and tangents are
				// generated.
				foreach( var subMesh in mesh.SubMeshes )
					subMesh.VertexData._ReorganizeBuffers( skeletonName != null, false );

				//LODs
				if( LODsCount > 0 )
				{
					// One distance per level, each a further LODsDistance away.
					float[] lodDistances = new float[ lodsCount ];
					for( int n = 0; n < lodsCount; n++ )
						lodDistances[ n ] = lodsDistance * ( n + 1 );
					mesh.GenerateLodLevels( lodDistances, ProgressiveMeshVertexReductionQuota.Proportional, lodsReduction );
				}

				//calculate tangents for all if required
				if( Tangents && !allSourcesHaveTangents && CheckUVAndNormalExists( mesh ) )
					mesh.BuildTangentVectors( VertexElementSemantic.Tangent, 0, 0, true );

				mesh.EdgeList = EdgeList;

				if( skeletonName != null )
				{
					// Placeholder unit bounds are set so a mesh object can be created; the real
					// bounds then come from sampling its animations.
					mesh.SetBoundsAndRadius( new Bounds( -1, -1, -1, 1, 1, 1 ), 1 );

					MeshObject meshObject = SceneManager.Instance.CreateMeshObject( mesh.Name );
					GetMeshBounds( meshObject, ref meshBounds, ref meshVertexDataRadius );
					meshObject.Dispose();
				}

				// Fallback bounds of 0.2 units per side when no vertex was seen.
				if( meshBounds.IsCleared() )
					meshBounds = new Bounds( new Vec3( -0.1f, -0.1f, -0.1f ), new Vec3( .1f, .1f, .1f ) );

				// Fallback radius 0.1 when no positive vertex distance was found.
				if( meshVertexDataRadius <= 0 )
					meshVertexDataRadius = 0.10f;

				mesh.SetBoundsAndRadius( meshBounds, meshVertexDataRadius );

				//save mesh to .mesh file
				bool meshCreated = File.Exists( realFileName );
				if( !mesh.Save( realFileName ) )
				{
					Log.Warning( ModelImportConfiguration.Translate( "Model Import: Unable to save mesh \"{0}\"." ), realFileName );
					mesh.Dispose();
					return false;
				}
				createdFiles.Add( new CreatedFileItem( realFileName, meshCreated ) );
				mesh.Dispose();
				return true;
			}

			/// <summary>
			/// Calculates output file names.
			/// </summary>
			/// <param name="scene">The source scene.</param>
			/// <param name="materialInformations">Data for generating materials.</param>
			/// <param name="outputFiles">The list to add the output file names to.</param>
			internal void CalculateOutputFileNames( ModelImportSceneSource scene, Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData> materialInformations, List<string> outputFiles )
			{
				string overrideMeshDirectory = Configuration.OverrideMeshDirectory;
				string dir;
				if( !string.IsNullOrEmpty( overrideMeshDirectory ) )
					dir = overrideMeshDirectory;
				else
					dir = Path.GetDirectoryName( Configuration.FileName );

				string meshName = Path.Combine( dir, Name + ".mesh" );
				outputFiles.Add( meshName );

				// Marks materials the same way SaveMergedMesh does, so the dry run lists the same
				// material files as a real run.
				foreach( Source source in sources )
				{
					if( string.IsNullOrEmpty( source.OverrideMaterial ) )
					{
						ModelImportSceneSource.MeshSource meshSource = scene.GetMeshByName( source.Name );
						if( meshSource != null && meshSource.Material != null )
						{
							MaterialGenerationData data2 = materialInformations[ meshSource.Material ];
							data2.needGenerate = true;
						}
					}
				}

				// A skeleton is listed only when the scene actually has bones, matching
				// GenerateFiles.
				if( createSkeleton && scene.Bones.Count > 0 )
				{
					var skeletonName = Path.Combine( dir, Name + ".skeleton" );
					outputFiles.Add( skeletonName );
				}
			}

			internal bool GenerateFiles( ModelImportSceneSource scene, Dictionary<ModelImportSceneSource.MaterialSource, MaterialGenerationData> materialInformations, bool overwriteManuallyUpdatedFiles, List<CreatedFileItem> createdFiles )
			{
				// Uses the same directory rule and mesh name as the configuration's GenerateFiles,
				// whose hand-edit check inspects this file.
				string overrideMeshDirectory = Configuration.OverrideMeshDirectory;
				string dir;
				if( !string.IsNullOrEmpty( overrideMeshDirectory ) )
					dir = overrideMeshDirectory;
				else
					dir = Path.GetDirectoryName( Configuration.FileName );
				string meshName = Path.Combine( dir, Name + ".mesh" );
				string realMeshFileName = VirtualFileSystem.GetRealPathByVirtual( meshName );

				// The mesh refers to its skeleton by this relative name, while the skeleton file
				// itself is written into the mesh directory below.
				string skeletonName = null;
				int[] sceneBoneIndexToCurrentBone = null;
				if( createSkeleton && scene.Bones.Count > 0 )
					skeletonName = string.Format( ".\\{0}.skeleton", Name );

				//unload loaded resources
				Mesh loadedMesh = MeshManager.Instance.GetByName( meshName );
				if( loadedMesh != null )
					loadedMesh.Dispose();
				if( skeletonName != null )
				{
					Skeleton loadedSkeleton = SkeletonManager.Instance.GetByName( skeletonName );
					if( loadedSkeleton != null )
						loadedSkeleton.Dispose();
				}

				// The skeleton is saved first because SaveMergedMesh needs the bone index mapping
				// it fills in; without a skeleton that mapping stays null and is never read.
				if( createSkeleton && scene.Bones.Count > 0 )
				{
					string skeletonFileName = Path.Combine( dir, Name + ".skeleton" );
					if( !SaveSkeleton( scene, skeletonFileName, createdFiles, out sceneBoneIndexToCurrentBone ) )
						return false;
				}

				if( !SaveMergedMesh( scene, realMeshFileName, skeletonName, materialInformations, createdFiles, sceneBoneIndexToCurrentBone ) )
					return false;

				return true;
			}
		}
	}
}
