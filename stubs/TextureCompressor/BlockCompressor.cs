// Stand-in for the outside texture compressor that DDSImageManager drives (OgreInterop.DO): the
// block encoders of the BC1 (DXT1), BC2 (DXT3), BC3 (DXT5) and BC5 formats.
using System;

namespace OgreInterop.DO
{
	internal static class BlockCompressor
	{
		/// <summary>
		/// Reads the 4x4 block whose top-left pixel is (blockX, blockY) from BGRA pixels into
		/// 16 BGRA pixels. Pixels past the right or bottom edge repeat the last column or row.
		/// </summary>
		public static void ReadBlock( byte[] image, int width, int height, int blockX, int blockY, byte[] block )
		{
			for( int y = 0; y < 4; y++ )
			{
				int sy = Math.Min( blockY + y, height - 1 );
				for( int x = 0; x < 4; x++ )
				{
					int sx = Math.Min( blockX + x, width - 1 );
					int source = ( sy * width + sx ) * 4;
					int dest = ( y * 4 + x ) * 4;
					block[ dest + 0 ] = image[ source + 0 ];
					block[ dest + 1 ] = image[ source + 1 ];
					block[ dest + 2 ] = image[ source + 2 ];
					block[ dest + 3 ] = image[ source + 3 ];
				}
			}
		}

		/////////////////////////////////////////
		//colour blocks

		static ushort To565( float r, float g, float b )
		{
			int r5 = Clamp( (int)Math.Round( r * 31.0f / 255.0f ), 0, 31 );
			int g6 = Clamp( (int)Math.Round( g * 63.0f / 255.0f ), 0, 63 );
			int b5 = Clamp( (int)Math.Round( b * 31.0f / 255.0f ), 0, 31 );
			return (ushort)( ( r5 << 11 ) | ( g6 << 5 ) | b5 );
		}

		static void From565( ushort c, out int r, out int g, out int b )
		{
			int r5 = ( c >> 11 ) & 31;
			int g6 = ( c >> 5 ) & 63;
			int b5 = c & 31;
			r = ( r5 << 3 ) | ( r5 >> 2 );
			g = ( g6 << 2 ) | ( g6 >> 4 );
			b = ( b5 << 3 ) | ( b5 >> 2 );
		}

		static int Clamp( int value, int min, int max )
		{
			return value < min ? min : ( value > max ? max : value );
		}

		/// <summary>
		/// The palette of two endpoints: RGB of 4 entries. In the three-colour mode the third is
		/// the middle and the fourth is black (transparent).
		/// </summary>
		static void MakePalette( ushort c0, ushort c1, bool threeColors, int[] palette )
		{
			int r0, g0, b0, r1, g1, b1;
			From565( c0, out r0, out g0, out b0 );
			From565( c1, out r1, out g1, out b1 );
			palette[ 0 ] = r0; palette[ 1 ] = g0; palette[ 2 ] = b0;
			palette[ 3 ] = r1; palette[ 4 ] = g1; palette[ 5 ] = b1;
			if( threeColors )
			{
				palette[ 6 ] = ( r0 + r1 ) / 2; palette[ 7 ] = ( g0 + g1 ) / 2; palette[ 8 ] = ( b0 + b1 ) / 2;
				palette[ 9 ] = 0; palette[ 10 ] = 0; palette[ 11 ] = 0;
			}
			else
			{
				palette[ 6 ] = ( 2 * r0 + r1 ) / 3; palette[ 7 ] = ( 2 * g0 + g1 ) / 3; palette[ 8 ] = ( 2 * b0 + b1 ) / 3;
				palette[ 9 ] = ( r0 + 2 * r1 ) / 3; palette[ 10 ] = ( g0 + 2 * g1 ) / 3; palette[ 11 ] = ( b0 + 2 * b1 ) / 3;
			}
		}

