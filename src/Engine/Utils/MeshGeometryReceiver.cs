using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Utils
{
	/// <summary>
	/// Gives the geometry of mesh files to code outside the renderer. The renderer registers its
	/// implementation as Instance.
	/// </summary>
	public abstract class MeshGeometryReceiver
	{
		static MeshGeometryReceiver instance;

		public static MeshGeometryReceiver Instance
		{
			get { return instance; }
		}

		protected static void _SetInstance( MeshGeometryReceiver value )
		{
			instance = value;
		}

		/// <summary>
		/// Fills the lists with the vertices and triangle indices of the mesh; false when it cannot be loaded.
		/// </summary>
		public abstract bool GetData( string meshFileName, ref List<Vec3> vertices, ref List<int> indices,
			bool ignoreSubMeshesWithDisabledCollision );

		/// <summary>
		/// Returns the vertices and triangle indices of the mesh; false when it cannot be loaded.
		/// </summary>
		public abstract bool GetData( string meshFileName, out Vec3[] vertices, out int[] indices );
	}
}
