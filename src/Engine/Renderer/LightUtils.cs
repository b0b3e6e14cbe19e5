/*
 * Works out how far a light reaches before its attenuated intensity drops below a threshold, and
 * draws that reach as debug geometry. The threshold is read once from the renderer config and
 * cached. CalculateAttenuationRange solves the attenuation polynomial for distance, and
 * DebugRenderLightRange turns a light's far attenuation into a sphere or cone.
 */
using System;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	/// <summary>
	/// Internal class for the engine.
	/// </summary>
	[EditorBrowsable( EditorBrowsableState.Never )]
	public static class LightUtils
	{
		/// <summary>
		/// -1 means the value is not loaded yet, and any other value is returned directly.
		/// </summary>
		static float attenuationRangeLimit = -1;
		static float AttenuationRangeLimit
		{
			get
			{
				if( attenuationRangeLimit != -1 )
					return attenuationRangeLimit;
				// Setting the default first means a missing file, block or attribute leaves 0.01
				// cached.
				attenuationRangeLimit = .01f;

				TextBlock tb = TextBlockUtils.LoadFromVirtualFile( "Definitions/Renderer.config" );
				if( tb != null )
				{
					TextBlock block = tb.FindChild( "lights" );
					if( block != null )
					{
						if( block.IsAttributeExist( "attenuationRangeLimit" ) )
							attenuationRangeLimit = float.Parse( block.GetAttribute( "attenuationRangeLimit" ) );
					}
				}

				return attenuationRangeLimit;
			}
		}

		public static float CalculateAttenuationRange( ColorValue diffuseColor, ColorValue specularColor,
			float attenuationQuadric, float attenuationLinear, float attenuationConstant )
		{
			//find biggest color intensity
			float colorIntensity = 0;
			colorIntensity = Math.Max( colorIntensity, diffuseColor.Red );
			colorIntensity = Math.Max( colorIntensity, diffuseColor.Green );
			colorIntensity = Math.Max( colorIntensity, diffuseColor.Blue );
			colorIntensity = Math.Max( colorIntensity, specularColor.Red );
			colorIntensity = Math.Max( colorIntensity, specularColor.Green );
			colorIntensity = Math.Max( colorIntensity, specularColor.Blue );
			if( colorIntensity <= 0 )
				return 0;

			// Solves 1 / (constant + linear·d + quadric·d²) = rate for d. Example: intensity 1 and
			// limit 0.01 give rate 0.01, so c = constant − 100; with linear 1 and constant 1 the
			// result is d = 99.
			float rate = ( AttenuationRangeLimit / colorIntensity );

			float a = attenuationQuadric;
			float b = attenuationLinear;
			float c = attenuationConstant - ( 1f / rate );

			float discr = b * b - 4 * a * c;

			if( a != 0 )
			{
				// Example: quadric 1, linear 0, constant 1, limit 0.01 and intensity 1 give c =
				// −99, discr = 396 and roots ±9.95, so 9.95 is returned.
				float doubleSqrtD = discr != 0 ? MathFunctions.Sqrt( Math.Abs( discr ) ) : 0;
				float result1 = ( -b + doubleSqrtD ) / ( 2 * a );
				float result2 = ( -b - doubleSqrtD ) / ( 2 * a );
				float biggestResult = Math.Max( result1, result2 );
				if( biggestResult < 0 )
					biggestResult = 0;
				return biggestResult;
			}
			else if( b != 0 )
			{
				float result1 = -c / b;
				if( result1 < 0 )
					result1 = 0;
				return result1;
			}
			else
			{
				// With only a constant term, distance never changes the attenuation, so any
				// nonzero constant gives an unbounded range.
				if( attenuationConstant != 0 )
					return float.PositiveInfinity;
			}

			return 0;
		}

		public static void DebugRenderLightRange( Camera camera, RenderLight light )
		{
			if( light.Type == RenderLightType.Directional )
				return;

			float range = light.AttenuationFar;

			if( float.IsPositiveInfinity( range ) || range > 10000 )
				range = 10000;

			if( range == 0 )
				return;

			switch( light.Type )
			{
			case RenderLightType.Point:
				{
					camera.DebugGeometry.AddSphere( new Sphere( light.Position, range ) );
				}
				break;

			case RenderLightType.Spot:
				{
					Quat rotation = Quat.FromDirectionZAxisUp( light.Direction );
					Radian outerAngle = light.SpotlightOuterAngle / 2;
					// Uses half the outer angle, so the cone's slant edge equals the range.
					// Example: a 90° angle and range 10 give height and radius ≈ 7.07.
					float height = MathFunctions.Cos( outerAngle ) * range;
					float radius = MathFunctions.Sin( outerAngle ) * range;
					camera.DebugGeometry.AddCone( light.Position, rotation, height, radius, 8, 32 );
				}
				break;
			}
		}
	}
}
