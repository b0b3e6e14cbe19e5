/*
 * Keeps a single manager that wraps native textures in C# Texture objects and caches them in a
 * dictionary keyed by texture name, so each native texture gets one wrapper. Load, GetByName and
 * Create look in that cache first, then go to the native texture manager, and cache any new
 * wrapper they make. GetAllTextures first caches a wrapper for every native texture and then
 * returns a snapshot of the cache. Unload, UnloadAll and Remove take textures out of both the
 * cache and the native side. Init must run before Instance is used, and Shutdown disposes every
 * cached texture and clears the instance.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.UISystem;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a manager of the texture resources.
	/// </summary>
	public sealed class TextureManager
    {
		/// <summary>
		/// Set only by Init and cleared by Shutdown, so Instance returns null before Init and after
		/// Shutdown.
		/// </summary>
		static TextureManager instance;
		/// <summary>
		/// Maps a texture name to its single C# wrapper, and the capacity of 128 only presizes the
		/// table. Keys include any file extension that Load appended.
		/// </summary>
		Dictionary<string, Texture> loadedTextures = new Dictionary<string, Texture>( 128 );

		//

		internal TextureManager()
		{
		}

		/// <summary>
		/// Gets the instance of the <see cref="TextureManager"/>.
		/// </summary>
		public static TextureManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Loads a texture from file.
		/// </summary>
		/// <param name="name">The name of the texture file.</param>
		/// <param name="type">The type of the texture.</param>
		/// <param name="numMipmaps">The number of the mipmaps.</param>
		/// <param name="gamma">The brightness of the <see cref="Texture"/> gamma curve.</param>
		/// <returns>Loaded <see cref="Texture"/>.</returns>
		public unsafe Texture Load( string name, Texture.Type type, int numMipmaps, float gamma )
		{
			//correct texture extension
			if( Path.GetExtension( name ) == "" )
			{
				// Tries the extensions in a fixed order and takes the first file that exists, so
				// with both "rock.dds" and "rock.png" present, "rock" loads as "rock.dds". If none
				// exists, null is returned and neither the cache nor the native side is touched.
				if( VirtualFile.Exists( name + ".dds" ) )
					name += ".dds";
				else if( VirtualFile.Exists( name + ".tga" ) )
					name += ".tga";
				else if( VirtualFile.Exists( name + ".png" ) )
					name += ".png";
				else if( VirtualFile.Exists( name + ".jpg" ) )
					name += ".jpg";
				else
					return null;
			}

			Texture result;

			// The lookup uses the completed name, so once the extension is added, "rock" and
			// "rock.dds" resolve to the same cache entry.
			if( loadedTextures.TryGetValue( name, out result ) )
				return result; // If already loaded, return it.

			// Type, mipmap count and gamma only matter on the first load, because a cache hit
			// returns the earlier texture whatever values are passed now.
			RenderSystemNative.Texture* ptr = RenderSystemNative.TextureManager._load( RendererWorld.nativeObject, name, type, numMipmaps, gamma );
			// A null native pointer leaves result null, so a failed load returns null and caches
			// nothing.
			if( ptr != null )
			{
				result = new Texture( ptr );
				loadedTextures.Add( name, result );
			}

			return result;
		}

		/// <summary>
		/// Searches of the texture if loaded.
		/// </summary>
		/// <param name="name">The name of the texture file.</param>
		/// <returns>Finded <see cref="Texture"/>.</returns>
		public unsafe Texture GetByName( string name )
		{
			Texture result;

			if( loadedTextures.TryGetValue( name, out result ) )
				return result; // If already loaded, return it.

			// A texture the native manager knows but the cache doesn't is wrapped and cached here,
			// so later lookups return the same wrapper object.
			RenderSystemNative.Texture* ptr = RenderSystemNative.TextureManager._getByName( RendererWorld.nativeObject, name );
			if( ptr != null )
			{
				result = new Texture( ptr );
				loadedTextures.Add( name, result );
				return result;
			}

			return null;
		}

		/// <summary>
		/// Loads a texture from file with a brightness of the <see cref="Texture"/> gamma curve 1.
		/// </summary>
		/// <param name="name">The name of the texture file.</param>
		/// <param name="type">The type of the texture.</param>
		/// <param name="numMipmaps">The number of the mipmaps.</param>
		/// <returns>Loaded <see cref="Texture"/>.</returns>
		public Texture Load( string name, Texture.Type type, int numMipmaps )
		{
			return Load( name, type, numMipmaps, 1.0f );
		}

		/// <summary>
		/// Loads a texture from file.
		/// </summary>
		/// <param name="name">The name of the texture file.</param>
		/// <param name="type">The type of the texture.</param>
		/// <returns>Loaded <see cref="Texture"/>.</returns>
		public Texture Load( string name, Texture.Type type )
		{
			// The -1 mipmap count and gamma 1.0 are passed through unchanged to the native loader.
			return Load( name, type, -1, 1.0f );
		}

		/// <summary>
		/// Loads a texture from file.
		/// </summary>
		/// <param name="name">The name of the texture file.</param>
		/// <returns>Loaded <see cref="Texture"/>.</returns>
		public Texture Load( string name )
		{
			return Load( name, Texture.Type.Type2D, -1, 1.0f );
		}

		/// <summary>
		/// Creates a new texture.
		/// </summary>
		/// <param name="name">The name of the texture.</param>
		/// <param name="type">The type of the texture.</param>
		/// <param name="size">The width of the texture.</param>
		/// <param name="depth">The depth of the texture.</param>
		/// <param name="numMipmaps">The number of the mipmaps.</param>
		/// <param name="format">The internal format parameter.</param>
		/// <param name="usage">Specifies the usage of the texture.</param>
		/// <param name="hardwareGammaCorrection">Whether to enable hardware gamma correction for the render target surface on write operations.</param>
		/// <param name="fullSceneAntialiasing">The full scene antialiasing level.</param>
		/// <returns>Created <see cref="Texture"/>.</returns>
		public unsafe Texture Create( string name, Texture.Type type, Vec2I size, int depth, int numMipmaps, PixelFormat format, Texture.Usage usage, bool hardwareGammaCorrection, int fullSceneAntialiasing )
		{
			// A name already in the cache or in the native manager is reported through Log.Fatal
			// before any native call, since IsTextureAlreadyExists checks both.
			if( IsTextureAlreadyExists( name ) )
				Log.Fatal( "Texture Manager: Texture with name \"{0}\" already exists.", name );

			// The Vec2I is split into X and Y for the native call, and usage is passed as its
			// integer value.
			RenderSystemNative.Texture* ptr = RenderSystemNative.TextureManager._createManual( RendererWorld.nativeObject, name, type,
				size.X, size.Y, depth, numMipmaps, format, ( int )usage, hardwareGammaCorrection, fullSceneAntialiasing );
			// If the native side fails, nothing is cached and null is returned.
			if( ptr == null )
				return null;

			Texture result = new Texture( ptr );
			loadedTextures.Add( name, result );
			return result;
		}

		/// <summary>
		/// Creates a new texture.
		/// </summary>
		/// <param name="name">The name of the texture.</param>
		/// <param name="type">The type of the texture.</param>
		/// <param name="size">The width of the texture.</param>
		/// <param name="depth">The depth of the texture.</param>
		/// <param name="numMipmaps">The number of the mipmaps.</param>
		/// <param name="format">The internal format parameter.</param>
		/// <param name="usage">Specifies the usage of the texture.</param>
		/// <returns>Created <see cref="Texture"/>.</returns>
		public unsafe Texture Create( string name, Texture.Type type, Vec2I size, int depth, int numMipmaps, PixelFormat format, Texture.Usage usage )
		{
			if( IsTextureAlreadyExists( name ) )
				Log.Fatal( "Texture Manager: Texture with name \"{0}\" already exists.", name );

			// This overload passes false for hardware gamma correction and 0 for full scene
			// antialiasing.
			RenderSystemNative.Texture* ptr = RenderSystemNative.TextureManager._createManual( RendererWorld.nativeObject, name, type,
				size.X, size.Y, depth, numMipmaps, format, ( int )usage, false, 0 );
			if( ptr == null )
				return null;

			Texture result = new Texture( ptr );
			loadedTextures.Add( name, result );
			return result;
		}

		/// <summary>
		/// Creates a new texture.
		/// </summary>
		/// <param name="name">The name of the texture.</param>
		/// <param name="type">The type of the texture.</param>
		/// <param name="size">The width of the texture.</param>
		/// <param name="depth">The depth of the texture.</param>
		/// <param name="numMipmaps">The number of the mipmaps.</param>
		/// <param name="format">The internal format parameter.</param>
		/// <returns>Created <see cref="Texture"/>.</returns>
		public Texture Create( string name, Texture.Type type, Vec2I size, int depth, int numMipmaps, PixelFormat format )
		{
			return Create( name, type, size, depth, numMipmaps, format, Texture.Usage.Default );
		}

		/// <summary>
		/// Gets a unique texture name by a specified prefix.
		/// </summary>
		/// <param name="prefix">A prefix of the name.</param>
		/// <returns>Unique <see cref="Texture"/> name.</returns>
		public string GetUniqueName( string prefix )
		{
			// Counts up from 0 and returns the first name not found in the cache or the native
			// manager, so with "rt0" and "rt1" taken, prefix "rt" yields "rt2". A name is only
			// taken once a texture is created with it, so two calls with no creation in between
			// return the same name.
			int number = 0;
			while( true )
			{
				string result = prefix + number;
				if( !IsTextureAlreadyExists( result ) )
					return result;
				number++;
			}
		}

		/// <summary>
		/// Unloads and deletes a specified texture.
		/// </summary>
		/// <param name="name">The name of the texture.</param>
		public unsafe void Unload( string name )
		{
			//dispose in C#
			Texture textureCS;
			// The C# wrapper is disposed first, and only then is the native texture looked up by
			// name.
			if( loadedTextures.TryGetValue( name, out textureCS ) )
				textureCS.Dispose();

			//dispose in C++
			RenderSystemNative.Texture* ptr = RenderSystemNative.TextureManager._getByName( RendererWorld.nativeObject, name );
			// Only a texture the native manager still knows is unloaded, removed from its list and
			// deleted, and the three calls run in that order.
			if( ptr != null )
			{
				RenderSystemNative.TextureManager._unload( RendererWorld.nativeObject, ptr );
				RenderSystemNative.TextureManager._remove( RendererWorld.nativeObject, ptr );
				RenderSystemNative.Texture.Delete( ptr );
			}
		}

		/// <summary>
		/// Unloads all textures.
		/// </summary>
		/// <param name="reloadableOnly">Specifies to unload only resources which can be reloaded.</param>
		/// <param name="unloadGuiTextures">Specifies to unload GUI textures too.</param>
		public void UnloadAll( bool reloadableOnly, bool unloadGuiTextures )
		{
			// Loops over the array from GetAllTextures, which also wraps native textures not yet
			// cached, so unloading inside the loop never changes the collection being iterated.
			Texture[] allTextures = GetAllTextures();
			foreach( Texture texture in allTextures )
			{
				// With reloadableOnly false every texture is a candidate, and with true only those
				// whose IsReloadable returns true.
				if( !reloadableOnly || texture.IsReloadable() )
				{
					//Don't unload textures which are used by fonts.
					bool usedByFont = false;
					// A texture that any font in FontManager reports as used is kept, whatever the
					// two flags say.
					foreach( Font font in FontManager.Instance.Fonts )
					{
						if( font.IsTextureUsed( texture ) )
						{
							usedByFont = true;
							break;
						}
					}
					if( usedByFont )
						continue;

					// GUI textures are unloaded only when unloadGuiTextures is true.
					if( unloadGuiTextures || !texture._ThisIsGuiTexture )
						Unload( texture.Name );
				}
			}
		}

		/// <summary>
		/// Determines whether a texture format is supported.
		/// </summary>
		/// <param name="textureType">The Type of the texture.</param>
		/// <param name="format">The internal format parameter.</param>
		/// <param name="usage">Specifies the usage of the texture.</param>
		/// <returns><b>True</b> if supports; otherwise <b>false</b>.</returns>
		public unsafe bool IsFormatSupported( Texture.Type textureType, PixelFormat format, Texture.Usage usage )
		{
			// Usage goes to the native call as an int, and the answer comes entirely from the
			// native texture manager.
			return RenderSystemNative.TextureManager._isFormatSupported( RendererWorld.nativeObject, textureType, format, ( int )usage );
		}

		/// <summary>
		/// Determines whether a texture format is supported.
		/// </summary>
		/// <param name="textureType">The Type of the texture.</param>
		/// <param name="format">The internal format parameter.</param>
		/// <param name="usage">Specifies the usage of the texture.</param>
		/// <returns><b>True</b> if supports; otherwise <b>false</b>.</returns>
		public unsafe bool IsEquivalentFormatSupported( Texture.Type textureType, PixelFormat format, Texture.Usage usage )
		{
			return RenderSystemNative.TextureManager._isEquivalentFormatSupported( RendererWorld.nativeObject, textureType, format, ( int )usage );
		}

		/// <summary>
		/// Only the pixel format is passed here, with no texture type or usage.
		/// </summary>
		public unsafe bool IsVertexTextureFormatSupported( PixelFormat format )
		{
			return RenderSystemNative.TextureManager._isVertexTextureFormatSupported( RendererWorld.nativeObject, format );
		}

		internal static void Init()
		{
			// Init may run only once between shutdowns, and the assert fails if an instance
			// already exists.
			Trace.Assert( instance == null );

			instance = new TextureManager();
			// CreateDefaultResources runs right after construction, so the native default mipmap
			// count is set before any texture is loaded.
			instance.CreateDefaultResources();
		}

		internal static void Shutdown()
		{
			// Does nothing when Init never ran or Shutdown already ran.
			if( instance != null )
			{
				instance.DestoryAllTextures();
				instance = null;
			}
		}

		unsafe void CreateDefaultResources()
		{
			RenderSystemNative.TextureManager._setDefaultNumMipmaps( RendererWorld.nativeObject, int.MaxValue );
		}

		void DestoryAllTextures()
		{
			// Each pass takes the first remaining entry through a fresh enumerator and disposes
			// it. The loop ends only if each Dispose takes its entry out of loadedTextures, as
			// Remove does. A new enumerator is needed because an enumerator over a changed
			// Dictionary throws on its next MoveNext.
			while( loadedTextures.Count != 0 )
			{
				var enumerator = loadedTextures.GetEnumerator();
				enumerator.MoveNext();
				enumerator.Current.Value.Dispose();
			}
		}

		internal unsafe void Remove( Texture texture )
		{
			//destroy GuiRenderer inside elements
			foreach( GuiRenderer renderer in RendererWorld.Instance.guiRenderers )
				renderer.RemoveTexture( texture );

			// Removes by the wrapper's Name, which must match the key it was cached under. The
			// native texture is then unloaded and taken off the native list, but unlike Unload, no
			// Delete is called here.
			loadedTextures.Remove( texture.Name );
			RenderSystemNative.TextureManager._unload( RendererWorld.nativeObject, texture.nativeObject );
			RenderSystemNative.TextureManager._remove( RendererWorld.nativeObject, texture.nativeObject );
		}

		unsafe bool IsTextureAlreadyExists( string name )
		{
			//looking in C# dictionary
			Texture textureCS;
			// The cache is checked first, and the native _exists call covers textures that were
			// created outside this manager.
			if( loadedTextures.TryGetValue( name, out textureCS ) )
				return true;

			return RenderSystemNative.TextureManager._exists( RendererWorld.nativeObject, name );
		}

		public unsafe void GetStatistics( out uint totalCount, out uint totalSize, out uint loadedCount, out uint loadedSize,
			out uint compressedLoadedCount, out uint compressedLoadedSize, out uint uncompressedLoadedCount,
			out uint uncompressedLoadedSize, out uint manuallyCreatedCount, out uint manuallyCreatedSize, out uint renderTargetCount,
			out uint renderTargetSize )
		{
			// All twelve values come straight from the native manager, as a count and a size for
			// each group: total, loaded, compressed, uncompressed, manually created and render
			// target.
			RenderSystemNative.TextureManager._getStatistics( RendererWorld.nativeObject, out totalCount, out totalSize, out loadedCount,
				out loadedSize, out compressedLoadedCount, out compressedLoadedSize, out uncompressedLoadedCount, out uncompressedLoadedSize,
				out manuallyCreatedCount, out manuallyCreatedSize, out renderTargetCount, out renderTargetSize );
		}

		public unsafe Texture[] GetAllTextures()
		{
			// The native side first reports how many textures exist, then fills an array of that
			// size with one pointer per texture.
			int count = RenderSystemNative.TextureManager._getAllTexturesCount( RendererWorld.nativeObject );

			IntPtr[] intPtrs = new IntPtr[ count ];
			// fixed pins the managed array so the native call can write into it without the GC
			// moving it.
			fixed( IntPtr* p = intPtrs )
			{
				RenderSystemNative.TextureManager._getAllTextures( RendererWorld.nativeObject, p, intPtrs.Length );
			}

			//create all textures in the dictionary
			for( int n = 0; n < intPtrs.Length; n++ )
			{
				// Each pointer is read as a UTF-8 name string, and GetByName then returns the
				// cached wrapper or creates and caches one.
				string name = StringUtility.Utf8PtrToString( intPtrs[ n ] );
				GetByName( name );
			}

			//return all textures in the dictionary
			{
				// The returned array is a copy of the cache values, so callers can unload textures
				// while walking it. Its order follows the dictionary, not the native list.
				Texture[] result = new Texture[ loadedTextures.Count ];
				loadedTextures.Values.CopyTo( result, 0 );
				return result;
			}
		}
    }
}
