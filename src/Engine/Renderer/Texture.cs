/*
 * Wraps a native texture. It reads the size, format, usage, type and mipmap count from the native
 * side, and caches pixel buffer wrappers keyed by face and mipmap. Dispose and Reload both drop
 * the cached buffers first. Dispose then tells TextureManager and deletes the native texture,
 * while Reload asks the native side to reload and logs a warning on failure. The disposed flag
 * outlives the pointer, so IsDisposed still answers after Dispose.
 */
using System;
using System.ComponentModel;
using Engine.Utils;
using Engine.MathEx;
using Engine;
using C = Engine.Renderer.RendererNative;
using System.Collections.Generic;

namespace Engine.Renderer
{
	/// <summary>
	/// An abstraction of a Texture.
	/// </summary>
	[LogicSystemBrowsable( true )]
	[TypeConverter( typeof( TextureConverter ) )]
	public sealed class Texture : IDisposable
	{
		internal unsafe RendererNative.Texture* nativePointer;
		/// <summary>
		/// This is set once the native texture is deleted, and IsDisposed reports it.
		/// </summary>
		bool disposed;//for proper Dispose after shutdown

		/// <summary>
		/// Lazily created cache of buffer wrappers, keyed by face * 256 + mipmap.
		/// </summary>
		Dictionary<int, HardwarePixelBuffer> pixelBuffers;

		/// <summary>
		/// This flag is only stored here and exposed through _ThisIsGuiTexture.
		/// </summary>
		bool thisIsGuiTexture;

		//

		internal unsafe Texture( RendererNative.Texture* p )
		{
			nativePointer = p;
		}

		/// <summary>
		/// Texture usage types.
		/// </summary>
		[Flags]
		public enum Usage
		{
			/// <summary>
			/// Static buffer which the application rarely modifies once created. Modifying the contents of this
			/// texture will involve a performance penalty.
			/// </summary>
			Static = 0x001,
			/// <summary>
			/// Indicates the application would like to modify this texture dynamically. This only hints the
			/// driver that the texture will be modified repeatedly and it may improve performance.
			/// Making textures write only where possible can further improve performance.
			/// </summary>
			Dynamic = 0x002,
			/// <summary>
			/// Indicates that the application will never read the contents of the texture back, it will
			/// only ever write data.. Locking a texture with this option will enable the use of a
			/// faster read path.
			/// </summary>
			WriteOnly = 0x004,
			/// <summary>
			/// Combination of <c>Static</c> and <c>WriteOnly</c>.
			/// </summary>
			StaticWriteOnly = 0x005,
			/// <summary>
			/// Combination of <c>Dynamic</c> and <c>WriteOnly</c>.
			/// </summary>
			DynamicWriteOnly = 0x006,
			/// <summary>
			/// Combination of <c>Dynamic</c>, <c>WriteOnly</c> and <c>Discardable</c>.
			/// </summary>
			DynamicWriteOnlyDiscardable = 0x00E,
			/// <summary>
			/// Indicates that mipmaps of the texture are generated automatically.
			/// </summary>
			AutoMipmap = 0x100,
			/// <summary>
			/// Indicates this texture will be a render target, i.e.
			/// used as a target for render to texture.
			/// This will also ignore any FSAA settings and make the texture
			/// stay separate from the main render targets.
			/// </summary>
			RenderTarget = 0x200,
			/// <summary>
			/// Default for textures
			/// </summary>
			Default = AutoMipmap | StaticWriteOnly,
		}

		/// <summary>
		/// Enum identifying the texture type
		/// </summary>
		public enum Type
		{
			/// <summary>
			/// 1D texture, used in combination with 1D texture coordinates
			/// </summary>
			Type1D = 1,
			/// <summary>
			/// 2D texture, used in combination with 2D texture coordinates (default)
			/// </summary>
			Type2D = 2,
			/// <summary>
			/// 3D volume texture, used in combination with 3D texture coordinates
			/// </summary>
			Type3D = 3,
			/// <summary>
			/// 3D "cube map" vol is used in combination with 3D texture coordinates
			/// </summary>
			CubeMap = 4
		}