		/// <summary>
		/// Chooses for each used pixel the nearest of the palette's first paletteSize entries.
		/// Returns the summed squared error.
		/// </summary>
		static int AssignIndices( float[] colors, bool[] used, int[] palette, int paletteSize, int[] indices )
		{
			int total = 0;
			for( int i = 0; i < 16; i++ )
			{
				if( !used[ i ] )
					continue;
				int best = 0;
				int bestError = int.MaxValue;
				for( int p = 0; p < paletteSize; p++ )
				{
					int dr = (int)colors[ i * 3 + 0 ] - palette[ p * 3 + 0 ];
					int dg = (int)colors[ i * 3 + 1 ] - palette[ p * 3 + 1 ];
					int db = (int)colors[ i * 3 + 2 ] - palette[ p * 3 + 2 ];
					int error = dr * dr + dg * dg + db * db;
					if( error < bestError )
					{
						bestError = error;
						best = p;
					}
				}
				indices[ i ] = best;
				total += bestError;
			}
			return total;
		}

		/// <summary>
		/// Finds two endpoints for the used pixels: the extremes of their projections on the
		/// principal axis of their colours.
		/// </summary>
		static void FitPrincipalAxis( float[] colors, bool[] used, out float[] start, out float[] end )
		{
			float[] mean = new float[ 3 ];
			int count = 0;
			for( int i = 0; i < 16; i++ )
			{
				if( !used[ i ] )
					continue;
				for( int c = 0; c < 3; c++ )
					mean[ c ] += colors[ i * 3 + c ];
				count++;
			}
			for( int c = 0; c < 3; c++ )
				mean[ c ] /= count;

			//covariance
			float[] cov = new float[ 9 ];
			for( int i = 0; i < 16; i++ )
			{
				if( !used[ i ] )
					continue;
				for( int a = 0; a < 3; a++ )
					for( int b = 0; b < 3; b++ )
						cov[ a * 3 + b ] += ( colors[ i * 3 + a ] - mean[ a ] ) * ( colors[ i * 3 + b ] - mean[ b ] );
			}

			//principal axis by power iteration
			float[] axis = new float[] { 1, 1, 1 };
			for( int iteration = 0; iteration < 8; iteration++ )
			{
				float[] next = new float[ 3 ];
				for( int a = 0; a < 3; a++ )
					next[ a ] = cov[ a * 3 + 0 ] * axis[ 0 ] + cov[ a * 3 + 1 ] * axis[ 1 ] + cov[ a * 3 + 2 ] * axis[ 2 ];
				float length = (float)Math.Sqrt( next[ 0 ] * next[ 0 ] + next[ 1 ] * next[ 1 ] + next[ 2 ] * next[ 2 ] );
				if( length < 1e-6f )
					break;
				for( int a = 0; a < 3; a++ )
					axis[ a ] = next[ a ] / length;
			}

			float min = float.MaxValue;
			float max = float.MinValue;
			for( int i = 0; i < 16; i++ )
			{
				if( !used[ i ] )
					continue;
				float t = ( colors[ i * 3 + 0 ] - mean[ 0 ] ) * axis[ 0 ] + ( colors[ i * 3 + 1 ] - mean[ 1 ] ) * axis[ 1 ] +
					( colors[ i * 3 + 2 ] - mean[ 2 ] ) * axis[ 2 ];
				min = Math.Min( min, t );
				max = Math.Max( max, t );
			}

			start = new float[ 3 ];
			end = new float[ 3 ];
			for( int c = 0; c < 3; c++ )
			{
				start[ c ] = Math.Max( 0, Math.Min( 255, mean[ c ] + axis[ c ] * max ) );
				end[ c ] = Math.Max( 0, Math.Min( 255, mean[ c ] + axis[ c ] * min ) );
			}
		}

		/// <summary>
		/// Solves the endpoints that best give the used pixels for their current indices, by least
		/// squares. Returns false when the indices leave the system singular.
		/// </summary>
		static bool SolveEndpoints( float[] colors, bool[] used, int[] indices, bool threeColors, float[] start, float[] end )
		{
			float aa = 0, ab = 0, bb = 0;
			float[] ax = new float[ 3 ];
			float[] bx = new float[ 3 ];
			for( int i = 0; i < 16; i++ )
			{
				if( !used[ i ] )
					continue;
				float alpha;
				if( threeColors )
					alpha = indices[ i ] == 0 ? 1 : ( indices[ i ] == 1 ? 0 : 0.5f );
				else
					alpha = indices[ i ] == 0 ? 1 : ( indices[ i ] == 1 ? 0 : ( indices[ i ] == 2 ? 2.0f / 3.0f : 1.0f / 3.0f ) );
				float beta = 1 - alpha;
				aa += alpha * alpha;
				ab += alpha * beta;
				bb += beta * beta;
				for( int c = 0; c < 3; c++ )
				{
					ax[ c ] += alpha * colors[ i * 3 + c ];
					bx[ c ] += beta * colors[ i * 3 + c ];
				}
			}

			float determinant = aa * bb - ab * ab;
			if( Math.Abs( determinant ) < 1e-6f )
				return false;
			for( int c = 0; c < 3; c++ )
			{
				start[ c ] = Math.Max( 0, Math.Min( 255, ( ax[ c ] * bb - bx[ c ] * ab ) / determinant ) );
				end[ c ] = Math.Max( 0, Math.Min( 255, ( bx[ c ] * aa - ax[ c ] * ab ) / determinant ) );
			}
			return true;
		}

