/*
 * Keeps scene objects in one flat set and answers every spatial query by scanning the whole set.
 * Each query skips objects the base class has already marked and marks the rest, filters by group
 * mask and shape, and collects hits in a pooled list. Only then does it call the callback, and
 * only for objects whose isPushed is set. Add, remove and update only set a dirty flag; the total
 * bounds are recomputed lazily in GetTotalObjectsBounds.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Utils;
using Engine.Renderer;

namespace OgreInterop2
{
	class SimpleSceneGraph : _SceneGraph
	{
		Set<_ISceneObject> allObjects = new Set<_ISceneObject>();
		/// <summary>
		/// The lists come from pools: each query takes one with Alloc and returns it with Free
		/// before it exits.
		/// </summary>
		ListAllocator<_ISceneObject> tempList1 = new ListAllocator<_ISceneObject>();
		ListAllocator<ObjectRayItem> tempList2 = new ListAllocator<ObjectRayItem>();

		//input:
		bool allObjectsChanged;
		//cached output:
		Bounds totalBounds;

		public SimpleSceneGraph()
		{
		}

		public override SceneGraphTypes Type
		{
			get { return SceneGraphTypes.Simple; }
		}

		protected override void OnAddObject( _ISceneObject obj )
		{
			allObjects.Add( obj );
			allObjectsChanged = true;
		}

		protected override void OnRemoveObject( _ISceneObject obj )
		{
			allObjects.Remove( obj );
			allObjectsChanged = true;
		}

		/// <summary>
		/// The object stays in the set; only the cached total bounds become stale, because its
		/// bounds may have moved.
		/// </summary>
		protected override void OnUpdateObject( _ISceneObject obj )
		{
			allObjectsChanged = true;
		}

		protected override void OnEnumerateAllObjects( GetObjectsDelegate callback )
		{
			foreach( var obj in allObjects )
				callback( obj );
		}

		protected override void OnGetObjects( ref Bounds bounds, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			var list = tempList1.Alloc();

			foreach( var obj in allObjects )
			{
				//check not checked already
				var objData = obj._SceneData;

				// Objects the base class has already marked are skipped, and every object visited
				// here is marked.
				if( IsObjectsIsMarkForGetObjects( objData ) )
					continue;
				MarkObjectAsEnumeratedForGetObjects( objData );

				//check group mask
				if( ( groups & objData.groups ) == 0 )
					continue;

				//check bounds
				if( !bounds.IsIntersectsBounds( ref objData.currentBounds ) )
					continue;

				// To reach this point an object needs a shared group bit and intersecting bounds;
				// for example, groups 0b0101 against object groups 0b0010 gives 0, so that object
				// is skipped.
				list.Add( obj );
			}

			// The callback runs only after the scan of allObjects has finished, and objects whose
			// isPushed is false are left out even if they matched.
			foreach( var obj in list )
			{
				var objData = obj._SceneData;
				if( !objData.isPushed )
					continue;

				callback( obj );
			}

			tempList1.Free( list );
		}

		protected override void OnGetObjects( ref Sphere sphere, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			// A ref parameter cannot be captured by an anonymous method, so the lambda uses a
			// local copy of the sphere.
			var sphereCopy = sphere;
			Bounds bounds;
			// The sphere's bounding box does the coarse filtering in the bounds overload; the
			// lambda then runs the exact sphere test against each hit.
			sphere.ToBounds( out bounds );
			OnGetObjects( ref bounds, groups, delegate ( _ISceneObject obj )
			{
				if( sphereCopy.IsIntersectsBounds( ref obj._SceneData.currentBounds ) )
					callback( obj );
			} );
		}

		protected override void OnGetObjects( ref Box box, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			var list = tempList1.Alloc();

			foreach( var obj in allObjects )
			{
				//check not checked already
				var objData = obj._SceneData;

				if( IsObjectsIsMarkForGetObjects( objData ) )
					continue;
				MarkObjectAsEnumeratedForGetObjects( objData );

				//check group mask
				if( ( groups & objData.groups ) == 0 )
					continue;

				//check bounds
				if( !box.IsIntersectsBounds( ref objData.currentBounds ) )
					continue;

				list.Add( obj );
			}

			foreach( var obj in list )
			{
				var objData = obj._SceneData;
				if( !objData.isPushed )
					continue;

				callback( obj );
			}

			tempList1.Free( list );
		}

		protected override void OnGetObjects( Plane[] planes, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			var list = tempList1.Alloc();

			foreach( var obj in allObjects )
			{
				//check not checked already
				var objData = obj._SceneData;

				if( IsObjectsIsMarkForGetObjects( objData ) )
					continue;
				MarkObjectAsEnumeratedForGetObjects( objData );

				//check group mask
				if( ( groups & objData.groups ) == 0 )
					continue;

				//check bounds
				var visible = true;
				// An object is rejected as soon as its bounds lie wholly on the negative side of
				// any plane; with an empty array every object that passes the group check is kept.
				foreach( var p in planes )
				{
					if( objData.currentBounds.GetPlaneSide( p ) == Plane.Side.Negative )
					{
						visible = false;
						break;
					}
				}
				if( !visible )
					continue;

				list.Add( obj );
			}

			foreach( var obj in list )
			{
				var objData = obj._SceneData;
				if( !objData.isPushed )
					continue;

				callback( obj );
			}

			tempList1.Free( list );
		}

		protected override void OnGetObjects( ref Frustum frustum, bool precise, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			var list = tempList1.Alloc();

			foreach( var obj in allObjects )
			{
				//check not checked already
				var objData = obj._SceneData;

				if( IsObjectsIsMarkForGetObjects( objData ) )
					continue;
				MarkObjectAsEnumeratedForGetObjects( objData );

				//check group mask
				if( ( groups & objData.groups ) == 0 )
					continue;

				//check bounds
				if( !precise )
				{
					// The precise flag selects between IsIntersects and the cheaper
					// IsIntersectsFast test.
					if( !frustum.IsIntersectsFast( ref objData.currentBounds ) )
						continue;
				}
				else
				{
					if( !frustum.IsIntersects( ref objData.currentBounds ) )
						continue;
				}

				list.Add( obj );
			}

			foreach( var obj in list )
			{
				var objData = obj._SceneData;
				if( !objData.isPushed )
					continue;

				callback( obj );
			}

			tempList1.Free( list );
		}

		struct ObjectRayItem
		{
			public _ISceneObject obj;
			public float scale;
		}

		protected override bool OnGetObjects( ref Ray ray, _SceneObjectGroups groups, GetObjectsRayDelegate callback )
		{
			var list = tempList2.Alloc();

			foreach( var obj in allObjects )
			{
				//check not checked already
				var objData = obj._SceneData;

				if( IsObjectsIsMarkForGetObjects( objData ) )
					continue;
				MarkObjectAsEnumeratedForGetObjects( objData );

				//check group mask
				if( ( groups & objData.groups ) == 0 )
					continue;

				//check bounds
				float scale;
				// The scale is the distance along the ray at which it meets the object's bounds,
				// and it is later used as the sort key.
				if( objData.currentBounds.RayIntersection( ray, out scale ) )
				{
					var item = new ObjectRayItem();
					item.obj = obj;
					item.scale = scale;
					list.Add( item );
				}
			}

			//sort. need stable sort.
			ListUtils.SelectionSort( list, delegate ( ObjectRayItem item1, ObjectRayItem item2 )
			{
				// Only the sign of the difference decides the order, so hits are sorted nearest
				// first; for example, scales 0.7 and 0.2 give +0.5, so the item at 0.2 comes
				// first.
				var scale = item1.scale - item2.scale;
				if( scale < 0 )
					return -1;
				else if( scale > 0 )
					return 1;
				return 0;
			} );

			//output
			bool ret = true;
			foreach( var item in list )
			{
				if( item.obj._SceneData.isPushed )
				{
					// A false return from the callback stops the output and makes the method
					// return false; otherwise it returns true, even when nothing was hit.
					if( !callback( item.obj, item.scale ) )
					{
						ret = false;
						break;
					}
				}
			}

			tempList2.Free( list );
			return ret;
		}

		public override Bounds GetTotalObjectsBounds()
		{
			//update after changed
			if( allObjectsChanged )
			{
				// The bounds are rebuilt only when an add, remove or update has happened since the
				// last call; an empty scene gives a point bounds at Vec3.Zero instead of cleared
				// bounds.
				totalBounds = Bounds.Cleared;
				foreach( var obj in allObjects )
					totalBounds.Add( obj._SceneData.currentBounds );

				//zero bounds if not exists
				if( totalBounds.IsCleared() )
					totalBounds = new Bounds( Vec3.Zero );

				allObjectsChanged = false;
			}

			return totalBounds;
		}

		/// <summary>
		/// There is no per-frame state to update after rendering.
		/// </summary>
		public override void UpdateAfterRendering()
		{
			//nop
		}

	}
}
