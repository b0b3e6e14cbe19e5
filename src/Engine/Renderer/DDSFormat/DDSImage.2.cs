/*
 * Pairs a format with an array of surfaces, each holding a size and its raw bytes; it does no
 * parsing or validation of either.
 */
namespace Engine.Renderer.DDSFormat;

using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;
using ICSharpCode.SharpZipLib.Zip;

public class DDSImage
{
   public enum FormatTypes
   {
      DXT1,
      DXT3,
      DXT5,
      ThreeDC,
      A8R8G8B8,
      X8R8G8B8,
      A8B8G8R8,
      X8B8G8R8,
      A1R5G5B5,
      A4R4G4B4,
      R8G8B8,
      R5G6B5,
   }

   /// <summary>
   /// Copying this struct copies the size and the reference to the byte array, not the bytes
   /// themselves.
   /// </summary>
   public struct Surface
   {
      private Vec2i size;
      private byte[] blocks;

      public Surface( Vec2i size, byte[] blocks )
      {
         this.size = size;
         this.blocks = blocks;
      }

      public Vec2i Size
      {
         get { return size; }
         set { size = value; }
      }

      public byte[] Blocks
      {
         get { return blocks; }
         set { blocks = value; }
      }
   }

   private FormatTypes format;
   private Surface[] surfaces;

   /// <summary>
   /// Both arguments are stored as given, and Surfaces returns the same array, so changes made
   /// through it affect this image.
   /// </summary>
   public DDSImage( FormatTypes format, Surface[] surfaces )
   {
      this.format = format;
      this.surfaces = surfaces;
   }

   public FormatTypes Format
   {
      get { return format; }
   }

   public Surface[] Surfaces
   {
      get { return surfaces; }
   }
}
