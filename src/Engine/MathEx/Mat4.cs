/*
 * Represents 4x4 transforms as four column vectors. The first three hold the 3x3 part, and the
 * fourth holds the translation with w = 1 for affine transforms. Products go column by column
 * through the Vec4 operator, so m1 * m2 applies m2 first, while the Vec3 operator treats its
 * argument as a point. GetInverse works on a flattened column-major copy and returns Zero for a
 * singular matrix. Transpose changes the matrix in place; the other members return new values.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A 4x4 single-precision matrix stored by columns: Item0..Item2 hold the turned X, Y, Z axes
	/// and Item3 the translation, so matrix * vector transforms a column vector. The native
	/// renderer stores rows, hence the transpose in OgreInterop2.Matrix4Data and OgreMatrix4.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Mat4
	{
		public Vec4 Item0;
		public Vec4 Item1;
		public Vec4 Item2;
		public Vec4 Item3;

		public static readonly Mat4 Identity = new Mat4( new Vec4( 1, 0, 0, 0 ), new Vec4( 0, 1, 0, 0 ),
			new Vec4( 0, 0, 1, 0 ), new Vec4( 0, 0, 0, 1 ) );

		public static readonly Mat4 Zero = new Mat4( Vec4.Zero, Vec4.Zero, Vec4.Zero, Vec4.Zero );

		public Mat4( Vec4 item0, Vec4 item1, Vec4 item2, Vec4 item3 )
		{
			Item0 = item0;
			Item1 = item1;
			Item2 = item2;
			Item3 = item3;
		}

		/// <summary>
		/// The transform that applies <paramref name="rotation"/> (rotation/scale part) and then
		/// moves by <paramref name="translation"/>.
		/// </summary>
		public Mat4( Mat3 rotation, Vec3 translation )
		{
			// Zero w on the axis columns and 1 on Item3 make the bottom row (0, 0, 0, 1), so a
			// Vec4 product keeps its w and a point with w = 1 stays a point.
			Item0 = new Vec4( rotation.Item0, 0 );
			Item1 = new Vec4( rotation.Item1, 0 );
			Item2 = new Vec4( rotation.Item2, 0 );
			Item3 = new Vec4( translation, 1 );
		}

		public static Mat4 FromTranslate( Vec3 translation )
		{
			// Example: FromTranslate( (1, 2, 3) ) * (0, 0, 0) gives (1, 2, 3), since the identity
			// part leaves the point unchanged and Item3 adds the offset.
			return new Mat4( Mat3.Identity, translation );
		}

		public Mat3 ToMat3()
		{
			// Drops each column's W and the whole translation column, keeping only the
			// rotation/scale part.
			return new Mat3( Item0.ToVec3(), Item1.ToVec3(), Item2.ToVec3() );
		}

		/// <summary>
		/// Swaps rows and columns in place.
		/// </summary>
		public void Transpose()
		{
			float t;
			// Six swaps cover the pairs above the diagonal, and the diagonal stays put. Each swap
			// exchanges row r of column c with row c of column r, for example Item0.Y (row 1,
			// column 0) with Item1.X.
			t = Item0.Y; Item0.Y = Item1.X; Item1.X = t;
			t = Item0.Z; Item0.Z = Item2.X; Item2.X = t;
			t = Item0.W; Item0.W = Item3.X; Item3.X = t;
			t = Item1.Z; Item1.Z = Item2.Y; Item2.Y = t;
			t = Item1.W; Item1.W = Item3.Y; Item3.Y = t;
			t = Item2.W; Item2.W = Item3.Z; Item3.Z = t;
		}

		/// <summary>
		/// The general inverse (cofactors over the determinant). A singular matrix gives
		/// <see cref="Zero"/>.
		/// </summary>
		public Mat4 GetInverse()
		{
			//m[ column * 4 + row ]
			float[] m = new float[]
			{
				Item0.X, Item0.Y, Item0.Z, Item0.W,
				Item1.X, Item1.Y, Item1.Z, Item1.W,
				Item2.X, Item2.Y, Item2.Z, Item2.W,
				Item3.X, Item3.Y, Item3.Z, Item3.W,
			};
			// inv receives the adjugate in the same column-major index order, each entry being the
			// signed 3x3 cofactor of the transposed position.
			float[] inv = new float[ 16 ];

			inv[ 0 ] = m[ 5 ] * m[ 10 ] * m[ 15 ] - m[ 5 ] * m[ 11 ] * m[ 14 ] - m[ 9 ] * m[ 6 ] * m[ 15 ] +
				m[ 9 ] * m[ 7 ] * m[ 14 ] + m[ 13 ] * m[ 6 ] * m[ 11 ] - m[ 13 ] * m[ 7 ] * m[ 10 ];
			inv[ 4 ] = -m[ 4 ] * m[ 10 ] * m[ 15 ] + m[ 4 ] * m[ 11 ] * m[ 14 ] + m[ 8 ] * m[ 6 ] * m[ 15 ] -
				m[ 8 ] * m[ 7 ] * m[ 14 ] - m[ 12 ] * m[ 6 ] * m[ 11 ] + m[ 12 ] * m[ 7 ] * m[ 10 ];
			inv[ 8 ] = m[ 4 ] * m[ 9 ] * m[ 15 ] - m[ 4 ] * m[ 11 ] * m[ 13 ] - m[ 8 ] * m[ 5 ] * m[ 15 ] +
				m[ 8 ] * m[ 7 ] * m[ 13 ] + m[ 12 ] * m[ 5 ] * m[ 11 ] - m[ 12 ] * m[ 7 ] * m[ 9 ];
			inv[ 12 ] = -m[ 4 ] * m[ 9 ] * m[ 14 ] + m[ 4 ] * m[ 10 ] * m[ 13 ] + m[ 8 ] * m[ 5 ] * m[ 14 ] -
				m[ 8 ] * m[ 6 ] * m[ 13 ] - m[ 12 ] * m[ 5 ] * m[ 10 ] + m[ 12 ] * m[ 6 ] * m[ 9 ];
			inv[ 1 ] = -m[ 1 ] * m[ 10 ] * m[ 15 ] + m[ 1 ] * m[ 11 ] * m[ 14 ] + m[ 9 ] * m[ 2 ] * m[ 15 ] -
				m[ 9 ] * m[ 3 ] * m[ 14 ] - m[ 13 ] * m[ 2 ] * m[ 11 ] + m[ 13 ] * m[ 3 ] * m[ 10 ];
			inv[ 5 ] = m[ 0 ] * m[ 10 ] * m[ 15 ] - m[ 0 ] * m[ 11 ] * m[ 14 ] - m[ 8 ] * m[ 2 ] * m[ 15 ] +
				m[ 8 ] * m[ 3 ] * m[ 14 ] + m[ 12 ] * m[ 2 ] * m[ 11 ] - m[ 12 ] * m[ 3 ] * m[ 10 ];
			inv[ 9 ] = -m[ 0 ] * m[ 9 ] * m[ 15 ] + m[ 0 ] * m[ 11 ] * m[ 13 ] + m[ 8 ] * m[ 1 ] * m[ 15 ] -
				m[ 8 ] * m[ 3 ] * m[ 13 ] - m[ 12 ] * m[ 1 ] * m[ 11 ] + m[ 12 ] * m[ 3 ] * m[ 9 ];
			inv[ 13 ] = m[ 0 ] * m[ 9 ] * m[ 14 ] - m[ 0 ] * m[ 10 ] * m[ 13 ] - m[ 8 ] * m[ 1 ] * m[ 14 ] +
				m[ 8 ] * m[ 2 ] * m[ 13 ] + m[ 12 ] * m[ 1 ] * m[ 10 ] - m[ 12 ] * m[ 2 ] * m[ 9 ];
			inv[ 2 ] = m[ 1 ] * m[ 6 ] * m[ 15 ] - m[ 1 ] * m[ 7 ] * m[ 14 ] - m[ 5 ] * m[ 2 ] * m[ 15 ] +
				m[ 5 ] * m[ 3 ] * m[ 14 ] + m[ 13 ] * m[ 2 ] * m[ 7 ] - m[ 13 ] * m[ 3 ] * m[ 6 ];
			inv[ 6 ] = -m[ 0 ] * m[ 6 ] * m[ 15 ] + m[ 0 ] * m[ 7 ] * m[ 14 ] + m[ 4 ] * m[ 2 ] * m[ 15 ] -
				m[ 4 ] * m[ 3 ] * m[ 14 ] - m[ 12 ] * m[ 2 ] * m[ 7 ] + m[ 12 ] * m[ 3 ] * m[ 6 ];
			inv[ 10 ] = m[ 0 ] * m[ 5 ] * m[ 15 ] - m[ 0 ] * m[ 7 ] * m[ 13 ] - m[ 4 ] * m[ 1 ] * m[ 15 ] +
				m[ 4 ] * m[ 3 ] * m[ 13 ] + m[ 12 ] * m[ 1 ] * m[ 7 ] - m[ 12 ] * m[ 3 ] * m[ 5 ];
			inv[ 14 ] = -m[ 0 ] * m[ 5 ] * m[ 14 ] + m[ 0 ] * m[ 6 ] * m[ 13 ] + m[ 4 ] * m[ 1 ] * m[ 14 ] -
				m[ 4 ] * m[ 2 ] * m[ 13 ] - m[ 12 ] * m[ 1 ] * m[ 6 ] + m[ 12 ] * m[ 2 ] * m[ 5 ];
			inv[ 3 ] = -m[ 1 ] * m[ 6 ] * m[ 11 ] + m[ 1 ] * m[ 7 ] * m[ 10 ] + m[ 5 ] * m[ 2 ] * m[ 11 ] -
				m[ 5 ] * m[ 3 ] * m[ 10 ] - m[ 9 ] * m[ 2 ] * m[ 7 ] + m[ 9 ] * m[ 3 ] * m[ 6 ];
			inv[ 7 ] = m[ 0 ] * m[ 6 ] * m[ 11 ] - m[ 0 ] * m[ 7 ] * m[ 10 ] - m[ 4 ] * m[ 2 ] * m[ 11 ] +
				m[ 4 ] * m[ 3 ] * m[ 10 ] + m[ 8 ] * m[ 2 ] * m[ 7 ] - m[ 8 ] * m[ 3 ] * m[ 6 ];
			inv[ 11 ] = -m[ 0 ] * m[ 5 ] * m[ 11 ] + m[ 0 ] * m[ 7 ] * m[ 9 ] + m[ 4 ] * m[ 1 ] * m[ 11 ] -
				m[ 4 ] * m[ 3 ] * m[ 9 ] - m[ 8 ] * m[ 1 ] * m[ 7 ] + m[ 8 ] * m[ 3 ] * m[ 5 ];
			inv[ 15 ] = m[ 0 ] * m[ 5 ] * m[ 10 ] - m[ 0 ] * m[ 6 ] * m[ 9 ] - m[ 4 ] * m[ 1 ] * m[ 10 ] +
				m[ 4 ] * m[ 2 ] * m[ 9 ] + m[ 8 ] * m[ 1 ] * m[ 6 ] - m[ 8 ] * m[ 2 ] * m[ 5 ];

			// Expands along the first column: m[0..3] are column 0, and inv[0], inv[4], inv[8] and
			// inv[12] are their cofactors. For Identity every product except m[0] * inv[0] = 1 * 1
			// is zero, so det = 1.
			float det = m[ 0 ] * inv[ 0 ] + m[ 1 ] * inv[ 4 ] + m[ 2 ] * inv[ 8 ] + m[ 3 ] * inv[ 12 ];
			// The test is for exact zero, so a nearly singular matrix still inverts, giving very
			// large entries.
			if( det == 0 )
				return Zero;
			float invDet = 1.0f / det;

			// Scales every adjugate column by 1/det. For a pure translation by (1, 2, 3), this
			// gives a translation by (-1, -2, -3).
			return new Mat4(
				new Vec4( inv[ 0 ], inv[ 1 ], inv[ 2 ], inv[ 3 ] ) * invDet,
				new Vec4( inv[ 4 ], inv[ 5 ], inv[ 6 ], inv[ 7 ] ) * invDet,
				new Vec4( inv[ 8 ], inv[ 9 ], inv[ 10 ], inv[ 11 ] ) * invDet,
				new Vec4( inv[ 12 ], inv[ 13 ], inv[ 14 ], inv[ 15 ] ) * invDet );
		}

		public static Vec4 operator *( Mat4 m, Vec4 v )
		{
			// Sums the columns weighted by the components of v. A w of 0 cancels Item3, so
			// directions ignore translation.
			return m.Item0 * v.X + m.Item1 * v.Y + m.Item2 * v.Z + m.Item3 * v.W;
		}

		/// <summary>
		/// Transforms a point (w = 1): the 3x3 part and then the translation.
		/// </summary>
		public static Vec3 operator *( Mat4 m, Vec3 v )
		{
			// Neither the fourth row nor any w is computed, so for a projection matrix the Vec4
			// operator is needed, followed by a divide by its w.
			return new Vec3(
				m.Item0.X * v.X + m.Item1.X * v.Y + m.Item2.X * v.Z + m.Item3.X,
				m.Item0.Y * v.X + m.Item1.Y * v.Y + m.Item2.Y * v.Z + m.Item3.Y,
				m.Item0.Z * v.X + m.Item1.Z * v.Y + m.Item2.Z * v.Z + m.Item3.Z );
		}

		public static Mat4 operator *( Mat4 m1, Mat4 m2 )
		{
			// Column k of the product is m1 applied to column k of m2.
			return new Mat4( m1 * m2.Item0, m1 * m2.Item1, m1 * m2.Item2, m1 * m2.Item3 );
		}

		public static bool operator ==( Mat4 m1, Mat4 m2 )
		{
			// Compares floats exactly, so results that differ only by rounding are unequal.
			return m1.Item0 == m2.Item0 && m1.Item1 == m2.Item1 && m1.Item2 == m2.Item2 && m1.Item3 == m2.Item3;
		}

		public static bool operator !=( Mat4 m1, Mat4 m2 )
		{
			return !( m1 == m2 );
		}

		public override bool Equals( object obj )
		{
			return obj is Mat4 && this == (Mat4)obj;
		}

		public override int GetHashCode()
		{
			// Each column's hash gets its own multiplier, so matrices whose columns are permuted
			// usually hash differently.
			return Item0.GetHashCode() ^ ( Item1.GetHashCode() * 397 ) ^ ( Item2.GetHashCode() * 7919 ) ^
				( Item3.GetHashCode() * 104729 );
		}

		public override string ToString()
		{
			return string.Format( "{0} {1} {2} {3}", Item0, Item1, Item2, Item3 );
		}
	}
}
