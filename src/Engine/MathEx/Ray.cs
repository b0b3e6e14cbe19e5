using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A ray segment: the points Origin + Direction * t for t from 0 to 1 (Direction carries the
	/// length, as in Camera.GetCameraToViewportRay).
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Ray
	{
		public Vec3 Origin;
		public Vec3 Direction;

		public Ray( Vec3 origin, Vec3 direction )
		{
			Origin = origin;
			Direction = direction;
		}

		public override string ToString()
		{
			return string.Format( "{0}; {1}", Origin, Direction );
		}
	}
}
