using System;

namespace Engine.MathEx
{
	/// <summary>
	/// 2D intersection helpers used by the GUI renderer's clipping.
	/// </summary>
	public static class MathUtils
	{
		/// <summary>
		/// Where the line through <paramref name="a1"/>, <paramref name="a2"/> meets the line through
		/// <paramref name="b1"/>, <paramref name="b2"/>: <paramref name="factor"/> is the position on
		/// the first line (0 at a1, 1 at a2). Returns false, leaving factor as it was, when the
		/// lines are parallel.
		/// </summary>
		public static bool IntersectLineLine( Vec2 a1, Vec2 a2, Vec2 b1, Vec2 b2, ref float factor )
		{
			Vec2 a = a2 - a1;
			Vec2 b = b2 - b1;
			float denominator = a.X * b.Y - a.Y * b.X;
			if( denominator == 0 )
				return false;
			Vec2 d = b1 - a1;
			factor = ( d.X * b.Y - d.Y * b.X ) / denominator;
			return true;
		}

		/// <summary>
		/// The points where the segment from <paramref name="start"/> to <paramref name="end"/>
		/// crosses the border of <paramref name="rect"/>, nearest to start first. Returns how many
		/// were found (0, 1 or 2).
		/// </summary>
		public static int IntersectRectangleLine( Rect rect, Vec2 start, Vec2 end, out Vec2 point1, out Vec2 point2 )
		{
			point1 = Vec2.Zero;
			point2 = Vec2.Zero;

			Vec2 dir = end - start;
			float t0 = 0, t1 = 1;
			if( !Clip( -dir.X, start.X - rect.Left, ref t0, ref t1 ) ||
				!Clip( dir.X, rect.Right - start.X, ref t0, ref t1 ) ||
				!Clip( -dir.Y, start.Y - rect.Top, ref t0, ref t1 ) ||
				!Clip( dir.Y, rect.Bottom - start.Y, ref t0, ref t1 ) )
				return 0;

			//the segment part inside the rectangle is [t0, t1]; its ends on the border are crossings
			bool enters = t0 > 0;
			bool leaves = t1 < 1;
			int count = 0;
			if( enters )
			{
				point1 = start + dir * t0;
				count++;
			}
			if( leaves )
			{
				Vec2 p = start + dir * t1;
				if( count == 0 )
					point1 = p;
				else
					point2 = p;
				count++;
			}
			return count;
		}

		//Liang-Barsky step for one border: p * t <= q
		static bool Clip( float p, float q, ref float t0, ref float t1 )
		{
			if( p == 0 )
				return q >= 0;
			float t = q / p;
			if( p < 0 )
			{
				if( t > t1 )
					return false;
				if( t > t0 )
					t0 = t;
			}
			else
			{
				if( t < t0 )
					return false;
				if( t < t1 )
					t1 = t;
			}
			return true;
		}
	}
}
