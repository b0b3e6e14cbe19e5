using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;
using OgreInterop;
using OgreInterop2;

namespace Engine.Renderer
{
	/// <summary>
	/// A texture is an image that can be wrapped around a mesh, or applied as a depth map, etc.
	/// </summary>
	[LogicSystemBrowsable( true )]
	[TypeConverter( typeof( TextureConverter ) )]
	public sealed class Texture : IDisposable
	{
		internal unsafe TexturePtrNative* nativeHandle;

		[Flags]
		public enum Usage
		{
			Static = 1,
			Dynamic = 2,
			WriteOnly = 4,
			StaticWriteOnly = 5,
			DynamicWriteOnly = 6,
			DynamicWriteOnlyDiscardable = 14,

			AutoMipmap = 256,

			/// <summary>
			/// For render targets: tells the Renderer that the render texture will be automatically updated somehow, and that the required surfaces
			/// should be created as required.
			/// </summary>
			RenderTarget = 512,

			Default = 261,
		}

		public enum Type
		{
			Type1D = 1,
			Type2D = 2,
			Type3D = 3,
			CubeMap = 4,
		}

		bool disposed;
		bool guiTexture;

		Dictionary<int, HardwarePixelBuffer> createdBuffers;

		internal unsafe Texture( TexturePtrNative* unmanagedPointer )
		{
			this.nativeHandle = unmanagedPointer;
		}

		public unsafe void Dispose()
		{
			if( nativeHandle != (void*)0 )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				//destroy all created in runtime buffers
				if( createdBuffers != null )
				{
					foreach( var b in createdBuffers.Values )
						b.Dispose();
					createdBuffers.Clear();
					createdBuffers = null;
				}

				TextureManager.Instance.Unregister( this );

				TexturePtrNative.Delete( nativeHandle );
				nativeHandle = null;

				disposed = true;
			}

			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Gets the name of this texture, including path name and extension.
		/// </summary>
		[LocalizedDisplayName( "Name", "Texture" )]
		public unsafe string Name
		{
			get { return NativeBridge.ReadOutString( TexturePtrNative.getName( nativeHandle ) ); }
		}

		/// <summary>
		/// Size of the texture data in pixels.
		/// </summary>
		[LocalizedDisplayName( "Size", "Texture" )]
		public unsafe Vec2i Size
		{
			get
			{
				int x, y;
				TexturePtrNative.getWidthAndHeight( nativeHandle, out x, out y );
				return new Vec2i( x, y );
			}
		}

		/// <summary>
		/// Gets the size of the source image.
		/// </summary>
		[LocalizedDisplayName( "SourceSize", "Texture" )]
		public unsafe Vec2i SourceSize
		{
			get
			{
				int x, y;
				TexturePtrNative.getSrcWidthAndHeight( nativeHandle, out x, out y );
				return new Vec2i( x, y );
			}
		}

		[LocalizedDisplayName( "Format", "Texture" )]
		public unsafe PixelFormat Format
		{
			get { return TexturePtrNative.getFormat( nativeHandle ); }
		}

		[LocalizedDisplayName( "SourceFormat", "Texture" )]
		public unsafe PixelFormat SourceFormat
		{
			get { return TexturePtrNative.getSrcFormat( nativeHandle ); }
		}

		public unsafe HardwarePixelBuffer GetBuffer( int face, int mipmap )
		{
			if( createdBuffers == null )
				createdBuffers = new Dictionary<int, HardwarePixelBuffer>();

			int key = face * 256 + mipmap;

			HardwarePixelBuffer buffer;
			if( createdBuffers.TryGetValue( key, out buffer ) )
				return buffer;

			HardwarePixelBufferPtrNative* pointer = (HardwarePixelBufferPtrNative*)TexturePtrNative.getBuffer( nativeHandle, face, mipmap );
			if( pointer == (void*)0 )
				return null;

			buffer = new HardwarePixelBuffer( pointer );
			createdBuffers.Add( key, buffer );

			return buffer;
		}

		public HardwarePixelBuffer GetBuffer( int face )
		{
			return GetBuffer( face, 0 );
		}

		public HardwarePixelBuffer GetBuffer()
		{
			return GetBuffer( 0, 0 );
		}

		/// <summary>
		/// Tell the texture to mark itself as dirty in D3D9 - for internal use
		/// </summary>
		public unsafe void Touch()
		{
			TexturePtrNative.touch( nativeHandle );
		}

		public override string ToString()
		{
			return Name;
		}

		public bool IsDisposed()
		{
			return disposed;
		}

		[LocalizedDisplayName( "MipmapCount", "Texture" )]
		public unsafe int MipmapCount
		{
			get { return TexturePtrNative.getNumMipmaps( nativeHandle ); }
		}

		public unsafe int GetSizeInBytes()
		{
			return TexturePtrNative.getSize( nativeHandle );
		}

		/// <summary>
		/// Loads the data from image and resizes the texture if needed.
		/// </summary>
		public unsafe bool Reload()
		{
			//reset created buffers
			if( createdBuffers != null )
			{
				foreach( var b in createdBuffers.Values )
					b.Dispose();
				createdBuffers.Clear();
				createdBuffers = null;
			}

			bool toReturn;
			nint _exceptionMessage;
			toReturn = TexturePtrNative.reload( nativeHandle, out _exceptionMessage );
			{
				string exceptionMessage = NativeBridge.ReadOutString( _exceptionMessage );
				if( !toReturn )
				{
					if( exceptionMessage == null )
						exceptionMessage = "Unknown exception";
					Log.Warning( "Texture: Unable to reload texture \"{0}\" ({1}).", Name, exceptionMessage );
				}
				return toReturn;
			}
		}

		[Browsable( false )]
		public unsafe Usage TextureUsage
		{
			get { return (Usage)TexturePtrNative.getUsage( nativeHandle ); }
		}

		/// <summary>
		/// Determine whether the texture holds resources it could rebuild on its own.
		/// </summary>
		/// <returns></returns>
		public unsafe bool IsReloadable()
		{
			return TexturePtrNative.isReloadable( nativeHandle );
		}

		public unsafe bool IsLoaded()
		{
			return TexturePtrNative.isLoaded( nativeHandle );
		}

		[Browsable( false )]
		public unsafe int Depth
		{
			get { return TexturePtrNative.getDepth( nativeHandle ); }
		}

		[Browsable( false )]
		public unsafe Type TextureType
		{
			get { return TexturePtrNative.getTextureType( nativeHandle ); }
		}

		[Browsable( false )]
		public bool _ThisIsGuiTexture
		{
			get { return guiTexture; }
			set { guiTexture = value; }
		}

	}
}
