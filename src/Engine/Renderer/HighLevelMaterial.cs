/*
 * Base for material types that sit above a plain Material. HighLevelMaterialManager builds a
 * subclass through its parameterless constructor, fills in the name, template and base material,
 * and registers it. PostCreate then runs OnInitBaseMaterial and records whether it succeeded;
 * UpdateBaseMaterial clears that state and rebuilds it. Subclasses load and save their settings
 * through OnLoad and OnSave. Dispose clears and frees the base material and removes the object
 * from the manager.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using Engine.Utils;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Base class for methods for high level materials.
	/// </summary>
	public abstract class HighLevelMaterial : IDisposable
	{
		/// <summary>
		/// The manager sets these three fields right after construction, so they are still unset
		/// while the constructor runs.
		/// </summary>
		internal string MaterialName;
		internal HighLevelMaterialTemplate MaterialTemplate;
		internal Material BaseMaterialInstance;

		//

		internal string FilePath = "";
		bool baseMaterialInitialized;
		/// <summary>
		/// Minus one by default; only OnClone and the LightmapTexCoordIndex setter change it.
		/// </summary>
		int lightmapTexCoordIndex = -1;
		bool disposed;
		string dataSource = "";

		//

		protected HighLevelMaterial()
		{
		}

		/////////////////////////////////////////

		[LocalizedDisplayName( "Name", "HighLevelMaterial" )]
		[LocalizedCategory( "_General", "HighLevelMaterial" )]
		public string Name
		{
			get { return MaterialName; }
		}

		[LocalizedDisplayName( "Template", "HighLevelMaterial" )]
		[LocalizedCategory( "_General", "HighLevelMaterial" )]
		public HighLevelMaterialTemplate Template
		{
			get { return MaterialTemplate; }
		}

		[Browsable( false )]
		public string FileName
		{
			get { return FilePath; }
		}

		[Browsable( false )]
		public Material BaseMaterial
		{
			get { return BaseMaterialInstance; }
		}

		[LocalizedDisplayName( "DataSource", "HighLevelMaterial" )]
		[LocalizedCategory( "_General", "HighLevelMaterial" )]
		[DefaultValue( "" )]
		public string DataSource
		{
			get { return dataSource; }
			set
			{
				if( dataSource == value )
					return;
				dataSource = value;
			}
		}

		/////////////////////////////////////////

		public bool IsDisposed()
		{
			return disposed;
		}

		/////////////////////////////////////////

		protected internal virtual bool OnLoad( TextBlock block )
		{
			// A block with no dataSource attribute leaves the current value as it is, and that
			// value starts out empty.
			if( block.IsAttributeExist( "dataSource" ) )
				dataSource = block.GetAttribute( "dataSource" );

			return true;
		}

		protected internal virtual void OnSave( TextBlock block )
		{
			// An empty value writes no attribute, and OnLoad reads a missing attribute as no
			// change, so an empty value survives a save and reload.
			if( !string.IsNullOrEmpty( dataSource ) )
				block.SetAttribute( "dataSource", dataSource );
		}

		/////////////////////////////////////////

		protected internal virtual bool OnInitBaseMaterial()
		{
			if( !string.IsNullOrEmpty( FilePath ) )
				Log.InvisibleInfo( string.Format( "Initializing high level material: {0}", FileName ) );

			return true;
		}

		protected internal virtual void OnClearBaseMaterial()
		{
			baseMaterialInitialized = false;
		}

		/// <summary>
		/// Call this after the manager has created the material. On failure, OnClearBaseMaterial
		/// runs and baseMaterialInitialized stays false.
		/// </summary>
		public bool PostCreate()
		{
			if( !OnInitBaseMaterial() )
			{
				OnClearBaseMaterial();
				return false;
			}
			baseMaterialInitialized = true;
			return true;
		}

		/////////////////////////////////////////

		public virtual void Dispose()
		{
			if( BaseMaterialInstance != null )
			{
				OnClearBaseMaterial();
				if( BaseMaterialInstance != null )
				{
					BaseMaterialInstance.Dispose();
					BaseMaterialInstance = null;
				}
			}

			// Runs even when there was no base material, so every disposed material leaves the
			// manager's dictionary; HighLevelMaterialManager.OnShutdown relies on this to empty
			// it.
			HighLevelMaterialManager.Instance.RemoveMaterial( this );

			GC.SuppressFinalize( this );

			disposed = true;
		}

		public override string ToString()
		{
			return MaterialName;
		}

		public bool UpdateBaseMaterial()
		{
			// Unlike PostCreate, this clears the current state first, so the rebuild starts from
			// nothing.
			OnClearBaseMaterial();
			if( !OnInitBaseMaterial() )
			{
				OnClearBaseMaterial();
				return false;
			}

			baseMaterialInitialized = true;
			return true;
		}

		public bool IsBaseMaterialInitialized()
		{
			return baseMaterialInitialized;
		}

		/////////////////////////////////////////

		protected virtual void OnGetEditorShowInformation( out string[] lines, out ColorValue color )
		{
			lines = null;
			color = new ColorValue( 0, 0, 0 );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _GetEditorShowInformation( out string[] lines, out ColorValue color )
		{
			OnGetEditorShowInformation( out lines, out color );
		}

		/////////////////////////////////////////

		protected internal virtual void OnClone( HighLevelMaterial sourceMaterial )
		{
			// The base copies only the lightmap index; dataSource and other settings are not
			// copied here.
			this.lightmapTexCoordIndex = sourceMaterial.lightmapTexCoordIndex;
		}

		/////////////////////////////////////////

		[Browsable( false )]
		public int LightmapTexCoordIndex
		{
			get { return lightmapTexCoordIndex; }
			set { lightmapTexCoordIndex = value; }
		}

		/////////////////////////////////////////

		protected virtual void OnPreloadResources()
		{
		}

		public void PreloadResources()
		{
			// Reports progress before the subclass hook does its loading.
			LongOperationCallbackManager.CallCallback( "HighLevelMaterial: PreloadResources: " + FileName );

			OnPreloadResources();
		}

		/////////////////////////////////////////

		protected internal virtual void OnFogAndShadowSettingsChanged( bool fogModeChanged, bool shadowTechniqueChanged )
		{
		}
	}
}
