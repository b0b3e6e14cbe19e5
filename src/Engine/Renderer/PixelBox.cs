/*
 * Wraps a native pixel box and copies its data pointer, pixel format, row pitch and slice pitch
 * into fields once, at construction. The write methods copy bytes into that memory at a byte
 * offset from Data, from either a managed array or another native buffer.
 */
using System;
using Engine.Utils;
using Engine.MathEx;

namespace Engine.Renderer
{
	public sealed class PixelBox
	{
		internal unsafe OgreInterop.PixelBoxNative* nativeBox;

		internal unsafe PixelBox( OgreInterop.PixelBoxNative* native )
		{
			this.nativeBox = native;
			OgreInterop.PixelBoxNative.getData( native, out data, out format, out rowPitch, out slicePitch );
		}

		IntPtr data;
		public IntPtr Data
		{
			get { return data; }
		}

		PixelFormat format;
		public PixelFormat Format
		{
			get { return format; }
		}

		int rowPitch;
		public int RowPitch
		{
			get { return rowPitch; }
		}

		int slicePitch;
		public int SlicePitch
		{
			get { return slicePitch; }
		}

		/// <summary>
		/// Copies the whole buffer to the address position bytes past Data. position plus
		/// buffer.Length must stay within the box's memory.
		/// </summary>
		public unsafe void WriteData( int position, byte[] buffer )
		{
			byte* pData = (byte*)data.ToPointer() + position;
			System.Runtime.InteropServices.Marshal.Copy( buffer, 0, new IntPtr( pData ), buffer.Length );
		}

		public unsafe void WriteDataUnmanaged( int position, IntPtr buffer, int length )
		{
			byte* pData = (byte*)data.ToPointer() + position;
			NativeUtils.CopyMemory( new IntPtr( pData ), buffer, length );
		}
	}
}
