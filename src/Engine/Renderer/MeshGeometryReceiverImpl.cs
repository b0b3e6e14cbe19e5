/*
 * Registers a single global mesh geometry provider and answers requests by loading the named mesh
 * through MeshManager and reading geometry from it. Init must run once before use and asserts that
 * no provider is registered yet; Shutdown clears the registration.
 */
using System.Collections.Generic; using Engine.Utils;

using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using System.Diagnostics;

namespace Engine.Renderer
{
	sealed class MeshGeometryReceiverImpl : MeshGeometryReceiver
	{
		internal static new void Init()
		{
			Trace.Assert( Instance == null );
			MeshGeometryReceiverImpl instance = new MeshGeometryReceiverImpl();
			_SetInstance( instance );
		}

		internal static new void Shutdown()
		{
			_SetInstance( null );
		}

		/// <summary>
		/// Returns false without touching the lists when the mesh fails to load; otherwise it
		/// passes the caller's lists to GetSomeGeometry, asking it to skip submeshes with collision
		/// disabled when requested.
		/// </summary>
		public override bool GetData( string meshFileName, ref List<Vec3> vertices, ref List<int> indices, bool ignoreSubMeshesWithDisabledCollision )
		{
			Mesh mesh = MeshManager.Instance.Load( meshFileName );
			if( mesh == null )
				return false;
			mesh.GetSomeGeometry( ref vertices, ref indices, ignoreSubMeshesWithDisabledCollision );
			return true;
		}

		public override bool GetData( string meshFileName, out Vec3[] vertices, out int[] indices )
		{
			Mesh mesh = MeshManager.Instance.Load( meshFileName );
			if( mesh == null )
			{
				// Out parameters must be assigned on every path, so a failed load yields null
				// arrays along with false.
				vertices = null;
				indices = null;
				return false;
			}
			mesh.GetSomeGeometry( out vertices, out indices );
			return true;
		}
	}
}
