using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// An integer axis-aligned box (index ranges of scene graph cells).
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Boundsi
	{
		public Vec3i Minimum;
		public Vec3i Maximum;

		public static readonly Boundsi Cleared = new Boundsi( new Vec3i( int.MaxValue, int.MaxValue, int.MaxValue ),
			new Vec3i( int.MinValue, int.MinValue, int.MinValue ) );

		public Boundsi( Vec3i minimum, Vec3i maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public Boundsi( int minX, int minY, int minZ, int maxX, int maxY, int maxZ )
		{
			Minimum = new Vec3i( minX, minY, minZ );
			Maximum = new Vec3i( maxX, maxY, maxZ );
		}

		public Vec3i GetSize()
		{
			return Maximum - Minimum;
		}

		public override bool Equals( object obj )
		{
			return obj is Boundsi && this == (Boundsi)obj;
		}

		public override int GetHashCode()
		{
			return Minimum.GetHashCode() ^ ( Maximum.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return string.Format( "{0} {1}", Minimum, Maximum );
		}

		public static bool operator ==( Boundsi b1, Boundsi b2 )
		{
			return b1.Minimum == b2.Minimum && b1.Maximum == b2.Maximum;
		}

		public static bool operator !=( Boundsi b1, Boundsi b2 )
		{
			return !( b1 == b2 );
		}
	}
}
