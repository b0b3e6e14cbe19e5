/*
 * Keeps every added scene object in one unsorted set and answers spatial queries by scanning that
 * whole set, testing each object's stored bounds and group mask. Each query first collects matches
 * into a pooled list, marking every object it visits. Only then does it run the callback, and only
 * for collected objects whose pushed flag is set. Add, remove and update only flag the cached
 * total bounds as stale, and GetTotalObjectsBounds rebuilds it on its next call. Ray queries sort
 * hits by their intersection value before reporting them, and the callback can stop them early.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using System.Globalization; using Engine.Utils;

namespace Engine.Renderer
{
	/// <summary>
	/// Simple scene graph with unsorted scene objects.
	/// </summary>
	class SimpleSceneGraph : _SceneGraph
	{
		/// <summary>
		/// Every query walks this whole set, so query cost grows linearly with the number of
		/// objects.
		/// </summary>
		Set<_ISceneObject> objects = new Set<_ISceneObject>();
		/// <summary>
		/// Cached union of all object bounds, valid only while needUpdateTotalObjectsBounds is
		/// false.
		/// </summary>
		Bounds totalObjectsBounds;
		bool needUpdateTotalObjectsBounds;
		/// <summary>
		/// Pools of reusable lists; every Alloc in a query is matched by a Free before the query
		/// returns, so repeated queries reuse the same lists.
		/// </summary>
		ListAllocator<_ISceneObject> objectListAllocator = new ListAllocator<_ISceneObject>();
		ListAllocator<ObjectRayItem> objectRayItemListAllocator = new ListAllocator<ObjectRayItem>();

		public override SceneGraphTypes Type { get { return SceneGraphTypes.Simple; } }

		protected override void OnAddObject( _ISceneObject obj )
		{
			objects.Add( obj );
			// Marks the cache stale instead of recomputing it, so a batch of additions costs one
			// rebuild in GetTotalObjectsBounds.
			needUpdateTotalObjectsBounds = true;
		}

		protected override void OnRemoveObject( _ISceneObject obj )
		{
			objects.Remove( obj );
			needUpdateTotalObjectsBounds = true;
		}

		protected override void OnUpdateObject( _ISceneObject obj )
		{
			// Membership is unchanged, but the object's bounds may have moved, so the cached union
			// is stale all the same.
			needUpdateTotalObjectsBounds = true;
		}

		protected override void OnEnumerateAllObjects( GetObjectsDelegate callback )
		{
			// Reports every object with no group, mark or pushed filtering.
			foreach( var obj in objects )
				callback( obj );
		}

		protected override void OnGetObjects( ref Bounds bounds, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			var list = objectListAllocator.Alloc();

			foreach( var obj in objects )
			{
				var objectData = obj._SceneData;
				// Objects already marked are skipped; each visited object is marked before it is
				// tested, so it carries the mark whether or not it matches.
				if( !IsObjectsIsMarkForGetObjects( objectData ) )
				{
					MarkObjectAsEnumeratedForGetObjects( objectData );

					// An object matches when it shares at least one group bit with the request and
					// its bounds overlap; e.g. groups 0b0101 against object 0b0100 pass, 0b0010
					// does not.
					if( ( groups & objectData.groups ) != 0 && bounds.IsIntersectsBounds( ref objectData.bounds ) )
						list.Add( obj );
				}
			}

			// Callbacks run only after the scan is finished, and pushed is read at callback time,
			// so an object whose flag is clear by then is left out.
			foreach( var obj in list )
			{
				var objectData = obj._SceneData;
				if( objectData.pushed )
					callback( obj );
			}

			objectListAllocator.Free( list );
		}

		protected override void OnGetObjects( ref Sphere sphere, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			// A ref parameter cannot be captured by an anonymous method, so the filter below uses
			// this local copy.
			Sphere tempSphere = sphere;

			Bounds bounds;
			// The box around the sphere gathers candidates through the bounds query; the exact
			// sphere test then drops those that only touch the box's corners.
			sphere.ToBounds( out bounds );

			OnGetObjects( ref bounds, groups, delegate( _ISceneObject obj )
			{
				if( tempSphere.IsIntersectsBounds( ref obj._SceneData.bounds ) )
					callback( obj );
			} );
		}

		protected override void OnGetObjects( ref Box box, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			// Same two-pass pattern as the bounds query, with the Box intersection test in place
			// of the bounds overlap.
			var list = objectListAllocator.Alloc();

			foreach( var obj in objects )
			{
				var objectData = obj._SceneData;
				if( !IsObjectsIsMarkForGetObjects( objectData ) )
				{
					MarkObjectAsEnumeratedForGetObjects( objectData );

					if( ( groups & objectData.groups ) != 0 && box.IsIntersectsBounds( ref objectData.bounds ) )
						list.Add( obj );
				}
			}

			foreach( var obj in list )
			{
				var objectData = obj._SceneData;
				if( objectData.pushed )
					callback( obj );
			}

			objectListAllocator.Free( list );
		}

		protected override void OnGetObjects( Plane[] clipPlanes, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			var list = objectListAllocator.Alloc();

			foreach( var obj in objects )
			{
				var objectData = obj._SceneData;
				if( IsObjectsIsMarkForGetObjects( objectData ) )
					continue;
				MarkObjectAsEnumeratedForGetObjects( objectData );

				if( ( groups & objectData.groups ) == 0 )
					continue;

				bool culled = false;
				// An object is culled as soon as GetPlaneSide reports Negative for any one plane;
				// with an empty plane array nothing is culled and every group match is kept.
				foreach( var plane in clipPlanes )
				{
					if( objectData.bounds.GetPlaneSide( plane ) == Plane.Side.Negative )
					{
						culled = true;
						break;
					}
				}

				if( !culled )
					list.Add( obj );
			}

			foreach( var obj in list )
			{
				var objectData = obj._SceneData;
				if( objectData.pushed )
					callback( obj );
			}

			objectListAllocator.Free( list );
		}

		protected override void OnGetObjects( ref Frustum frustum, bool accurateCheck, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			var list = objectListAllocator.Alloc();

			foreach( var obj in objects )
			{
				var objectData = obj._SceneData;
				if( IsObjectsIsMarkForGetObjects( objectData ) )
					continue;
				MarkObjectAsEnumeratedForGetObjects( objectData );

				if( ( groups & objectData.groups ) == 0 )
					continue;

				// accurateCheck chooses between the full frustum test and the cheaper
				// IsIntersectsFast test.
				if( !accurateCheck )
				{
					if( !frustum.IsIntersectsFast( ref objectData.bounds ) )
						continue;
				}
				else
				{
					if( !frustum.IsIntersects( ref objectData.bounds ) )
						continue;
				}
				list.Add( obj );

			}

			foreach( var obj in list )
			{
				var objectData = obj._SceneData;
				if( objectData.pushed )
					callback( obj );
			}

			objectListAllocator.Free( list );
		}

		/// <summary>
		/// Pairs a hit object with the value RayIntersection returned for it, which serves as the
		/// sort key.
		/// </summary>
		struct ObjectRayItem { public _ISceneObject obj; public float scale; }

		protected override bool OnGetObjects( ref Ray ray, _SceneObjectGroups groups, GetObjectsRayDelegate callback )
		{
			var list = objectRayItemListAllocator.Alloc();

			foreach( var obj in objects )
			{
				var objectData = obj._SceneData;
				if( IsObjectsIsMarkForGetObjects( objectData ) )
					continue;
				MarkObjectAsEnumeratedForGetObjects( objectData );

				if( ( groups & objectData.groups ) == 0 )
					continue;

				float scale;
				// Only the bounds test decides a hit; no finer geometry check is made here.
				if( objectData.bounds.RayIntersection( ray, out scale ) )
				{
					ObjectRayItem item;
					item.obj = obj;
					item.scale = scale;
					list.Add( item );
				}
			}

			// Orders hits by ascending value, e.g. 0.7, 0.2, 0.5 become 0.2, 0.5, 0.7. The
			// comparer returns the sign of the difference rather than casting it, since a
			// difference such as 0.3 would truncate to 0 and read as equal.
			ListUtils.SelectionSort( list, delegate( ObjectRayItem item1, ObjectRayItem item2 )
			{
				var comp = item1.scale - item2.scale;
				if( comp < 0.0f )
					return -1;
				else if( comp > 0.0f )
					return 1;
				return 0;
			} );

			// Stays true when every pushed hit was reported, including when there were no hits; it
			// becomes false only when the callback returns false, which also stops further
			// reports.
			bool result = true;
			foreach( var item in list )
			{
				if( item.obj._SceneData.pushed )
				{
					if( !callback( item.obj, item.scale ) )
					{
						result = false;
						break;
					}
				}
			}

			objectRayItemListAllocator.Free( list );

			return result;
		}

		public override Bounds GetTotalObjectsBounds()
		{
			if( needUpdateTotalObjectsBounds )
			{
				// The union is rebuilt from scratch rather than adjusted, so removals and shrunken
				// bounds are reflected.
				totalObjectsBounds = Bounds.Cleared;
				foreach( _ISceneObject obj in objects )
					totalObjectsBounds.Add( obj._SceneData.bounds );
				// With no objects the union stays cleared, so bounds built from Vec3.Zero are
				// returned instead of a cleared value.
				if( totalObjectsBounds.IsCleared() )
					totalObjectsBounds = new Bounds( Vec3.Zero );

				needUpdateTotalObjectsBounds = false;
			}
			return totalObjectsBounds;
		}

		/// <summary>
		/// No per-frame state is kept; the bounds cache is invalidated by the add, remove and
		/// update hooks instead.
		/// </summary>
		public override void UpdateAfterRendering()
		{
		}
	}
}
