using System;

namespace Engine
{
	/// <summary>
	/// The range that an editor offers for a numeric property, e.g. the ends of its slider.
	/// </summary>
	[AttributeUsage( AttributeTargets.Property | AttributeTargets.Field )]
	public class EditorLimitsRangeAttribute : Attribute
	{
		double min;
		double max;

		public EditorLimitsRangeAttribute( double min, double max )
		{
			this.min = min;
			this.max = max;
		}

		public double Min
		{
			get { return min; }
		}

		public double Max
		{
			get { return max; }
		}
	}
}
