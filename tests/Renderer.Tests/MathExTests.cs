/*
 * Checks the engine's math types against cases worked out by hand: quaternion and matrix
 * rotations, affine transforms and their inverses, plane, ray, sphere, box and frustum tests
 * against axis-aligned bounds, and 2D rectangle clipping and line crossings. AssertVec compares
 * vectors within epsilon, and RotationZ builds the turns most cases use. Each expected value
 * follows from the inputs by hand, so a changed axis convention, multiplication order or boundary
 * rule shows up here.
 */
using System;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	public class MathExTests
	{
		/// <summary>
		/// Tolerance shared by AssertVec and the quaternion Dot check below.
		/// </summary>
		const float epsilon = 1e-4f;

		static void AssertVec( Vec3 expected, Vec3 actual )
		{
			Assert.True( expected.Equals( actual, epsilon ), string.Format( "expected {0}, got {1}", expected, actual ) );
		}

		static Quat RotationZ( float angle )
		{
			// Builds the unit quaternion (x, y, z, w) for a turn of angle about Z from the sin and
			// cos of half the angle, so HalfPI gives (0, 0, 0.7071, 0.7071).
			return new Quat( 0, 0, (float)Math.Sin( angle / 2 ), (float)Math.Cos( angle / 2 ) );
		}

		[Fact]
		public void QuaternionRotatesVectors()
		{
			Quat z90 = RotationZ( MathFunctions.HalfPI );
			Quat x90 = new Quat( (float)Math.Sin( Math.PI / 4 ), 0, 0, (float)Math.Cos( Math.PI / 4 ) );

			// z90 turns X to Y; with the vector on the left, the next line expects the same turn.
			AssertVec( Vec3.YAxis, z90 * Vec3.XAxis );
			AssertVec( Vec3.YAxis, Vec3.XAxis * z90 );
			//q1 * q2 turns by q2 first
			AssertVec( Vec3.ZAxis, ( x90 * z90 ) * Vec3.XAxis );
			// With the order swapped, x90 leaves X alone and z90 then turns it to Y; in the line
			// above, z90 turned X to Y and x90 then turned Y to Z.
			AssertVec( Vec3.YAxis, ( z90 * x90 ) * Vec3.XAxis );
			AssertVec( Vec3.XAxis, z90.GetInverse() * Vec3.YAxis );

			//the matrix form turns the same way and converts back
			Quat q = new Quat( .1f, -.5f, .3f, .8f );
			q.Normalize();
			Vec3 v = new Vec3( 1, 2, 3 );
			AssertVec( q * v, q.ToMat3() * v );
			// q and -q stand for the same rotation, so the round trip through a matrix may flip
			// the sign; comparing the absolute dot product with 1 accepts either sign.
			Assert.True( Math.Abs( Quat.Dot( q, q.ToMat3().ToQuat() ) ) > 1 - epsilon );
			AssertVec( x90 * v, Mat3.FromRotateByX( MathFunctions.HalfPI ) * v );
			// A quarter turn of (1, 2, 3) about Y gives x' = z = 3 and z' = -x = -1, with Y
			// unchanged.
			AssertVec( new Vec3( 3, 2, -1 ), Mat3.FromRotateByY( MathFunctions.HalfPI ) * v );

			//Camera.Rotation: the native camera looks along -Z with Y up, ours along X with Z up
			Quat cameraFix = new Quat( -.5f, .5f, .5f, .5f );
			AssertVec( new Vec3( 0, 0, -1 ), cameraFix * Vec3.XAxis );
			AssertVec( Vec3.YAxis, cameraFix * Vec3.ZAxis );

			//X turns to the direction, Y stays horizontal, Z keeps up
			Vec3 direction = new Vec3( 1, 1, 1 ).GetNormalize();
			Quat look = Quat.FromDirectionZAxisUp( direction );
			AssertVec( direction, look * Vec3.XAxis );
			// xUnit rounds both sides to four decimals, so the turned Y axis must stay within
			// about 5e-5 of horizontal.
			Assert.Equal( 0, ( look * Vec3.YAxis ).Z, 4 );
			Assert.True( ( look * Vec3.ZAxis ).Z > 0 );

			// Halfway from identity to z90 is a 45 degree turn about Z, which takes X to (1, 1, 0)
			// / sqrt 2.
			AssertVec( new Vec3( 1, 1, 0 ).GetNormalize(), Quat.Slerp( Quat.Identity, z90, .5f ) * Vec3.XAxis );
		}

		[Fact]
		public void MatrixTransformAndInverse()
		{
			// Scale by 2 first, then a quarter turn about Z: X becomes (2, 0, 0), then (0, 2, 0);
			// the translation of 10 then gives (10, 2, 0).
			Mat3 rotation = RotationZ( MathFunctions.HalfPI ).ToMat3() * Mat3.FromScale( new Vec3( 2, 2, 2 ) );
			Mat4 transform = new Mat4( rotation, new Vec3( 10, 0, 0 ) );

			//rotate and scale first, then move
			AssertVec( new Vec3( 10, 2, 0 ), transform * Vec3.XAxis );
			// Building the transform as translate times the rotation's Mat4 gives the same point,
			// so the constructor matches T * R with the vector multiplied on the right.
			AssertVec( new Vec3( 10, 2, 0 ), ( Mat4.FromTranslate( new Vec3( 10, 0, 0 ) ) * rotation.ToMat4() ) * Vec3.XAxis );
			AssertVec( Vec3.XAxis, transform.GetInverse() * new Vec3( 10, 2, 0 ) );

			Mat4 product = transform.GetInverse() * transform;
			// Item0 to Item3 are taken as columns; inverse times transform must be the identity,
			// so column n has 1 only in its nth place.
			Vec4[] columns = { product.Item0, product.Item1, product.Item2, product.Item3 };
			for( int n = 0; n < 4; n++ )
			{
				// Precision 4 rounds both sides, which leaves room for the float error of the
				// inverse.
				Assert.Equal( n == 0 ? 1 : 0, columns[ n ].X, 4 );
				Assert.Equal( n == 1 ? 1 : 0, columns[ n ].Y, 4 );
				Assert.Equal( n == 2 ? 1 : 0, columns[ n ].Z, 4 );
				Assert.Equal( n == 3 ? 1 : 0, columns[ n ].W, 4 );
			}

			//the native renderer stores rows: after the transpose the translation ends each row
			Mat4 native = transform;
			native.Transpose();
			// Transposing moves the translation (10, 0, 0) out of Item3 into the W of each row, so
			// row 0 ends in 10. Item3 becomes the former bottom row (0, 0, 0, 1), so its X is 0.
			Assert.Equal( 10, native.Item0.W );
			Assert.Equal( 0, native.Item3.X );

			// A zero Y scale makes the matrix singular, and GetInverse is expected to return
			// Mat4.Zero for it.
			Assert.Equal( Mat4.Zero, new Mat4( Mat3.FromScale( new Vec3( 1, 0, 1 ) ), Vec3.Zero ).GetInverse() );
		}

		[Fact]
		public void PlaneRayBoundsSphereBoxIntersections()
		{
			Plane plane = Plane.FromPointAndNormal( new Vec3( 0, 0, 5 ), Vec3.ZAxis );
			Vec3 halfSize = new Vec3( 1, 1, 1 );
			Vec3 above = new Vec3( 3, 3, 6.5f ), crossing = new Vec3( 0, 0, 5.5f ), below = new Vec3( 0, 0, 3.9f );
			// Box centres with half size 1 against the plane z = 5: 6.5 spans 5.5 to 7.5 (all
			// above), 5.5 spans 4.5 to 6.5 (across) and 3.9 spans 2.9 to 4.9 (all below).
			Assert.Equal( Plane.Side.Positive, plane.GetSide( ref above, ref halfSize ) );
			Assert.Equal( Plane.Side.Both, plane.GetSide( ref crossing, ref halfSize ) );
			Assert.Equal( Plane.Side.Negative, plane.GetSide( ref below, ref halfSize ) );
			// The unit bounds reach only z = 1, all below z = 5.
			Assert.Equal( Plane.Side.Negative, new Bounds( -1, -1, -1, 1, 1, 1 ).GetPlaneSide( plane ) );

			//rays are segments: Origin + Direction * t, t in [0, 1]
			Bounds box = new Bounds( -1, -1, -1, 1, 1, 1 );
			float scale;
			Ray hit = new Ray( new Vec3( -5, 0, 0 ), new Vec3( 10, 0, 0 ) );
			Assert.True( box.RayIntersection( ref hit, out scale ) );
			// The face at x = -1 is 4 units from the origin along a direction of length 10, so
			// scale is 4 / 10 = 0.4, a fraction of the segment and not a distance.
			Assert.Equal( .4f, scale, 5 );
			Ray tooShort = new Ray( new Vec3( -5, 0, 0 ), new Vec3( 3, 0, 0 ) );
			// This segment stops at x = -2, short of the face at -1.
			Assert.False( box.RayIntersection( ref tooShort ) );
			Ray pointingAway = new Ray( new Vec3( -5, 0, 0 ), new Vec3( -10, 0, 0 ) );
			Assert.False( box.RayIntersection( ref pointingAway ) );
			Ray parallelBeside = new Ray( new Vec3( -5, 2, 0 ), new Vec3( 10, 0, 0 ) );
			// Parallel to X at y = 2, outside the box's y range of -1 to 1.
			Assert.False( box.RayIntersection( ref parallelBeside ) );
			Ray fromInside = new Ray( Vec3.Zero, new Vec3( 10, 0, 0 ) );
			Assert.True( box.RayIntersection( ref fromInside, out scale ) );
			// An origin already inside the box hits at scale 0, not at the far face.
			Assert.Equal( 0, scale );

			Bounds touching = new Bounds( 1, 1, 1, 2, 2, 2 );
			Bounds apart = new Bounds( 1.1f, -1, -1, 2, 1, 1 );
			Bounds inner = new Bounds( -.5f, -.5f, -.5f, .5f, .5f, 1 );
			// Sharing only the corner (1, 1, 1) counts as intersecting, so the test is inclusive;
			// at 1.1 the gap is 0.1.
			Assert.True( box.IsIntersectsBounds( ref touching ) );
			Assert.False( box.IsIntersectsBounds( ref apart ) );
			// inner reaches z = 1, the box's own maximum, and is still contained, so containment
			// is inclusive too.
			Assert.True( box.IsContainsBounds( ref inner ) );
			Assert.False( box.IsContainsBounds( ref touching ) );

			//near the corner the box of the sphere overlaps, the sphere itself does not
			Assert.False( new Sphere( new Vec3( 2, 2, 0 ), 1.3f ).IsIntersectsBounds( ref box ) );
			// The point of the box nearest (2, 2, 0) is (1, 1, 0), sqrt 2 ≈ 1.414 away, so a
			// radius of 1.3 misses and 1.5 reaches it.
			Assert.True( new Sphere( new Vec3( 2, 2, 0 ), 1.5f ).IsIntersectsBounds( ref box ) );

			//a box turned 45 degrees: a diamond |x - 3| + |y| <= sqrt( 2 ) in the XY plane
			Box diamond = new Box( new Vec3( 3, 0, 0 ), new Vec3( 1, 1, 1 ), RotationZ( MathFunctions.PI / 4 ).ToMat3() );
			Bounds overlapsCorner = new Bounds( -1, -1, -1, 1.7f, 1, 1 );
			Bounds besideCorner = new Bounds( -1, 1.2f, -1, 2.2f, 3, 1 );
			Bounds small = new Bounds( 2.8f, -.2f, -.5f, 3.2f, .2f, .5f );
			// overlapsCorner reaches x = 1.7, past the vertex at 1.586.
			Assert.True( diamond.IsIntersectsBounds( ref overlapsCorner ) );
			// besideCorner lies inside the diamond's axis-aligned box (x from 1.586, y up to
			// 1.414), but at y = 1.2 the diamond spans only x 2.786 to 3.214 and the bounds stop
			// at 2.2; a test on the bounding box alone would report a hit here.
			Assert.False( diamond.IsIntersectsBounds( ref besideCorner ) );
			// Every corner of small has |x - 3| + |y| = 0.4 and |z| ≤ 0.5, inside the half
			// extents.
			Assert.True( diamond.IsContainsBounds( ref small ) );
			Assert.False( diamond.IsContainsBounds( ref overlapsCorner ) );
		}

		[Fact]
		public void FrustumContainment()
		{
			//90 degree perspective frustum along Y: inside means 1 <= y <= 10, |x| <= y, |z| <= y
			Frustum frustum = new Frustum( ProjectionTypes.Perspective, Vec3.Zero, Quat.FromDirectionZAxisUp( Vec3.YAxis ),
				1, 10, 10, 10 );
			Assert.True( frustum.IsIntersects( new Vec3( 0, 5, 0 ) ) );
			// At y = 5 the side planes are at |x| = 5 and |z| = 5, so 4.9 on both is inside and
			// 5.1 on either is outside.
			Assert.True( frustum.IsIntersects( new Vec3( 4.9f, 5, -4.9f ) ) );
			Assert.False( frustum.IsIntersects( new Vec3( 5.1f, 5, 0 ) ) );
			Assert.False( frustum.IsIntersects( new Vec3( 0, 5, 5.1f ) ) );
			// 0.5 is in front of the near plane at 1 and 10.5 beyond the far plane at 10; y = -5
			// is behind the apex.
			Assert.False( frustum.IsIntersects( new Vec3( 0, .5f, 0 ) ) );
			Assert.False( frustum.IsIntersects( new Vec3( 0, 10.5f, 0 ) ) );
			Assert.False( frustum.IsIntersects( new Vec3( 0, -5, 0 ) ) );

			Bounds inside = new Bounds( -1, 4, -1, 1, 6, 1 );
			Bounds behind = new Bounds( -1, -6, -1, 1, -4, 1 );
			//beyond the far corner: crosses the far and two side planes but misses the frustum
			Bounds beyondCorner = new Bounds( 10.5f, 9, 10.5f, 12, 12, 12 );
			Assert.True( frustum.IsIntersects( ref inside ) );
			Assert.True( frustum.IsIntersectsFast( ref inside ) );
			Assert.False( frustum.IsIntersects( ref behind ) );
			Assert.False( frustum.IsIntersectsFast( ref behind ) );
			// The fast check still accepts beyondCorner, but the exact check rejects it: inside
			// needs x ≤ y ≤ 10, and the box has x ≥ 10.5.
			Assert.True( frustum.IsIntersectsFast( ref beyondCorner ) );
			Assert.False( frustum.IsIntersects( ref beyondCorner ) );

			//orthographic: the same extents from near to far
			Frustum ortho = new Frustum( ProjectionTypes.Orthographic, Vec3.Zero, Quat.Identity, 0, 10, 2, 1 );
			// These points put the sides between 1.9 and 2.1 in Y and between 0.9 and 1.1 in Z;
			// (5, 0, 1.1) lies five units along the view, where a perspective frustum would have
			// widened, and is still outside.
			Assert.True( ortho.IsIntersects( new Vec3( .5f, 1.9f, .9f ) ) );
			Assert.False( ortho.IsIntersects( new Vec3( .5f, 2.1f, 0 ) ) );
			Assert.False( ortho.IsIntersects( new Vec3( 5, 0, 1.1f ) ) );
		}

		[Fact]
		public void RectIntersection()
		{
			Rect rect = new Rect( 0, 0, 10, 10 );
			// The four values are the minimum corner, then the maximum corner; the overlap with
			// (5, 2, 15, 8) is cut on the right at 10.
			Assert.Equal( new Rect( 5, 2, 10, 8 ), rect.Intersect( new Rect( 5, 2, 15, 8 ) ) );

			//disjoint rectangles give an empty clip, not a cleared (= no clip) one
			Rect none = rect.Intersect( new Rect( 20, 20, 30, 30 ) );
			Assert.False( none.IsCleared() );
			// It has zero size and still meets nothing, as (1, 1, 2, 2) shows below.
			Assert.Equal( Vec2.Zero, none.Size );
			Rect elsewhere = new Rect( 1, 1, 2, 2 );
			Assert.False( none.IsIntersectsRect( ref elsewhere ) );
			Assert.True( Rect.Cleared.IsCleared() );

			Rect touching = new Rect( 10, 10, 11, 11 );
			Rect apart = new Rect( 10.5f, 0, 11, 10 );
			// Touching at the corner (10, 10) counts as intersecting; apart starts 0.5 to the
			// right.
			Assert.True( rect.IsIntersectsRect( ref touching ) );
			Assert.False( rect.IsIntersectsRect( ref apart ) );
			Assert.True( rect.IsContainsRect( new Rect( 0, 0, 10, 5 ) ) );
			// touching reaches past the right and bottom edges to 11, so it is not contained.
			Assert.False( rect.IsContainsRect( touching ) );

			//a line through the rectangle crosses its border twice, nearest to the start first
			Vec2 p1, p2;
			// The line y = 5 from x = -5 to 15 enters at x = 0 and leaves at x = 10; p1 is the
			// crossing nearer the start.
			Assert.Equal( 2, MathUtils.IntersectRectangleLine( rect, new Vec2( -5, 5 ), new Vec2( 15, 5 ), out p1, out p2 ) );
			Assert.Equal( new Vec2( 0, 5 ), p1 );
			Assert.Equal( new Vec2( 10, 5 ), p2 );
			// Starting inside at (5, 5) and heading toward y = -5, the segment crosses only the
			// edge y = 0.
			Assert.Equal( 1, MathUtils.IntersectRectangleLine( rect, new Vec2( 5, 5 ), new Vec2( 5, -5 ), out p1, out p2 ) );
			Assert.Equal( new Vec2( 5, 0 ), p1 );
			// Both ends are inside, so there is no border crossing; the next segment runs along y
			// = -1, wholly outside.
			Assert.Equal( 0, MathUtils.IntersectRectangleLine( rect, new Vec2( 1, 1 ), new Vec2( 2, 2 ), out p1, out p2 ) );
			Assert.Equal( 0, MathUtils.IntersectRectangleLine( rect, new Vec2( -5, -1 ), new Vec2( 15, -1 ), out p1, out p2 ) );

			float factor = 0;
			// factor is measured along the first segment: x = 10 is half of 0 to 20, so 0.5. Along
			// the second segment the crossing would be at 1005 / 2000, which fails the check.
			MathUtils.IntersectLineLine( new Vec2( 0, 5 ), new Vec2( 20, 5 ), new Vec2( 10, -1000 ), new Vec2( 10, 1000 ), ref factor );
			Assert.Equal( .5f, factor, 5 );
		}
	}
}
