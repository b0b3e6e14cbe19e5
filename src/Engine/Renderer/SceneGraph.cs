/*
 * Keeps scene objects in a spatial index that subclasses implement through the abstract On* hooks.
 * AddObject, UpdateObject and RemoveObject check the object's state, store its bounds, center and
 * half extents in its _SceneObjectData, and then call the matching hook. Each public GetObjects
 * overload blocks nested queries with a flag, moves to a new serial number and then hands the
 * query to the subclass. Subclasses can use the mark helpers to report an object only once per
 * query. When the serial number reaches int.MaxValue it restarts at 1 and every object's mark is
 * reset to 0.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using OgreInterop;

namespace Engine.Renderer
{
	public abstract class _SceneGraph
	{
		public abstract SceneGraphTypes Type { get; }

		protected abstract void OnAddObject( _ISceneObject obj );
		protected abstract void OnRemoveObject( _ISceneObject obj );
		protected abstract void OnUpdateObject( _ISceneObject obj );

		protected abstract void OnEnumerateAllObjects( GetObjectsDelegate callback );

		protected abstract void OnGetObjects( ref Bounds bounds, _SceneObjectGroups groups, GetObjectsDelegate callback );
		protected abstract void OnGetObjects( ref Sphere sphere, _SceneObjectGroups groups, GetObjectsDelegate callback );
		protected abstract void OnGetObjects( ref Box box, _SceneObjectGroups groups, GetObjectsDelegate callback );
		protected abstract void OnGetObjects( Plane[] clipPlanes, _SceneObjectGroups groups, GetObjectsDelegate callback );
		protected abstract void OnGetObjects( ref Frustum frustum, bool accurateCheck, _SceneObjectGroups groups, GetObjectsDelegate callback );
		protected abstract bool OnGetObjects( ref Ray ray, _SceneObjectGroups groups, GetObjectsRayDelegate callback );

		public abstract Bounds GetTotalObjectsBounds();
		public abstract void UpdateAfterRendering();

		/// <summary>
		/// Static, so one value is shared by every graph instance and read or written through
		/// DynamicTree.
		/// </summary>
		static bool dynamicTree;

		/// <summary>
		/// True only while a GetObjects call is running; a second query started from inside a
		/// callback hits Log.Fatal.
		/// </summary>
		bool isGetObjectsRecursiveCall;

		//serial number for GetObjects
		int getObjectsSerialNumber = 1;

		/// <summary>
		/// Created lazily the first time the serial number wraps, then reused for every later wrap
		/// to zero all marks.
		/// </summary>
		static GetObjectsDelegate markObjectAsEnumeratedDeleg;

		/// <summary>
		/// Delegate for enumerating of scene objects.
		/// </summary>
		/// <param name="obj">Scene object.</param>
		public delegate void GetObjectsDelegate( _ISceneObject obj );

		/// <summary>
		/// Delegate for ray intersection of scene object.
		/// </summary>
		/// <param name="obj">Scene object.</param>
		/// <param name="scale">Scale object.</param>
		/// <returns>If intersection was found, will be return true.</returns>
		public delegate bool GetObjectsRayDelegate( _ISceneObject obj, float scale );

		public static bool DynamicTree
		{
			get { return dynamicTree; }
			set { dynamicTree = value; }
		}

		// //////////////////////////////////////////////////////////////////////////

		public void AddObject( _ISceneObject obj, Bounds objBounds )
		{
			// Cleared bounds are rejected before any object data is touched.
			if( objBounds.IsCleared() )
				Log.Fatal( "SceneGraph: AddObject: Invalid object bounds." );

			var data = obj._SceneData;

			if( data.IsPushed )
				Log.Fatal( "SceneGraph: AddObject: Object already added." );

			data.currentBounds = objBounds;
			// Center and half extents come from the bounds, e.g. min (0,0,0) and max (4,2,2) give
			// center (2,1,1) and halfExtents (2,1,1).
			objBounds.GetCenter( out data.center );

			data.halfExtents = objBounds.Maximum - data.center;

			// data.Bounds already returns the bounds just assigned, so a newly added object starts
			// with previous and current bounds equal.
			data.previousBounds = data.Bounds;

			// Mark 0 never matches a live serial number, which always starts at 1, so the new
			// object is not treated as already reported.
			data.getObjectsMark = 0;
			// The hook runs before isPushed is set, so IsPushed is still false inside OnAddObject.
			OnAddObject( obj );

			data.isPushed = true;
		}

		public void RemoveObject( _ISceneObject obj )
		{
			var data = obj._SceneData;

			if( !data.IsPushed )
				Log.Fatal( "SceneGraph: RemoveObject: Object is not added." );

			// The hook runs while IsPushed is still true; the flag is cleared only afterwards.
			OnRemoveObject( obj );
			data.isPushed = false;
		}

		public void UpdateObject( _ISceneObject obj, Bounds objBounds )
		{
			if( objBounds.IsCleared() )
				Log.Fatal( "SceneGraph: UpdateObject: Invalid object bounds." );

			var data = obj._SceneData;

			if( !data.IsPushed )
				Log.Fatal( "SceneGraph: RemoveObject: Object is not added." );

			// The old bounds are saved before being overwritten, so OnUpdateObject can compare the
			// old placement with the new one.
			data.previousBounds = data.Bounds;

			data.currentBounds = objBounds;
			objBounds.GetCenter( out data.center );

			data.halfExtents = objBounds.Maximum - data.center;

			OnUpdateObject( obj );
		}

		public void EnumerateAllObjects( GetObjectsDelegate callback )
		{
			OnEnumerateAllObjects( callback );
		}

		// //////////////////////////////////////////////////////////////////////////

		void NextGetObjectsSerialNumber()
		{
			// Advanced once per query, so marks written by the previous query no longer match.
			getObjectsSerialNumber++;

			// Without this reset, an object marked 1 in an earlier cycle would look already
			// reported when the counter returns to 1.
			if( getObjectsSerialNumber == int.MaxValue )
			{
				getObjectsSerialNumber = 1;

				if( markObjectAsEnumeratedDeleg == null )
				{
					markObjectAsEnumeratedDeleg = delegate( _ISceneObject obj )
					{
						obj._SceneData.getObjectsMark = 0;
					};
				}

				EnumerateAllObjects( markObjectAsEnumeratedDeleg );
			}
		}

		protected bool IsObjectsIsMarkForGetObjects( _SceneObjectData objData )
		{
			// True means the object was already passed to the callback during the current query.
			return objData.getObjectsMark == getObjectsSerialNumber;
		}

		protected void MarkObjectAsEnumeratedForGetObjects( _SceneObjectData objData )
		{
			objData.getObjectsMark = getObjectsSerialNumber;
		}

		public void GetObjects( ref Bounds bounds, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			if( isGetObjectsRecursiveCall )
				Log.Fatal( "SceneGraph: GetObjects: Trying to use during of other GetObjects() call." );

			isGetObjectsRecursiveCall = true;

			// Must come after the guard is set and before the subclass query, so every mark
			// written during this query uses the new number.
			NextGetObjectsSerialNumber();

			OnGetObjects( ref bounds, groups, callback );

			isGetObjectsRecursiveCall = false;
		}

		public void GetObjects( ref Sphere sphere, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			if( isGetObjectsRecursiveCall )
				Log.Fatal( "SceneGraph: GetObjects: Trying to use during of other GetObjects() call." );

			isGetObjectsRecursiveCall = true;

			NextGetObjectsSerialNumber();

			OnGetObjects( ref sphere, groups, callback );

			isGetObjectsRecursiveCall = false;
		}

		public void GetObjects( ref Box box, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			if( isGetObjectsRecursiveCall )
				Log.Fatal( "SceneGraph: GetObjects: Trying to use during of other GetObjects() call." );

			isGetObjectsRecursiveCall = true;

			NextGetObjectsSerialNumber();

			OnGetObjects( ref box, groups, callback );

			isGetObjectsRecursiveCall = false;
		}

		public void GetObjects( Plane[] clipPlanes, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			if( isGetObjectsRecursiveCall )
				Log.Fatal( "SceneGraph: GetObjects: Trying to use during of other GetObjects() call." );

			isGetObjectsRecursiveCall = true;

			NextGetObjectsSerialNumber();

			OnGetObjects( clipPlanes, groups, callback );

			isGetObjectsRecursiveCall = false;
		}

		public void GetObjects( ref Frustum frustum, bool accurateCheck, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			if( isGetObjectsRecursiveCall )
				Log.Fatal( "SceneGraph: GetObjects: Trying to use during of other GetObjects() call." );

			isGetObjectsRecursiveCall = true;

			NextGetObjectsSerialNumber();

			// The accurateCheck value is passed to the subclass unchanged; this base class does
			// not read it.
			OnGetObjects( ref frustum, accurateCheck, groups, callback );

			isGetObjectsRecursiveCall = false;
		}

		public bool GetObjects( ref Ray ray, _SceneObjectGroups groups, GetObjectsRayDelegate callback )
		{
			if( isGetObjectsRecursiveCall )
				Log.Fatal( "SceneGraph: GetObjects: Trying to use during of other GetObjects() call." );

			isGetObjectsRecursiveCall = true;

			NextGetObjectsSerialNumber();

			// The subclass result is kept so the guard flag can be cleared before it is returned.
			bool result = OnGetObjects( ref ray, groups, callback );

			isGetObjectsRecursiveCall = false;

			return result;
		}

		// //////////////////////////////////////////////////////////////////////////

		public virtual void RenderDebugInfo( Camera camera )
		{
			//render total bounds

			camera.DebugGeometry.Color = new ColorValue( 1, 0, 0 );
			// GetTotalObjectsBounds is called twice, once for the red box and once for the
			// expanded copy drawn in the same color.
			camera.DebugGeometry.AddBounds( GetTotalObjectsBounds() );

			//render common bounds

			var commonBounds = GetTotalObjectsBounds();
			commonBounds.Expand( .1f );
			camera.DebugGeometry.AddBounds( commonBounds );
		}

		/// <summary>
		/// The default does nothing; only subclasses that override it rebuild anything.
		/// </summary>
		public virtual void RebuildTree()
		{
		}
	}

	// /////////////////////////////////////////////////////////////////////////////////////////

	public class _SceneObjectData
	{
		internal _SceneObjectGroups groups;

		internal bool isPushed;

		//bounds before the last update
		internal Bounds previousBounds;

		//current bounds
		internal Bounds currentBounds;

		//center of the current bounds
		internal Vec3 center;

		//half size of the current bounds
		internal Vec3 halfExtents;

		//serial number of the last GetObjects call which enumerated the object
		internal int getObjectsMark;

		/// <summary>
		/// Allocated for every object at construction, unlike dpNodes and dzNodes, which start as
		/// null.
		/// </summary>
		internal List<LinkedListNode<_ISceneObject>> linkedListNodes = new List<LinkedListNode<_ISceneObject>>();

		internal Boundsi integerBounds;

		internal LinkedListNode<_ISceneObject> listNode;

		internal List<QuadtreeSceneGraph.Node> dpNodes;

		internal List<OctreeSceneGraph.Node> dzNodes;

		internal int[] nodeIndices;


		public _SceneObjectData( _SceneObjectGroups groups )
		{
			this.groups = groups;
		}

		public _SceneObjectGroups Groups
		{
			get { return groups; }
			set { groups = value; }
		}

		/// <summary>
		/// Read-only to callers; AddObject and RemoveObject are the methods that change it.
		/// </summary>
		public bool IsPushed
		{
			get { return isPushed; }
		}

		public Bounds Bounds
		{
			get { return currentBounds; }
		}
	}
}