		/// <summary>
		/// Writes an 8-byte colour block for the 16 BGRA pixels. With allowTransparent, a block with
		/// a pixel whose alpha is under 128 uses the three-colour mode, and such pixels get the
		/// transparent index.
		/// </summary>
		public static void WriteColorBlock( byte[] block, bool allowTransparent, byte[] output, int offset )
		{
			float[] colors = new float[ 16 * 3 ];
			bool[] used = new bool[ 16 ];
			bool anyTransparent = false;
			int usedCount = 0;
			for( int i = 0; i < 16; i++ )
			{
				colors[ i * 3 + 0 ] = block[ i * 4 + 2 ];
				colors[ i * 3 + 1 ] = block[ i * 4 + 1 ];
				colors[ i * 3 + 2 ] = block[ i * 4 + 0 ];
				bool transparent = allowTransparent && block[ i * 4 + 3 ] < 128;
				used[ i ] = !transparent;
				if( transparent )
					anyTransparent = true;
				else
					usedCount++;
			}

			ushort c0 = 0;
			ushort c1 = 0;
			int[] indices = new int[ 16 ];

			if( usedCount != 0 )
			{
				bool threeColors = anyTransparent;
				//colours of the used pixels need at most 3 palette entries in the three-colour mode
				int paletteSize = threeColors ? 3 : 4;

				float[] start, end;
				FitPrincipalAxis( colors, used, out start, out end );

				int[] palette = new int[ 12 ];
				int[] candidate = new int[ 16 ];
				int bestError = int.MaxValue;
				for( int iteration = 0; iteration < 3; iteration++ )
				{
					ushort e0 = To565( start[ 0 ], start[ 1 ], start[ 2 ] );
					ushort e1 = To565( end[ 0 ], end[ 1 ], end[ 2 ] );
					MakePalette( e0, e1, threeColors, palette );
					int error = AssignIndices( colors, used, palette, paletteSize, candidate );
					if( error < bestError )
					{
						bestError = error;
						c0 = e0;
						c1 = e1;
						Array.Copy( candidate, indices, 16 );
					}
					if( error == 0 || !SolveEndpoints( colors, used, candidate, threeColors, start, end ) )
						break;
				}

				//the mode is told by the order of the endpoints
				bool swap = threeColors ? c0 > c1 : c0 < c1;
				if( swap )
				{
					ushort temp = c0;
					c0 = c1;
					c1 = temp;
					for( int i = 0; i < 16; i++ )
					{
						if( indices[ i ] == 0 )
							indices[ i ] = 1;
						else if( indices[ i ] == 1 )
							indices[ i ] = 0;
						else if( !threeColors )
							indices[ i ] = indices[ i ] == 2 ? 3 : 2;
					}
				}
				else if( !threeColors && c0 == c1 )
				{
					//equal endpoints: every pixel takes the first one
					for( int i = 0; i < 16; i++ )
						indices[ i ] = 0;
				}
			}
			else
			{
				//all transparent: three-colour mode with equal endpoints
				c0 = 0;
				c1 = 0;
			}

			uint bits = 0;
			for( int i = 0; i < 16; i++ )
			{
				int index = used[ i ] ? indices[ i ] : 3;
				bits |= (uint)index << ( i * 2 );
			}

			output[ offset + 0 ] = (byte)( c0 & 0xFF );
			output[ offset + 1 ] = (byte)( c0 >> 8 );
			output[ offset + 2 ] = (byte)( c1 & 0xFF );
			output[ offset + 3 ] = (byte)( c1 >> 8 );
			output[ offset + 4 ] = (byte)( bits & 0xFF );
			output[ offset + 5 ] = (byte)( ( bits >> 8 ) & 0xFF );
			output[ offset + 6 ] = (byte)( ( bits >> 16 ) & 0xFF );
			output[ offset + 7 ] = (byte)( ( bits >> 24 ) & 0xFF );
		}

