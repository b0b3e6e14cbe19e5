/*
 * Holds up to three native light pointers with a power value for each in fixed slots, so no array
 * is allocated. AddLight fills slots 0, 1 and 2 in order and raises LightCount, Clear resets the
 * count, and GetLight reads a slot by index.
 */
using System;

namespace Engine.Renderer
{
	public struct _IrradianceVolumeCellLightsInfo
	{
		int lightCount;

		IntPtr lights0;
		IntPtr lights1;
		IntPtr lights2;

		float lightPower0;
		float lightPower1;
		float lightPower2;

		public int LightCount
		{
			get { return lightCount; }
		}

		public void Clear()
		{
			lightCount = 0;
		}

		public IntPtr GetLight( int index )
		{
			if( index == 0 )
				return lights0;
			else if( index == 1 )
				return lights1;
			else if( index == 2 )
				return lights2;
			// Any index other than 0, 1 or 2, including negative ones, returns IntPtr.Zero.
			return IntPtr.Zero;
		}

		public void AddLight( IntPtr light, float power )
		{
			if( lightCount == 0 )
			{
				lights0 = light;
				lightPower0 = power;
				lightCount++;
			}
			else if( lightCount == 1 )
			{
				lights1 = light;
				lightPower1 = power;
				lightCount++;
			}
			else
			{
				lights2 = light;
				lightPower2 = power;
				lightCount++;
			}

		}
	}

}
