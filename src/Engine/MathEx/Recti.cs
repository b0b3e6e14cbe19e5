/*
 * Stores an integer rectangle as four edges. Minimum and Maximum repack the edges as Vec2i
 * corners, and Size gives Right - Left by Bottom - Top. Equality compares the four ints exactly,
 * and the hash multiplies each edge by a different factor before combining them with XOR.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// An integer rectangle (pixels, cell indices) with Y growing downwards.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Recti
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		/// <summary>
		/// Every edge sits at the far end of the int range, and the rectangle is inverted on both
		/// axes: Left is above Right and Top is above Bottom.
		/// </summary>
		public static readonly Recti Cleared = new Recti( int.MaxValue, int.MaxValue, int.MinValue, int.MinValue );

		public Recti( int left, int top, int right, int bottom )
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public Recti( Vec2i leftTop, Vec2i rightBottom )
		{
			Left = leftTop.X;
			Top = leftTop.Y;
			Right = rightBottom.X;
			Bottom = rightBottom.Y;
		}

		public Vec2i Minimum
		{
			get { return new Vec2i( Left, Top ); }
			set { Left = value.X; Top = value.Y; }
		}

		public Vec2i Maximum
		{
			get { return new Vec2i( Right, Bottom ); }
			set { Right = value.X; Bottom = value.Y; }
		}

		public Vec2i Size
		{
			get { return new Vec2i( Right - Left, Bottom - Top ); }
		}

		public override bool Equals( object obj )
		{
			return obj is Recti && this == (Recti)obj;
		}

		public override int GetHashCode()
		{
			return Left ^ ( Top * 397 ) ^ ( Right * 7919 ) ^ ( Bottom * 104729 );
		}

		public override string ToString()
		{
			return string.Format( "{0} {1} {2} {3}", Left, Top, Right, Bottom );
		}

		public static bool operator ==( Recti r1, Recti r2 )
		{
			return r1.Left == r2.Left && r1.Top == r2.Top && r1.Right == r2.Right && r1.Bottom == r2.Bottom;
		}

		public static bool operator !=( Recti r1, Recti r2 )
		{
			return !( r1 == r2 );
		}
	}
}