		/////////////////////////////////////////
		//alpha blocks

		/// <summary>
		/// Writes an 8-byte block of explicit 4-bit values (the alpha of DXT3) for the 16 BGRA pixels.
		/// </summary>
		public static void WriteExplicitAlphaBlock( byte[] block, byte[] output, int offset )
		{
			for( int i = 0; i < 8; i++ )
			{
				int low = ( block[ ( i * 2 ) * 4 + 3 ] * 15 + 127 ) / 255;
				int high = ( block[ ( i * 2 + 1 ) * 4 + 3 ] * 15 + 127 ) / 255;
				output[ offset + i ] = (byte)( low | ( high << 4 ) );
			}
		}

		static void MakeInterpolatedPalette( int v0, int v1, int[] palette )
		{
			palette[ 0 ] = v0;
			palette[ 1 ] = v1;
			if( v0 > v1 )
			{
				for( int i = 1; i < 7; i++ )
					palette[ i + 1 ] = ( ( 7 - i ) * v0 + i * v1 ) / 7;
			}
			else
			{
				for( int i = 1; i < 5; i++ )
					palette[ i + 1 ] = ( ( 5 - i ) * v0 + i * v1 ) / 5;
				palette[ 6 ] = 0;
				palette[ 7 ] = 255;
			}
		}

		static int AssignInterpolatedIndices( int[] values, int[] palette, int[] indices )
		{
			int total = 0;
			for( int i = 0; i < 16; i++ )
			{
				int best = 0;
				int bestError = int.MaxValue;
				for( int p = 0; p < 8; p++ )
				{
					int d = values[ i ] - palette[ p ];
					if( d * d < bestError )
					{
						bestError = d * d;
						best = p;
					}
				}
				indices[ i ] = best;
				total += bestError;
			}
			return total;
		}

		/// <summary>
		/// Writes an 8-byte interpolated block (the alpha of DXT5, each channel of BC5) for one
		/// byte channel of the 16 BGRA pixels (0 blue, 1 green, 2 red, 3 alpha). Both the
		/// eight-value mode over the whole range and the six-value mode, which has 0 and 255
		/// exactly, are tried; the one with the smaller error is written.
		/// </summary>
		public static void WriteInterpolatedBlock( byte[] block, int channel, byte[] output, int offset )
		{
			int[] values = new int[ 16 ];
			int min = 255, max = 0;
			int innerMin = 255, innerMax = 0;
			for( int i = 0; i < 16; i++ )
			{
				int v = block[ i * 4 + channel ];
				values[ i ] = v;
				min = Math.Min( min, v );
				max = Math.Max( max, v );
				if( v != 0 && v != 255 )
				{
					innerMin = Math.Min( innerMin, v );
					innerMax = Math.Max( innerMax, v );
				}
			}

			int[] palette = new int[ 8 ];
			int[] indices = new int[ 16 ];

			//eight values: first endpoint greater
			int v0 = max, v1 = min;
			if( v0 == v1 )
			{
				//one value: the six-value mode with both endpoints equal
				v0 = v1 = max;
			}
			MakeInterpolatedPalette( v0, v1, palette );
			int error = AssignInterpolatedIndices( values, palette, indices );

			//six values: first endpoint not greater
			if( innerMin <= innerMax )
			{
				int[] palette6 = new int[ 8 ];
				int[] indices6 = new int[ 16 ];
				MakeInterpolatedPalette( innerMin, innerMax, palette6 );
				int error6 = AssignInterpolatedIndices( values, palette6, indices6 );
				if( error6 < error )
				{
					v0 = innerMin;
					v1 = innerMax;
					indices = indices6;
				}
			}

			output[ offset + 0 ] = (byte)v0;
			output[ offset + 1 ] = (byte)v1;
			ulong bits = 0;
			for( int i = 0; i < 16; i++ )
				bits |= (ulong)indices[ i ] << ( i * 3 );
			for( int i = 0; i < 6; i++ )
				output[ offset + 2 + i ] = (byte)( ( bits >> ( i * 8 ) ) & 0xFF );
		}
	}
}
