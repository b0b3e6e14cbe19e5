/*
 * Supplies mesh geometry to engine code through the MeshGeometryReceiver base: each query loads
 * the mesh by virtual path through MeshManager and copies out its vertices and indices. Initialize
 * must run before use, and Uninitialize clears the shared instance.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Engine.Renderer;

namespace OgreInterop
{
	sealed class MeshGeometryLoader : Engine.Utils.MeshGeometryReceiver
	{
		public MeshGeometryLoader()
		{
		}

		internal static void Initialize()
		{
			// Fails if an instance is already registered, so Initialize cannot run twice without
			// Uninitialize.
			Trace.Assert( Instance == null );

			MeshGeometryLoader instance = new MeshGeometryLoader();
			_SetInstance( instance );
		}

		internal static void Uninitialize()
		{
			_SetInstance( null );
		}

		public override bool GetData( string fileVirtualPath, ref List<Engine.MathEx.Vec3> vertices, ref List<int> indices, bool wasLoadingError_removeCases )
		{
			Mesh mesh = MeshManager.Instance.Load( fileVirtualPath );
			if( mesh == null )
				return false;

			mesh.GetSomeGeometry( ref vertices, ref indices, wasLoadingError_removeCases );
			return true;
		}

		public override bool GetData( string fileVirtualPath, out Engine.MathEx.Vec3[] vertices, out int[] indices )
		{
			Mesh mesh = MeshManager.Instance.Load( fileVirtualPath );
			if( mesh == null )
			{
				// Out parameters must be assigned on every path, so a failed load leaves both null
				// and returns false.
				vertices = null;
				indices = null;
				return false;
			}

			mesh.GetSomeGeometry( out vertices, out indices );
			return true;
		}
	}
}
