using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Utils
{
	/// <summary>
	/// Lines and shapes drawn over a camera's view for debugging, in the current Color. The renderer
	/// implements it.
	/// </summary>
	public abstract class DebugGeometry
	{
		public abstract ColorValue Color
		{
			get;
			set;
		}

		/// <summary>
		/// Replaces the default depth settings (depth test on, depth write off) until
		/// RestoreDefaultDepthSettings.
		/// </summary>
		public abstract void SetSpecialDepthSettings( bool depthTest, bool depthWrite );
		public abstract void RestoreDefaultDepthSettings();

		public abstract void AddLine( Vec3 start, Vec3 end );
		public abstract void AddArrow( Vec3 from, Vec3 to, float arrowSize, bool noLine );
		public abstract void AddBounds( Bounds bounds );
		public abstract void AddBox( Box box );
		public abstract void AddSphere( Sphere sphere, int segments );
		public abstract void AddCone( Vec3 position, Quat rotation, float length, float radius, int edgeSegments,
			int basicSegments );
		public abstract void AddCapsule( Capsule capsule, int segments );
		public abstract void AddVertexIndexBuffer( IList<Vec3> vertices, IList<int> indices, Mat4 transform,
			bool wireFrame, bool culling );

		/// <summary>
		/// Adds a sphere drawn with 32 segments per circle.
		/// </summary>
		public void AddSphere( Sphere sphere )
		{
			AddSphere( sphere, 32 );
		}
	}
}
