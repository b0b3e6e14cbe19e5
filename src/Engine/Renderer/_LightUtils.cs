/*
 * Draws debug wireframes of the attenuation ranges of point and spot lights into the camera's
 * debug geometry. DebugRenderLight chooses which radii to draw and in which color.
 * RenderLightWireframe draws a sphere for a point light, or arcs and a rim circle for a spot
 * light.
 */
using System;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.Renderer
{
	public static class _LightUtils
	{
		// //////////////////////////////////////////////////////////////////////////

		public static void DebugRenderLight( Camera camera, RenderLight light, ColorValue nearColor, ColorValue farColor )
		{
			if( light.Type == RenderLightType.Point || light.Type == RenderLightType.Spot )
			{
				float near = light.AttenuationNear;
				float far = light.AttenuationFar;

				// The near shape is drawn only if near is nonzero and at least 0.1 below far, e.g.
				// near 5 and far 5.05 draw only the far shape.
				if( near != 0 && near < far - .1f )
				{
					camera.DebugGeometry.Color = nearColor;
					RenderLightWireframe( camera, light, near, false );
				}

				if( far != 0 )
				{
					camera.DebugGeometry.Color = farColor;
					// Only the far shape passes true, so the straight edge lines of a spot cone
					// are drawn at the far radius alone.
					RenderLightWireframe( camera, light, far, true );
				}
			}
		}

		// //////////////////////////////////////////////////////////////////////////

		static void RenderLightWireframe( Camera camera, RenderLight light, float radius, bool extendAnglesForSpotlight )
		{
			if( light.Type == RenderLightType.Point )
			{
				camera.DebugGeometry.AddSphere( new Sphere( light.Position, radius ), 64 );
			}
			else if( light.Type == RenderLightType.Spot )
			{
				Mat3 directionMat = Quat.FromDirectionZAxisUp( light.Direction ).ToMat3();

				// Rotating by half the outer angle turns the local X axis onto the edge of the
				// cone.
				Mat3 extendAngleMat = Mat3.FromRotateByY( light.SpotlightOuterAngle * .5f );

				{
					Radian lastXAngle;

					const float staticDelta = (float)( Math.PI / 4 );
					// Steps of π/4 up to just under 1.875π give eight meridians, at 0, π/4, … up
					// to 7π/4, so 2π is never repeated.
					for( lastXAngle = 0; lastXAngle < Radian.Pi * 1.875f + (Radian)1.0E-05; lastXAngle += staticDelta )
					{
						Mat3 directionMat2;

						directionMat2 = directionMat * Mat3.FromRotateByX( (Radian)lastXAngle );

						if( extendAnglesForSpotlight )
						{
							Mat3 mat = directionMat2 * extendAngleMat;

							Vec3 point = light.Position + mat * new Vec3( radius, 0, 0 );

							camera.DebugGeometry.AddLine( light.Position, point );
						}

						Vec3 ptLast = Vec3.Zero;

						Radian a;
						// Steps are π/32; the extra 3π/64 lets the loop reach the half angle
						// despite float rounding, and a1 clamps any overshoot so each arc ends on
						// the cone edge.
						for( a = 0; a < light.SpotlightOuterAngle * .5f + (Radian)( 1.57079637050629 * 3 / 32 ); a += (Radian)( 1.57079637050629 / 16 ) )
						{
							Radian a1 = a;

							if( a1 > light.SpotlightOuterAngle * .5f )
								a1 = (Radian)( light.SpotlightOuterAngle * .5f );

							Mat3 mat2 = directionMat2 * Mat3.FromRotateByY( a1 );

							Vec3 pt = light.Position + mat2 * new Vec3( radius, 0, 0 );

							// The first point only seeds ptLast, because ptLast starts at zero
							// rather than at a point on the arc.
							if( a != 0 )
							{
								camera.DebugGeometry.AddLine( ptLast, pt );
							}

							ptLast = pt;
						}
					}
				}

				{
					Vec3 ptLast = Vec3.Zero;

					Radian staticDelta = (Radian)( 1.57079637050629 / 16 );
					Radian a;
					// The limit of 2π plus π/64 includes a = 2π, so 65 points join into 64
					// segments and the rim circle closes.
					for( a = 0; a < Radian.Pi * 2 + ( new Radian( 1.57079637050629 / 32 ) ); a += staticDelta )
					{
						Mat3 mat1 = directionMat * Mat3.FromRotateByX( a );
						Mat3 mat2 = mat1 * Mat3.FromRotateByY( light.SpotlightOuterAngle * .5f );

						Vec3 pt = light.Position + mat2 * new Vec3( radius, 0, 0 );

						if( a != 0 )
						{
							camera.DebugGeometry.AddLine( ptLast, pt );
						}

						ptLast = pt;
					}
				}
			}
		}
	}
}
