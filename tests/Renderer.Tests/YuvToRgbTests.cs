using System;
using System.Runtime.InteropServices;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	public class YuvToRgbTests
	{
		//2x2 picture, one U and V sample, planes with a stride wider than the width.
		static byte[] Convert( byte y, byte u, byte v, int destSizeX )
		{
			byte[] yPlane = { y, y, 7, 7, y, y, 7, 7 };
			byte[] uPlane = { u, 9, u, 9 };
			byte[] vPlane = { v, 9, v, 9 };
			byte[] dest = new byte[ destSizeX * 2 * 4 ];
			GCHandle[] handles = { GCHandle.Alloc( yPlane, GCHandleType.Pinned ), GCHandle.Alloc( uPlane, GCHandleType.Pinned ),
				GCHandle.Alloc( vPlane, GCHandleType.Pinned ), GCHandle.Alloc( dest, GCHandleType.Pinned ) };
			try
			{
				_RendererAddition.YUVToRGBConverter_Convert( 2, 2, 4, 1, 1, 2, handles[ 0 ].AddrOfPinnedObject(),
					handles[ 1 ].AddrOfPinnedObject(), handles[ 2 ].AddrOfPinnedObject(), destSizeX,
					handles[ 3 ].AddrOfPinnedObject() );
			}
			finally
			{
				foreach( GCHandle handle in handles )
					handle.Free();
			}
			return dest;
		}

		static void AssertPixel( byte[] dest, int offset, int r, int g, int b )
		{
			//A8R8G8B8: bytes B, G, R, A in memory
			Assert.InRange( dest[ offset + 2 ], r - 2, r + 2 );
			Assert.InRange( dest[ offset + 1 ], g - 2, g + 2 );
			Assert.InRange( dest[ offset + 0 ], b - 2, b + 2 );
			Assert.Equal( 255, dest[ offset + 3 ] );
		}

		[Theory]
		[InlineData( 16, 128, 128, 0, 0, 0 )]
		[InlineData( 235, 128, 128, 255, 255, 255 )]
		[InlineData( 81, 90, 240, 255, 0, 0 )]
		public void ConvertsPlanesIntoDestinationRows( int y, int u, int v, int r, int g, int b )
		{
			//destination rows of 3 pixels: the third pixel of each row stays untouched
			byte[] dest = Convert( (byte)y, (byte)u, (byte)v, 3 );
			foreach( int pixel in new[] { 0, 1, 3, 4 } )
				AssertPixel( dest, pixel * 4, r, g, b );
			Assert.Equal( 0, dest[ 2 * 4 + 3 ] );
			Assert.Equal( 0, dest[ 5 * 4 + 3 ] );
		}
	}
}