		public unsafe void Dispose()
		{
			// A second call finds nativePointer null and only suppresses finalization.
			if( nativePointer != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				if( pixelBuffers != null )
				{
					// Buffers are disposed before the native texture is deleted, and the manager
					// is notified while the pointer is still valid.
					foreach( var buffer in pixelBuffers.Values )
						buffer.Dispose();
					pixelBuffers.Clear();
					pixelBuffers = null;
				}

				TextureManager.Instance.NotifyDestroy( this );

				RendererNative.Texture.Delete( nativePointer );
				nativePointer = null;
				disposed = true;
			}

			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Gets the name of this resource.
		/// </summary>
		[LocalizedDisplayName( "Name", "Texture" )]
		public unsafe string Name
		{
			get { return RendererNative._StringUtils.ToStringAndDelete( RendererNative.Texture.getName( nativePointer ) ); }
		}

		/// <summary>
		/// Returns the texture size in pixels.
		/// </summary>
		[LocalizedDisplayName( "Size", "Texture" )]
		public unsafe Vec2I Size
		{
			get
			{
				int width, height;
				RendererNative.Texture.getWidthAndHeight( nativePointer, out width, out height );
				return new Vec2I( width, height );
			}
		}

		[LocalizedDisplayName( "SourceSize", "Texture" )]
		public unsafe Vec2I SourceSize
		{
			get
			{
				int width, height;
				RendererNative.Texture.getSrcWidthAndHeight( nativePointer, out width, out height );
				return new Vec2I( width, height );
			}
		}

		/// <summary>
		/// Gets the pixel format for the internal texture surfaces.
		/// </summary>
		[LocalizedDisplayName( "Format", "Texture" )]
		public unsafe PixelFormat Format
		{
			get { return RendererNative.Texture.getFormat( nativePointer ); }
		}

		[LocalizedDisplayName( "SourceFormat", "Texture" )]
		public unsafe PixelFormat SourceFormat
		{
			get { return RendererNative.Texture.getSrcFormat( nativePointer ); }
		}

		/// <summary>
		/// Returns the pixel buffer of a particular face and mipmap level, or null if there is none.
		/// The face number is only valid for cubemap textures; for all other types use 0.
		/// </summary>
		public unsafe HardwarePixelBuffer GetBuffer( int face, int mipmap )
		{
			if( pixelBuffers == null )
				pixelBuffers = new Dictionary<int, HardwarePixelBuffer>();

			// Face and mipmap are packed into one key, so face 2 with mipmap 3 gives 515. Keys
			// stay distinct while mipmap is below 256.
			int key = face * 256 + mipmap;
			HardwarePixelBuffer result;
			if( pixelBuffers.TryGetValue( key, out result ) )
				return result;

			RendererNative.PixelBuffer* p = (RendererNative.PixelBuffer*)RendererNative.Texture.getBuffer( nativePointer, face, mipmap );
			// A missing native buffer returns null without being cached, so a later call asks the
			// native side again.
			if( p == null )
				return null;

			result = new HardwarePixelBuffer( p );
			pixelBuffers.Add( key, result );
			return result;
		}

		public HardwarePixelBuffer GetBuffer( int face )
		{
			return GetBuffer( face, 0 );
		}

		public HardwarePixelBuffer GetBuffer()
		{
			return GetBuffer( 0, 0 );
		}

		public unsafe void Touch()
		{
			RendererNative.Texture.touch( nativePointer );
		}

		public override string ToString()
		{
			// The name is read fresh from the native side on every call.
			return Name;
		}

		public bool IsDisposed()
		{
			return disposed;
		}

		[LocalizedDisplayName( "MipmapCount", "Texture" )]
		public unsafe int MipmapCount
		{
			get { return RendererNative.Texture.getNumMipmaps( nativePointer ); }
		}

		public unsafe int GetSizeInBytes()
		{
			return RendererNative.Texture.getSize( nativePointer );
		}

		public unsafe bool Reload()
		{
			//unload
			if( pixelBuffers != null )
			{
				// Cached wrappers are dropped before reloading, so later GetBuffer calls build new
				// ones for the reloaded texture.
				foreach( var buffer in pixelBuffers.Values )
					buffer.Dispose();
				pixelBuffers.Clear();
				pixelBuffers = null;
			}

			IntPtr error;
			bool result = RendererNative.Texture.reload( nativePointer, out error );
			// The error string is converted and freed whether or not the reload succeeded. A
			// failure with no message is reported as "Unknown exception".
			string errorString = RendererNative._StringUtils.ToStringAndDelete( error );
			if( !result )
			{
				if( errorString == null )
					errorString = "Unknown exception";
				Log.Warning( "Texture: Unable to reload texture \"{0}\" ({1}).", Name, errorString );
			}
			return result;
		}

		public unsafe bool IsReloadable()
		{
			return RendererNative.Texture.isReloadable( nativePointer );
		}

		public unsafe bool IsLoaded()
		{
			return RendererNative.Texture.isLoaded( nativePointer );
		}

		[Browsable( false )]
		public unsafe Usage TextureUsage
		{
			// The native usage bits are cast straight to the flags enum, so 0x105 reads as
			// Default, which is AutoMipmap (0x100) plus StaticWriteOnly (0x005).
			get { return (Usage)RendererNative.Texture.getUsage( nativePointer ); }
		}

		[Browsable( false )]
		public unsafe int Depth
		{
			get { return RendererNative.Texture.getDepth( nativePointer ); }
		}

		[Browsable( false )]
		public unsafe Type TextureType
		{
			get { return RendererNative.Texture.getTextureType( nativePointer ); }
		}

		[Browsable( false )]
		public bool _ThisIsGuiTexture
		{
			get { return thisIsGuiTexture; }
			set { thisIsGuiTexture = value; }
		}
	}
}
