/*
 * Keeps one process-wide cache of managed Texture wrappers keyed by name, mirroring the textures
 * held by the native texture manager reached through RendererWorld.NativeRoot. Lookups check the
 * cache first and wrap a native pointer only on a miss, so each cached name maps to one wrapper.
 * Initialize must run before Instance returns anything. Shutdown disposes every cached wrapper,
 * and each Dispose calls back into Unregister, which removes the texture from the cache and the
 * GUI renderers and unloads and removes it natively. UnloadAll first pulls every native texture
 * into the cache, then releases them by name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using Engine.MathEx;
using OgreInterop;
using OgreInterop2;

namespace Engine.Renderer
{
	/// <summary>
	/// Singleton manager for textures.
	/// </summary>
	public sealed class TextureManager
	{
		static TextureManager instance;

		/// <summary>
		/// Keys are full names including the extension. Load resolves the extension before looking
		/// up, so "wood" and "wood.dds" share one entry.
		/// </summary>
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>( 128 );

		internal TextureManager() { }

		public static TextureManager Instance
		{
			get { return instance; }
		}

		public unsafe Texture Load( string name, Texture.Type type, int numMipmaps, float gamma )
		{
			// A name with no extension is resolved by probing the virtual file system in the order
			// .dds, .tga, .png, .jpg. For example, "wood" with only wood.png and wood.jpg present
			// becomes "wood.png". If none of them exists, null is returned before the native side
			// is touched.
			if( Path.GetExtension( name ) == "" )
			{
				if( FileSystem.VirtualFile.Exists( name + ".dds" ) )
					name += ".dds";
				else if( FileSystem.VirtualFile.Exists( name + ".tga" ) )
					name += ".tga";
				else if( FileSystem.VirtualFile.Exists( name + ".png" ) )
					name += ".png";
				else if( FileSystem.VirtualFile.Exists( name + ".jpg" ) )
					name += ".jpg";
				else
					return null;
			}

			Texture texture;
			if( textures.TryGetValue( name, out texture ) )
				return texture;

			// On a cache miss the native manager loads the image. A null pointer leaves texture
			// null, so null is returned and nothing is cached.
			TexturePtrNative* pointer = (TexturePtrNative*)NativeTextureManager.load( RendererWorld.NativeRoot, name, type, numMipmaps, gamma );
			if( pointer != (void*)0 )
			{
				texture = new Texture( pointer );
				textures.Add( name, texture );
			}

			return texture;
		}

		public unsafe Texture GetByName( string name )
		{
			Texture texture;
			if( textures.TryGetValue( name, out texture ) )
				return texture;

			// A texture the native side knows but that has no wrapper yet gets one here, so later
			// lookups return the same object.
			TexturePtrNative* pointer = (TexturePtrNative*)NativeTextureManager.getByName( RendererWorld.NativeRoot, name );
			if( pointer != (void*)0 )
			{
				texture = new Texture( pointer );
				textures.Add( name, texture );
				return texture;
			}

			return null;
		}

		public Texture Load( string name, Texture.Type type, int numMipmaps )
		{
			return Load( name, type, numMipmaps, 1 );
		}

		public Texture Load( string name, Texture.Type type )
		{
			return Load( name, type, -1, 1 );
		}

		public Texture Load( string name )
		{
			return Load( name, Texture.Type.Type2D, -1, 1 );
		}

		/// <summary>
		/// Create a manually defined texture.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="size"></param>
		/// <param name="depth">Dimensions of the texture.</param>
		/// <param name="numMipmaps">The number of mipmaps to generate, or MIP_UNLIMITED.</param>
		/// <param name="format">The format of the pixel data in memory. - .See PixelFormat</param>
		/// <param name="usage">High-level hints about how this texture will be used</param>
		/// <param name="hardwareGammaCorrection">Whether this texture should be stored internally in the gamma space of the display device.</param>
		/// <param name="fullSceneAntialiasing">Whether this texture should enable hardware antialiasing.</param>
		/// <returns></returns>
		public unsafe Texture Create( string name, Texture.Type type, Vec2i size, int depth, int numMipmaps, PixelFormat format, Texture.Usage usage, bool hardwareGammaCorrection, int fullSceneAntialiasing )
		{
			// A name found either in the cache or in the native manager (checked through Exists)
			// is reported with Log.Fatal before the native create is attempted.
			if( Exists( name ) )
				Log.Fatal( "Texture Manager: Texture with name \"{0}\" already exists.", name );

			TexturePtrNative* pointer = (TexturePtrNative*)NativeTextureManager.createManual( RendererWorld.NativeRoot, name, type, size.X, size.Y, depth, numMipmaps, format, (int)usage, hardwareGammaCorrection, fullSceneAntialiasing );
			// If native creation fails, null is returned and the cache is left unchanged.
			if( pointer == (void*)0 )
				return null;

			Texture texture = new Texture( pointer );
			textures.Add( name, texture );
			return texture;
		}

		public unsafe Texture Create( string name, Texture.Type type, Vec2i size, int depth, int numMipmaps, PixelFormat format, Texture.Usage usage )
		{
			return Create( name, type, size, depth, numMipmaps, format, usage, false, 0 );
		}

		/// <summary>
		/// Create a manually defined texture.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="size"></param>
		/// <param name="depth">Dimensions of the texture.</param>
		/// <param name="numMipmaps">The number of mipmaps to generate, or MIP_UNLIMITED.</param>
		/// <param name="format">The format of the pixel data in memory. - .See PixelFormat</param>
		/// <returns></returns>
		public Texture Create( string name, Texture.Type type, Vec2i size, int depth, int numMipmaps, PixelFormat format )
		{
			return Create( name, type, size, depth, numMipmaps, format, Texture.Usage.Default );
		}

		public string GetUniqueName( string prefix )
		{
			// Tries prefix0, prefix1 and so on, returning the first name that is neither cached
			// nor known natively. For example, with "rt0" and "rt1" taken, the prefix "rt" yields
			// "rt2".
			int counter = 0;
			while( true )
			{
				string name = prefix + counter.ToString();
				if( !Exists( name ) )
					return name;
				counter++;
			}
		}

		unsafe bool Exists( string name )
		{
			Texture tex;
			if( textures.TryGetValue( name, out tex ) )
				return true;

			// Also asks the native side, so names of textures that were never wrapped still count
			// as taken.
			return NativeTextureManager.exists( RendererWorld.NativeRoot, name );
		}

		public unsafe void GetStatistics( out uint totalCount, out uint totalSize,
			out uint loadedCount, out uint loadedSize, out uint compressedLoadedCount, out uint compressedLoadedSize,
			out uint uncompressedLoadedCount, out uint uncompressedLoadedSize, out uint manuallyCreatedCount, out uint manuallyCreatedSize,
			out uint renderTargetCount, out uint renderTargetSize )
		{
			NativeTextureManager.getStatistics( RendererWorld.NativeRoot, out totalCount, out totalSize, out loadedCount, out loadedSize, out compressedLoadedCount, out compressedLoadedSize, out uncompressedLoadedCount, out uncompressedLoadedSize, out manuallyCreatedCount, out manuallyCreatedSize, out renderTargetCount, out renderTargetSize );
		}

		public unsafe void Unload( string name )
		{
			Texture tex;
			// Disposing the wrapper goes through Unregister, which unloads and removes the native
			// texture. The getByName lookup below then releases any native texture still found
			// under the name, including one that was never wrapped.
			if( textures.TryGetValue( name, out tex ) )
			{
				tex.Dispose();
			}

			TexturePtrNative* pointer = (TexturePtrNative*)NativeTextureManager.getByName( RendererWorld.NativeRoot, name );
			if( pointer != (void*)0 )
			{
				NativeTextureManager.unload( RendererWorld.NativeRoot, pointer );
				NativeTextureManager.remove( RendererWorld.NativeRoot, pointer );
				TexturePtrNative.Delete( pointer );
			}
		}

		public void UnloadAll( bool reloadableOnly, bool unloadGuiTextures )
		{
			// GetAllTextures wraps every native texture first, so textures without wrappers are
			// considered too. The loop runs over that array copy, so Unload removing cache entries
			// does not disturb the iteration.
			var toUnload = GetAllTextures();
			foreach( var texture in toUnload )
			{
				// Textures are skipped in this order: non-reloadable ones when reloadableOnly is
				// set, any texture a font uses as its image atlas, then GUI-marked ones unless
				// unloadGuiTextures is true.
				if( reloadableOnly && !texture.IsReloadable() )
					continue;

				//don't unload fonts
				bool fontAtlas = false;
				foreach( var font in FontManager.Instance.Fonts )
				{
					if( font.IsImageAtlasTexture( texture ) )
					{
						fontAtlas = true;
						break;
					}
				}
				if( fontAtlas )
					continue;

				if( !unloadGuiTextures && texture._ThisIsGuiTexture )
					continue;

				Unload( texture.Name );
			}
		}

		public unsafe bool IsFormatSupported( Texture.Type textureType, PixelFormat format, Texture.Usage usage )
		{
			return NativeTextureManager.isFormatSupported( RendererWorld.NativeRoot, textureType, format, (int)usage );
		}

		public unsafe bool IsEquivalentFormatSupported( Texture.Type textureType, PixelFormat format, Texture.Usage usage )
		{
			return NativeTextureManager.isEquivalentFormatSupported( RendererWorld.NativeRoot, textureType, format, (int)usage );
		}

		internal static void Initialize()
		{
			// Trace.Assert flags a second Initialize that has no Shutdown in between.
			Trace.Assert( instance == null );
			instance = new TextureManager();
			instance.InitializeInternal();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		unsafe void InitializeInternal()
		{
			NativeTextureManager.setDefaultNumMipmaps( RendererWorld.NativeRoot, int.MaxValue );
		}

		void ShutdownInternal()
		{
			// Each Dispose removes its own entry through Unregister, which would invalidate a
			// single running enumerator. The loop therefore takes a fresh enumerator on every pass
			// and stops once the dictionary is empty.
			while( textures.Count != 0 )
			{
				var e = textures.GetEnumerator();
				e.MoveNext();
				e.Current.Value.Dispose();
			}
		}

		internal unsafe void Unregister( Texture texture )
		{
			//remove texture from GUI
			foreach( GuiRenderer g in RendererWorld.Instance.guiRenderers )
				g.RemoveItemsWithTexture( texture );

			// This must run while texture.Name can still read the native name. Dispose clears the
			// handle only after this call returns.
			textures.Remove( texture.Name );

			NativeTextureManager.unload( RendererWorld.NativeRoot, texture.nativeHandle );
			NativeTextureManager.remove( RendererWorld.NativeRoot, texture.nativeHandle );
		}

		public Texture[] GetAllTextures()
		{
			int count;
			unsafe
			{
				// A two-step native query: the count sizes the array, then the native side fills
				// it with pointers to name strings.
				count = NativeTextureManager.getAllTexturesCount( RendererWorld.NativeRoot );

				var texturePointers = new nint[ count ];
				fixed( nint* p = texturePointers )
				{
					NativeTextureManager.getAllTextures( RendererWorld.NativeRoot, p, texturePointers.Length );
				}

				// GetByName is called only for its side effect of wrapping and caching textures
				// not yet known here. The result is then copied from the cache.
				for( int n = 0; n < texturePointers.Length; n++ )
				{
					var name = NativeBridge.ReadOutString( texturePointers[ n ] );
					GetByName( name );
				}
			}

			var result = new Texture[ textures.Count ];
			textures.Values.CopyTo( result, 0 );

			return result;
		}
	}
}
