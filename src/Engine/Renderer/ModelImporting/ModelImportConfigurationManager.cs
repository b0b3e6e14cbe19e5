/*
 * Loads model import configurations from text-block files in the virtual file system and, when
 * asked, keeps them in a cache keyed by file name. One manager instance lives between Init and
 * Shutdown and is reached through Instance, which is null outside that span. Load either returns a
 * cached object, or parses the file, builds a ModelImportConfiguration from it and caches only a
 * successful result.
 */
using System.Collections.Generic;
using Engine.FileSystem;
using Engine.MathEx;

namespace Engine.Renderer.ModelImporting
{
	public class ModelImportConfigurationManager
	{
		static ModelImportConfigurationManager instance;

		//

		Dictionary<string, ModelImportConfiguration> cachedConfigurations = 
			new Dictionary<string, ModelImportConfiguration>();

		//

		internal static void Init()
		{
			if( instance != null )
				Log.Fatal( "ModelImportConfigurationManager: Init: instance != null." );

			instance = new ModelImportConfigurationManager();
		}

		internal static void Shutdown()
		{
			instance = null;
		}

		public static ModelImportConfigurationManager Instance
		{
			get { return instance; }
		}

		public ModelImportConfiguration Load( string virtualFileName, bool useCache )
		{
			//check cache
			ModelImportConfiguration cachedConfiguration;
			// With useCache false the cache is neither read nor written, so the caller always gets
			// a newly parsed object.
			if( useCache && cachedConfigurations.TryGetValue( virtualFileName, out cachedConfiguration ) )
				return cachedConfiguration;

			//load file
			string error;
			TextBlock textBlock = TextBlockUtils.LoadFromVirtualFile( virtualFileName, out error );
			if( textBlock == null )
			{
				// The translated format text takes the file name as {0} and the loader's error
				// text as {1}.
				string text = ModelImportConfiguration.Translate( "Unable to load model import configuration \"{0}\". {1}" );
				Log.Warning( text, virtualFileName, error );
				return null;
			}

			ModelImportConfiguration result = new ModelImportConfiguration( virtualFileName );
			// A failed parse returns null before the cache step, so failures are never cached and
			// the next call reads the file again.
			if( !result.LoadFromTextBlock( textBlock ) )
				return null;

			//add to the cache
			if( useCache )
				cachedConfigurations.Add( virtualFileName, result );

			return result;
		}

		public void ClearCachedConfigurations()
		{
			cachedConfigurations.Clear();
		}

	}
}
