/*
 * Stores an axis-aligned float rectangle as four edges and answers size, center, containment and
 * overlap questions about it. The corner properties and Minimum/Maximum repack the edges as Vec2
 * values, and the Minimum/Maximum setters change two edges at once. The by-value IsContainsRect
 * overload forwards to the ref overload. Equality compares the four floats exactly.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A rectangle with Y growing downwards (Top &lt;= Bottom), laid out like the native
	/// renderer's float rectangle. <see cref="Cleared"/> (Left above Right) holds no point.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Rect
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;

		public static readonly Rect Zero = new Rect( 0, 0, 0, 0 );
		/// <summary>
		/// Every containment test against Cleared fails for any point within ±1e30, and IsCleared
		/// reports it because Left is above Right.
		/// </summary>
		public static readonly Rect Cleared = new Rect( 1e30f, 1e30f, -1e30f, -1e30f );

		public Rect( float left, float top, float right, float bottom )
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public Rect( Vec2 leftTop, Vec2 rightBottom )
		{
			Left = leftTop.X;
			Top = leftTop.Y;
			Right = rightBottom.X;
			Bottom = rightBottom.Y;
		}

		public Vec2 Minimum
		{
			get { return new Vec2( Left, Top ); }
			set { Left = value.X; Top = value.Y; }
		}

		public Vec2 Maximum
		{
			get { return new Vec2( Right, Bottom ); }
			set { Right = value.X; Bottom = value.Y; }
		}

		public Vec2 LeftTop
		{
			get { return new Vec2( Left, Top ); }
		}

		public Vec2 RightTop
		{
			get { return new Vec2( Right, Top ); }
		}

		public Vec2 LeftBottom
		{
			get { return new Vec2( Left, Bottom ); }
		}

		public Vec2 RightBottom
		{
			get { return new Vec2( Right, Bottom ); }
		}

		public Vec2 Size
		{
			get { return new Vec2( Right - Left, Bottom - Top ); }
		}

		public bool IsCleared()
		{
			// Only the horizontal edges are checked: a rectangle with Top above Bottom but Left at
			// or below Right is not reported as cleared.
			return Left > Right;
		}

		public Vec2 GetCenter()
		{
			return new Vec2( ( Left + Right ) * .5f, ( Top + Bottom ) * .5f );
		}

		public Vec2 GetSize()
		{
			return new Vec2( Right - Left, Bottom - Top );
		}

		public void GetSize( out Vec2 result )
		{
			result = new Vec2( Right - Left, Bottom - Top );
		}

		public bool IsContainsPoint( Vec2 point )
		{
			// All edges are inclusive: with Rect(0, 0, 10, 10), the point (10, 5) is inside and
			// (10.01, 5) is not.
			return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
		}

		public bool IsContainsRect( ref Rect rect )
		{
			return rect.Left >= Left && rect.Top >= Top && rect.Right <= Right && rect.Bottom <= Bottom;
		}

		public bool IsContainsRect( Rect rect )
		{
			return IsContainsRect( ref rect );
		}

		/// <summary>
		/// True when the rectangles overlap or touch.
		/// </summary>
		public bool IsIntersectsRect( ref Rect rect )
		{
			// Touching counts: Rect(0, 0, 10, 10) and Rect(10, 0, 20, 10) share the edge x = 10
			// and are reported as intersecting.
			return rect.Right >= Left && rect.Left <= Right && rect.Bottom >= Top && rect.Top <= Bottom;
		}

		/// <summary>
		/// The common part of the two rectangles. When they do not meet the result has no area
		/// (it stays an empty, not a cleared, rectangle).
		/// </summary>
		public Rect Intersect( Rect rect )
		{
			Rect result;
			result.Left = Math.Max( Left, rect.Left );
			result.Top = Math.Max( Top, rect.Top );
			// Clamping Right to at least Left keeps the width at zero or more: for (0, 0, 10, 10)
			// and (20, 0, 30, 10), Left becomes 20 and Right becomes max(20, 10) = 20. Overlapping
			// (0, 0, 10, 10) and (5, 5, 20, 20) give (5, 5, 10, 10).
			result.Right = Math.Max( result.Left, Math.Min( Right, rect.Right ) );
			result.Bottom = Math.Max( result.Top, Math.Min( Bottom, rect.Bottom ) );
			return result;
		}

		public override bool Equals( object obj )
		{
			return obj is Rect && this == (Rect)obj;
		}

		public override int GetHashCode()
		{
			return Left.GetHashCode() ^ ( Top.GetHashCode() * 397 ) ^ ( Right.GetHashCode() * 7919 ) ^
				( Bottom.GetHashCode() * 104729 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", Left, Top, Right, Bottom );
		}

		public static Rect Parse( string text )
		{
			float[] v = MathParse.Floats( text, 4, "Rect" );
			return new Rect( v[ 0 ], v[ 1 ], v[ 2 ], v[ 3 ] );
		}

		public static Rect operator +( Vec2 offset, Rect rect )
		{
			// Moves all four edges by the same offset, so the size stays unchanged.
			return new Rect( rect.Left + offset.X, rect.Top + offset.Y, rect.Right + offset.X, rect.Bottom + offset.Y );
		}

		public static bool operator ==( Rect r1, Rect r2 )
		{
			return r1.Left == r2.Left && r1.Top == r2.Top && r1.Right == r2.Right && r1.Bottom == r2.Bottom;
		}

		public static bool operator !=( Rect r1, Rect r2 )
		{
			return !( r1 == r2 );
		}
	}
}
