/*
 * Keeps scene objects in a quadtree laid over a 2D grid of equal cells that covers the XY extent
 * of all objects, and answers box, sphere, oriented-box, plane-set, frustum and ray queries
 * against it. Adding or updating an object finds its storage nodes through
 * CreateNodesForGetObjects. Its linked-list nodes go into per-group lists in those nodes, and
 * per-group counts are raised on every ancestor, so queries can skip subtrees that hold nothing of
 * the requested groups. Removal lowers those counts and queues emptied nodes, which
 * UpdateAfterRendering destroys. When an object leaves the grid in DynamicTree mode, a full
 * rebuild is flagged and runs lazily at the start of the next query. Node boxes take their Z range
 * from the cached total bounds of all objects, and nodes are recycled through a stack pool.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Renderer;

#endregion

namespace OgreInterop
{
	internal class QuadtreeSceneGraph : _SceneGraph
	{
		/// <summary>
		/// Node.Init and Node.GetBounds read cell size, grid bounds and the Z range through this
		/// field, so nodes always use the graph constructed most recently.
		/// </summary>
		static QuadtreeSceneGraph instance;

		///////////////////////////////////////////

		LinkedList<_ISceneObject> linkedListAllSceneObjects = new LinkedList<_ISceneObject>();

		//temporary allocated object lists use a lot
		ListAllocator<_ISceneObject> temporarySceneObjectListAllocator = new ListAllocator<_ISceneObject>();

		///////////////////////////////////////////

		static Vec2 minimalNodeSize = new Vec2( 10, 10 );
		/// <summary>
		/// Along with minimalNodeSize, these are defaults that StaticInit may override.
		/// CalculateTreeBounds starts from minimalNodeSize and grows cells until the grid, with a
		/// 25% margin, fits maximalNodeCount. RebuildTree expands the total object bounds by
		/// nodeBoundsIndents before sizing the grid.
		/// </summary>
		static int maximalNodeCount = 5000;
		static float nodeBoundsIndents = 50;
		static bool staticInit;
		/// <summary>
		/// Number of values in _SceneObjectGroups. It sizes each node's objects and
		/// insideSceneObjectsCount arrays, which are indexed by group bit position.
		/// </summary>
		static int SceneObjectGroupsCount;

		///////////////////////////////////////////

		bool needRebuild;

		/// <summary>
		/// Cell size in world units. Its inverse is kept so CalculateSceneObjectNodeBounds can
		/// multiply instead of divide. nodeTreeBounds is the world rect of the whole grid, snapped
		/// to whole cells, and nodeTreeSize is its cell count per axis.
		/// </summary>
		Vec2 nodeBoundsSize;
		Vec2 inverseNodeBoundsSize;
		Rect nodeTreeBounds;
		Vec2i nodeTreeSize;

		/// <summary>
		/// Root covers the full grid of cells. It is replaced on every RebuildTree and is null only
		/// while DestroyNodeRecursive runs on it.
		/// </summary>
		Node rootNode;
		/// <summary>
		/// Pool of released nodes. AllocNode pops from it and FreeNode pushes cleared nodes back.
		/// </summary>
		Stack<Node> nodeStack = new Stack<Node>();

		//data for DynamicTreeMode
		bool forceProcessFullRebuild;

		//
		Bounds tempTotalObjectsBounds = Bounds.Zero;
		/// <summary>
		/// Caches the result of ObjectGroupsToArray for each group mask, so repeated queries and
		/// inserts do not rebuild the bit list.
		/// </summary>
		Dictionary<_SceneObjectGroups, int[]> groupToArrayDictionary = new Dictionary<_SceneObjectGroups, int[]>();

		//temporary allocated object lists use a lot
		ListAllocator<Node> nodeListAllocator = new ListAllocator<Node>();
		/// <summary>
		/// Scratch lists used by Node.Init while splitting a node's cell rect into children.
		/// </summary>
		ListAllocator<Recti> recti2ListAllocator = new ListAllocator<Recti>();

		//data for GetObjects by ray
		struct ObjectRayItem
		{
			public _ISceneObject obj;
			/// <summary>
			/// Ray parameter at which the ray enters the object's bounds. OnGetObjects(Ray) sorts
			/// on it so the nearest hits reach the callback first.
			/// </summary>
			public float scale;
		}

		/// <summary>
		/// Pooled result lists for ray queries. They are freed back to the pool at the end of each
		/// query.
		/// </summary>
		ListAllocator<ObjectRayItem> objectRayItemListAllocator = new ListAllocator<ObjectRayItem>();

		//data for removed and reuse nodes
		List<Node> potentialNodesMarkedForDeletion = new List<Node>();

		///////////////////////////////////////////

		//comparer for ray result
		Comparison<ObjectRayItem> objectRayItemComparer = Comparison;

		///////////////////////////////////////////

		public QuadtreeSceneGraph()
		{
			// Config values must be loaded before RebuildTree sizes the grid from them.
			StaticInit();

			// Set before RebuildTree, because Node.Init, called while the root is created, reads
			// tree settings through instance.
			instance = this;

			// Builds the initial tree. With no objects, the total bounds collapse to a zero box at
			// the origin.
			RebuildTree();
		}

		///////////////////////////////////////////

		static void StaticInit()
		{
			// Runs once per process, so later graphs reuse the values read the first time.
			if( staticInit )
				return;

			TextBlock renderConfigBlock = null;
			// The config file and its quadtreeSceneGraph block are both optional. Absent
			// attributes keep their defaults, and a malformed value throws from Parse.
			if( VirtualFile.Exists( "Definitions/Renderer.config" ) )
				renderConfigBlock = TextBlockUtils.LoadFromVirtualFile( "Definitions/Renderer.config" );

			if( renderConfigBlock != null )
			{
				TextBlock b = renderConfigBlock.FindChild( "quadtreeSceneGraph" );
				if( b != null )
				{
					if( b.IsAttributeExist( "minimalNodeSize" ) )
						minimalNodeSize = Vec2.Parse( b.GetAttribute( "minimalNodeSize" ) );
					if( b.IsAttributeExist( "maximalNodeCount" ) )
						maximalNodeCount = int.Parse( b.GetAttribute( "maximalNodeCount" ) );
					if( b.IsAttributeExist( "nodeBoundsIndents" ) )
						nodeBoundsIndents = float.Parse( b.GetAttribute( "nodeBoundsIndents" ) );
				}
			}

			// Counts the enum values themselves, not their bits.
			SceneObjectGroupsCount = Enum.GetValues( typeof( _SceneObjectGroups ) ).Length;

			staticInit = true;
		}

		///////////////////////////////////////////

		public override SceneGraphTypes Type
		{
			get { return SceneGraphTypes.Quadtree; }
		}

		///////////////////////////////////////////

		protected override void OnAddObject( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;

			Rect bounds;
			data.currentBounds.ToRect( out bounds );

			if( _SceneGraph.DynamicTree )
			{
				// An object outside the current grid only flags a rebuild here. It is still
				// inserted now, and the tree is rebuilt before the next query.
				if( !nodeTreeBounds.IsContainsRect( ref bounds ) )
					forceProcessFullRebuild = true;
			}

			// The list node is created once per object and reused across repeated add and remove
			// calls.
			if( data.listNode == null )
				data.listNode = new LinkedListNode<_ISceneObject>( obj );
			linkedListAllSceneObjects.AddLast( data.listNode );

			// Cached so OnUpdateObject can tell whether the cell footprint changed.
			CalculateSceneObjectNodeBounds( ref bounds, out data.integerBounds );

			// While the cached total bounds are valid, they are grown in place. Once stale, they
			// are recomputed in full on next use.
			if( !needRebuild )
				tempTotalObjectsBounds.Add( data.currentBounds );

			AddObjectToNodes( obj );
		}

		///////////////////////////////////////////

		protected override void OnRemoveObject( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;

			// Detaches the object from nodes while its dpNodes and nodeIndices still describe
			// where it was stored.
			RemoveObjectFromNodes( obj );

			linkedListAllSceneObjects.Remove( data.listNode );

			// If the removed object's box, expanded by .01, is not strictly inside the total
			// bounds, it may have defined an edge. The totals could then shrink, so they are
			// marked stale. The expansion also catches objects that only touch the edge.
			if( !needRebuild )
			{
				Bounds b = data.currentBounds;
				b.Expand( .01f );
				if( !tempTotalObjectsBounds.IsContainsBounds( ref b ) )
					needRebuild = true;
			}
		}

		///////////////////////////////////////////

		protected override void OnUpdateObject( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;

			Rect bounds;
			data.currentBounds.ToRect( out bounds );

			if( _SceneGraph.DynamicTree )
			{
				if( !nodeTreeBounds.IsContainsRect( ref bounds ) )
					forceProcessFullRebuild = true;
			}

			Boundsi newBounds;
			CalculateSceneObjectNodeBounds( ref bounds, out newBounds );
			// Re-insertion happens only when the integer cell footprint changes, so motion within
			// the same cells costs no node work.
			if( newBounds != data.integerBounds )
			{
				data.integerBounds = newBounds;
				RemoveObjectFromNodes( obj );
				AddObjectToNodes( obj );
			}

			if( !needRebuild )
			{
				// The old position may have defined an edge of the total bounds, so the same
				// containment test as removal is applied to previousBounds.
				Bounds b = data.previousBounds;
				b.Expand( .01f );
				if( !tempTotalObjectsBounds.IsContainsBounds( ref b ) )
					needRebuild = true;
			}
			// The new position can only enlarge the totals, so they are grown in place while still
			// valid.
			if( !needRebuild )
				tempTotalObjectsBounds.Add( obj._SceneData.currentBounds );
		}

		///////////////////////////////////////////

		protected override void OnEnumerateAllObjects( GetObjectsDelegate callback )
		{
			// Visits objects in insertion order, independent of the tree.
			foreach( _ISceneObject obj in linkedListAllSceneObjects )
				callback( obj );
		}

		///////////////////////////////////////////

		int[] ObjectGroupsToArray( _SceneObjectGroups groups )
		{
			int[] result;
			// Converts a group flag mask into the bit positions that are set. For example, mask 5
			// (binary 101) gives layer 5 → add 0; layer 2, shift 1 → skip; layer 1, shift 2 → add
			// 2; result [0, 2].
			if( !groupToArrayDictionary.TryGetValue( groups, out result ) )
			{
				List<int> list = new List<int>();
				int layer = (int)groups;
				int shift = 0;
				while( layer != 0 )
				{
					if( ( layer & 1 ) != 0 )
						list.Add( shift );
					layer >>= 1;
					shift++;
				}

				result = list.ToArray();
				groupToArrayDictionary.Add( groups, result );
			}
			return result;
		}

		///////////////////////////////////////////

		void GetObjectsByAABBRecursive( Node node, bool insideBounds, ref Bounds bounds,
			int[] groups, List<_ISceneObject> result )
		{
			// An object can sit in several nodes and in one list per group. The mark check
			// therefore keeps each object from being tested or added twice in a single traversal.
			if( node.objects != null )
			{
				foreach( int group in groups )
				{
					LinkedList<_ISceneObject> list = node.objects[ group ];
					if( list != null )
					{
						for( LinkedListNode<_ISceneObject> node2 = list.First; node2 != null;
							node2 = node2.Next )
						{
							_ISceneObject obj = node2.Value;
							_SceneObjectData data = obj._SceneData;

							if( IsObjectsIsMarkForGetObjects( data ) )
								continue;
							MarkObjectAsEnumeratedForGetObjects( data );

							// When the node lies wholly inside the query box, every object stored
							// there overlaps it, so the per-object test is skipped.
							if( insideBounds || bounds.IsIntersectsBounds( ref data.currentBounds ) )
								result.Add( obj );
						}
					}
				}
			}

			// insideSceneObjectsCount includes descendants, so a zero count for every requested
			// group lets the whole subtree be skipped.
			if( node.children != null )
			{
				foreach( Node node2 in node.children )
				{
					if( node2 == null )
						continue;

					bool have = false;
					foreach( int group in groups )
					{
						if( node2.insideSceneObjectsCount[ group ] != 0 )
						{
							have = true;
							break;
						}
					}
					if( !have )
						continue;

					// Once a node is wholly inside the query, all of its descendants are too, so
					// only the count filter still applies.
					if( insideBounds )
						GetObjectsByAABBRecursive( node2, true, ref bounds, groups, result );
					else
					{
						Bounds b;
						// Node boxes span the total objects' Z range, so containment here also
						// depends on the query's Z extent.
						node2.GetBounds( out b );
						if( bounds.IsIntersectsBounds( ref b ) )
						{
							bool childInsideBounds = bounds.IsContainsBounds( ref b );
							GetObjectsByAABBRecursive( node2, childInsideBounds, ref bounds, groups, result );
						}
					}
				}
			}
		}

		///////////////////////////////////////////

		protected override void OnGetObjects( ref Bounds bounds, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			// Applies a rebuild flagged by OnAddObject or OnUpdateObject before the tree is
			// traversed.
			if( forceProcessFullRebuild )
				RebuildTree();

			// Candidates are collected first and only then passed to the callback, while the tree
			// is not being walked.
			List<_ISceneObject> list = temporarySceneObjectListAllocator.Alloc();

			int[] groupsArray = ObjectGroupsToArray( groups );
			GetObjectsByAABBRecursive( rootNode, false, ref bounds, groupsArray, list );

			for( int n = 0; n < list.Count; n++ )
			{
				_ISceneObject obj = list[ n ];
				_SceneObjectData objData = obj._SceneData;

				// Only objects whose isPushed flag is set reach the callback, regardless of
				// whether they intersect.
				if( objData.isPushed )
					callback( obj );
			}
			temporarySceneObjectListAllocator.Free( list );
		}

		///////////////////////////////////////////

		protected override void OnGetObjects( ref Sphere sphere, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			if( forceProcessFullRebuild )
				RebuildTree();

			Bounds bounds;
			// The sphere's bounding box drives the tree walk. Each candidate is then tested
			// exactly against the sphere below.
			sphere.ToBounds( out bounds );

			List<_ISceneObject> list = temporarySceneObjectListAllocator.Alloc();

			int[] groupsArray = ObjectGroupsToArray( groups );
			GetObjectsByAABBRecursive( rootNode, false, ref bounds, groupsArray, list );

			for( int n = 0; n < list.Count; n++ )
			{
				_ISceneObject obj = list[ n ];
				_SceneObjectData objData = obj._SceneData;

				if( sphere.IsIntersectsBounds( ref objData.currentBounds ) )
					if( objData.isPushed )
						callback( obj );
			}
			temporarySceneObjectListAllocator.Free( list );
		}

		///////////////////////////////////////////

		void GetObjectsByAABBRecursive( Node node, bool insideBounds, ref Box bounds,
			int[] groups, List<_ISceneObject> result )
		{
			// Same traversal as the Bounds overload, but the oriented Box does the intersection
			// and containment tests.
			if( node.objects != null )
			{
				foreach( int group in groups )
				{
					LinkedList<_ISceneObject> list = node.objects[ group ];
					if( list != null )
					{
						for( LinkedListNode<_ISceneObject> node2 = list.First; node2 != null;
							node2 = node2.Next )
						{
							_ISceneObject obj = node2.Value;
							_SceneObjectData data = obj._SceneData;

							if( IsObjectsIsMarkForGetObjects( data ) )
								continue;
							MarkObjectAsEnumeratedForGetObjects( data );

							// With insideBounds false, each stored object is tested against the
							// box on its own.
							if( insideBounds || bounds.IsIntersectsBounds( ref data.currentBounds ) )
								result.Add( obj );
						}
					}
				}
			}

			if( node.children != null )
			{
				foreach( Node node2 in node.children )
				{
					if( node2 == null )
						continue;

					bool have = false;
					foreach( int group in groups )
					{
						if( node2.insideSceneObjectsCount[ group ] != 0 )
						{
							have = true;
							break;
						}
					}
					if( !have )
						continue;

					if( insideBounds )
						GetObjectsByAABBRecursive( node2, true, ref bounds, groups, result );
					else
					{
						Bounds b;
						node2.GetBounds( out b );
						if( bounds.IsIntersectsBounds( ref b ) )
						{
							bool childInsideBounds = bounds.IsContainsBounds( ref b );
							GetObjectsByAABBRecursive( node2, childInsideBounds, ref bounds, groups, result );
						}
					}
				}
			}
		}
		///////////////////////////////////////////

		protected override void OnGetObjects( ref Box bounds, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			if( forceProcessFullRebuild )
				RebuildTree();

			List<_ISceneObject> list = temporarySceneObjectListAllocator.Alloc();

			int[] groupsArray = ObjectGroupsToArray( groups );
			// Uses the Box overload of the recursive walk, since bounds here is a Box.
			GetObjectsByAABBRecursive( rootNode, false, ref bounds, groupsArray, list );

			for( int n = 0; n < list.Count; n++ )
			{
				_ISceneObject obj = list[ n ];
				_SceneObjectData objData = obj._SceneData;

				if( objData.isPushed )
					callback( obj );
			}
			temporarySceneObjectListAllocator.Free( list );
		}

		///////////////////////////////////////////

		void GetObjectsByFrustumRecursive( Node node, bool insideBounds, Plane[] planes,
			int[] groups, List<_ISceneObject> result )
		{
			// Planes are treated as a convex set. An object is dropped when its center and
			// halfExtents box lies wholly on the Negative side of any plane. The flag named
			// intersects is set in exactly that case.
			if( node.objects != null )
			{
				foreach( int group in groups )
				{
					LinkedList<_ISceneObject> list = node.objects[ group ];
					if( list != null )
					{
						for( LinkedListNode<_ISceneObject> item = list.First; item != null; item = item.Next )
						{
							_ISceneObject obj = item.Value;
							_SceneObjectData data = obj._SceneData;

							if( IsObjectsIsMarkForGetObjects( data ) )
								continue;
							MarkObjectAsEnumeratedForGetObjects( data );

							if( !insideBounds )
							{
								bool intersects = false;
								foreach( Plane plane in planes )
								{
									if( plane.GetSide( ref data.center,
										ref data.halfExtents ) == Plane.Side.Negative )
									{
										intersects = true;
										break;
									}
								}
								if( intersects )
									continue;
							}

							result.Add( obj );
						}
					}
				}
			}

			if( node.children != null )
			{
				foreach( Node node2 in node.children )
				{
					if( node2 == null )
						continue;

					bool have = false;
					foreach( int group in groups )
					{
						if( node2.insideSceneObjectsCount[ group ] != 0 )
						{
							have = true;
							break;
						}
					}
					if( !have )
						continue;

					if( insideBounds )
						GetObjectsByFrustumRecursive( node2, true, planes, groups, result );
					else
					{
						Bounds nodeBounds;
						node2.GetBounds( out nodeBounds );
						Vec3 center;
						nodeBounds.GetCenter( out center );
						// Node half size comes from the box's maximum minus its center, and is
						// used with the same per-plane side test as for objects.
						Vec3 halfSize = nodeBounds.Maximum - center;

						//check intersection
						bool intersects = false;
						foreach( Plane plane in planes )
						{
							if( plane.GetSide( ref center, ref halfSize ) == Plane.Side.Negative )
							{
								intersects = true;
								break;
							}
						}

						if( !intersects )
						{
							// childInsideBounds stays true only when every plane reports Side.No
							// for the node box. Otherwise descendants keep their per-object plane
							// tests.
							bool childInsideBounds = true;
							foreach( Plane plane in planes )
							{
								if( plane.GetSide( ref center, ref halfSize ) != Plane.Side.No )
								{
									childInsideBounds = false;
									break;
								}
							}

							GetObjectsByFrustumRecursive( node2, childInsideBounds, planes, groups, result );
						}
					}
				}
			}
		}

		///////////////////////////////////////////

		protected override void OnGetObjects( Plane[] planes, _SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			if( forceProcessFullRebuild )
				RebuildTree();

			List<_ISceneObject> list = temporarySceneObjectListAllocator.Alloc();

			int[] groupsArray = ObjectGroupsToArray( groups );
			// A fresh traversal from the root with no containment assumed at the top level.
			GetObjectsByFrustumRecursive( rootNode, false, planes, groupsArray, list );

			for( int n = 0; n < list.Count; n++ )
			{
				_ISceneObject obj = list[ n ];
				_SceneObjectData objData = obj._SceneData;

				if( objData.isPushed )
					callback( obj );
			}
			temporarySceneObjectListAllocator.Free( list );
		}

		///////////////////////////////////////////

		void GetObjectsByFrustumRecursive( Node node, bool insideBounds, ref Frustum frustum, bool frustumInsideTest,
			int[] groups, List<_ISceneObject> result )
		{
			// frustumInsideTest selects IsIntersects over IsIntersectsFast for both object and
			// node tests.
			if( node.objects != null )
			{
				foreach( int group in groups )
				{
					LinkedList<_ISceneObject> list = node.objects[ group ];
					if( list != null )
					{
						for( LinkedListNode<_ISceneObject> node2 = list.First; node2 != null;
							node2 = node2.Next )
						{
							_ISceneObject obj = node2.Value;
							_SceneObjectData data = obj._SceneData;

							if( IsObjectsIsMarkForGetObjects( data ) )
								continue;
							MarkObjectAsEnumeratedForGetObjects( data );

							if( !insideBounds )
							{
								if( frustumInsideTest )
								{
									if( !frustum.IsIntersects( ref data.currentBounds ) )
										continue;
								}
								else
								{
									if( !frustum.IsIntersectsFast( ref data.currentBounds ) )
										continue;
								}
							}

							result.Add( obj );
						}
					}
				}
			}

			if( node.children != null )
			{
				foreach( Node node2 in node.children )
				{
					if( node2 == null )
						continue;

					bool have = false;
					foreach( int group in groups )
					{
						if( node2.insideSceneObjectsCount[ group ] != 0 )
						{
							have = true;
							break;
						}
					}
					if( !have )
						continue;

					if( insideBounds )
						GetObjectsByFrustumRecursive( node2, true, ref frustum, frustumInsideTest, groups, result );
					else
					{
						Bounds bounds;
						node2.GetBounds( out bounds );

						bool intersects;
						if( frustumInsideTest )
							intersects = frustum.IsIntersects( ref bounds );
						else
							intersects = frustum.IsIntersectsFast( ref bounds );

						if( intersects )
						{
							Bounds nodeBounds = bounds;

							bool childInsideBounds;

							if( frustumInsideTest )
							{
								// A node counts as wholly inside only when all eight corners of
								// its box pass IsIntersects. Its descendants then skip per-object
								// frustum tests.
								childInsideBounds =
									frustum.IsIntersects( new Vec3( nodeBounds.Minimum.X, nodeBounds.Minimum.Y, nodeBounds.Minimum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Minimum.X, nodeBounds.Minimum.Y, nodeBounds.Maximum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Minimum.X, nodeBounds.Maximum.Y, nodeBounds.Minimum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Minimum.X, nodeBounds.Maximum.Y, nodeBounds.Maximum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Maximum.X, nodeBounds.Minimum.Y, nodeBounds.Minimum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Maximum.X, nodeBounds.Minimum.Y, nodeBounds.Maximum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Maximum.X, nodeBounds.Maximum.Y, nodeBounds.Minimum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Maximum.X, nodeBounds.Maximum.Y, nodeBounds.Maximum.Z ) );
							}
							else
							{
								childInsideBounds =
									frustum.IsIntersects( new Vec3( nodeBounds.Minimum.X, nodeBounds.Minimum.Y, nodeBounds.Minimum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Minimum.X, nodeBounds.Minimum.Y, nodeBounds.Maximum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Minimum.X, nodeBounds.Maximum.Y, nodeBounds.Minimum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Minimum.X, nodeBounds.Maximum.Y, nodeBounds.Maximum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Maximum.X, nodeBounds.Minimum.Y, nodeBounds.Minimum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Maximum.X, nodeBounds.Minimum.Y, nodeBounds.Maximum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Maximum.X, nodeBounds.Maximum.Y, nodeBounds.Minimum.Z ) ) &&
									frustum.IsIntersects( new Vec3( nodeBounds.Maximum.X, nodeBounds.Maximum.Y, nodeBounds.Maximum.Z ) );
							}

							GetObjectsByFrustumRecursive( node2, childInsideBounds, ref frustum,
								frustumInsideTest, groups, result );
						}
					}
				}
			}
		}

		///////////////////////////////////////////

		protected override void OnGetObjects( ref Frustum frustum, bool frustumInsideTest,
			_SceneObjectGroups groups, GetObjectsDelegate callback )
		{
			if( forceProcessFullRebuild )
				RebuildTree();

			List<_ISceneObject> list = temporarySceneObjectListAllocator.Alloc();

			int[] groupsArray = ObjectGroupsToArray( groups );
			// The root is treated as partly inside, so the first level always runs real
			// intersection tests.
			GetObjectsByFrustumRecursive( rootNode, false, ref frustum, frustumInsideTest, groupsArray, list );

			for( int n = 0; n < list.Count; n++ )
			{
				_ISceneObject obj = list[ n ];
				_SceneObjectData objData = obj._SceneData;

				if( objData.isPushed )
					callback( obj );
			}
			temporarySceneObjectListAllocator.Free( list );
		}

		///////////////////////////////////////////

		void GetObjectsByRayRecursive( Node node, ref Ray ray, int[] groups, List<ObjectRayItem> result )
		{
			// There is no containment shortcut here. Every object met is tested against the ray
			// and recorded with its entry scale.
			if( node.objects != null )
			{
				foreach( int group in groups )
				{
					LinkedList<_ISceneObject> list = node.objects[ group ];
					if( list != null )
					{
						for( LinkedListNode<_ISceneObject> node2 = list.First; node2 != null;
							node2 = node2.Next )
						{
							_ISceneObject obj = node2.Value;
							_SceneObjectData data = obj._SceneData;

							if( IsObjectsIsMarkForGetObjects( data ) )
								continue;
							MarkObjectAsEnumeratedForGetObjects( data );

							float scale;
							if( data.currentBounds.RayIntersection( ref ray, out scale ) )
							{
								ObjectRayItem item = new ObjectRayItem();
								item.obj = obj;
								item.scale = scale;
								result.Add( item );
							}
						}
					}
				}
			}

			if( node.children != null )
			{
				foreach( Node node2 in node.children )
				{
					if( node2 == null )
						continue;

					bool have = false;
					foreach( int group in groups )
					{
						if( node2.insideSceneObjectsCount[ group ] != 0 )
						{
							have = true;
							break;
						}
					}
					if( !have )
						continue;

					Bounds nodeBounds;
					node2.GetBounds( out nodeBounds );

					// A child subtree is visited only when the ray hits that node's box, including
					// its total-objects Z range.
					if( nodeBounds.RayIntersection( ref ray ) )
						GetObjectsByRayRecursive( node2, ref ray, groups, result );
				}
			}
		}

		///////////////////////////////////////////

		static int Comparison( ObjectRayItem o1, ObjectRayItem o2 )
		{
			// Orders items by ascending scale. For example, scales 2 and 5 give 2 - 5 = -3, which
			// returns -1, so the nearer hit comes first.
			float value = o1.scale - o2.scale;
			if( value < 0 )
				return -1;
			if( value > 0 )
				return 1;
			return 0;
		}

		///////////////////////////////////////////

		protected override bool OnGetObjects( ref Ray ray, _SceneObjectGroups groups, GetObjectsRayDelegate callback )
		{
			if( forceProcessFullRebuild )
				RebuildTree();

			List<ObjectRayItem> list = objectRayItemListAllocator.Alloc();

			int[] groupsArray = ObjectGroupsToArray( groups );
			GetObjectsByRayRecursive( rootNode, ref ray, groupsArray, list );

			// Sorts the pooled list in place by hit distance before any callback runs.
			ListUtils.SelectionSort( list, objectRayItemComparer );

			// Stays true unless a callback returns false. That stops the loop, and the method then
			// returns false.
			bool result = true;
			for( int n = 0; n < list.Count; n++ )
			{
				ObjectRayItem item = list[ n ];

				if( item.obj._SceneData.isPushed )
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

		///////////////////////////////////////////

		void TempCalculateTotalObjectsBounds()
		{
			// Starts from a cleared box and adds every object. An empty scene yields a zero box at
			// the origin, so tree sizing always gets finite input.
			tempTotalObjectsBounds = Bounds.Cleared;
			foreach( _ISceneObject obj in linkedListAllSceneObjects )
				tempTotalObjectsBounds.Add( obj._SceneData.currentBounds );
			if( tempTotalObjectsBounds.IsCleared() )
				tempTotalObjectsBounds = new Bounds( Vec3.Zero );
			// Clearing the flag here lets OnAddObject and OnUpdateObject resume growing the totals
			// in place.
			needRebuild = false;
		}

		///////////////////////////////////////////

		public override Bounds GetTotalObjectsBounds()
		{
			// Lazily recomputes totals that a removal or update marked stale.
			if( needRebuild )
				TempCalculateTotalObjectsBounds();
			return tempTotalObjectsBounds;
		}

		///////////////////////////////////////////

		void GetTotalObjectsTopBottom( out float topZ, out float bottomZ )
		{
			if( needRebuild )
				TempCalculateTotalObjectsBounds();
			// topZ takes Minimum.Z and bottomZ takes Maximum.Z. Node.GetBounds uses them as the
			// lower and upper Z of every node box.
			topZ = tempTotalObjectsBounds.Minimum.Z;
			bottomZ = tempTotalObjectsBounds.Maximum.Z;
		}

		///////////////////////////////////////////

		void DebugRenderRecursive( Camera camera, Node node, ref Frustum frustum )
		{
			// Draws each visited node box in blue. It recurses only into children that pass the
			// fast frustum test.
			camera.DebugGeometry.Color = new ColorValue( 0, 0, 1 );
			Bounds b;
			node.GetBounds( out b );
			camera.DebugGeometry.AddBounds( b );

			if( node.children != null )
			{
				foreach( Node node2 in node.children )
				{
					if( node2 == null )
						continue;
					Bounds nodeBounds;
					node2.GetBounds( out nodeBounds );
					if( frustum.IsIntersectsFast( ref nodeBounds ) )
						DebugRenderRecursive( camera, node2, ref frustum );
				}
			}
		}

		///////////////////////////////////////////

		public override void RenderDebugInfo( Camera camera )
		{
			base.RenderDebugInfo( camera );

			Frustum frustum = FrustumUtils.GetFrustumByCamera( camera );

			DebugRenderRecursive( camera, rootNode, ref frustum );
		}

		///////////////////////////////////////////

		static float GetNextHalfSpacedValue( float value, float nodeSize )
		{
			// Rounds the magnitude up to the next multiple of nodeSize, always strictly past it,
			// adds half a cell, and restores the sign. For example, with size 10, 23 → 2.3 → 3 →
			// 30 → 35; 20 → 3 → 35; and -23 → -35.
			float result = value;
			bool negative = result < 0;
			if( negative )
				result = -result;

			result /= nodeSize;
			result = (int)result + 1;
			result *= nodeSize;
			result += nodeSize * .5f;
			if( negative )
				result = -result;

			return result;
		}

		///////////////////////////////////////////

		static float GetPreviousHalfSpacedValue( float value, float nodeSize )
		{
			// Floors to a multiple of nodeSize and then subtracts half a cell. For example, with
			// size 10, 23 → 20 → 15, and -23 → floor(-2.3) = -3 → -30 → -35.
			float result = (float)Math.Floor( value / nodeSize ) * nodeSize;
			result -= nodeSize * .5f;
			return result;
		}

		///////////////////////////////////////////

		void CalculateTreeBounds( Bounds totalBounds )
		{
			// Starts at minimalNodeSize and grows cells by 10% per try until the grid fits. For
			// example, totals X and Y in [0, 100] with cell 10 give a min of -5 and a max of
			// Next(110) = 125. The span 130/10 = 13 becomes 14 cells, the max snaps to 135, and
			// 196 × 1.25 = 245 ≤ 5000, so the grid is accepted.
			Vec2 nodeSize = minimalNodeSize;

			while( true )
			{
				Vec2 minimum = new Vec2(
					GetPreviousHalfSpacedValue( totalBounds.Minimum.X, nodeSize.X ),
					GetPreviousHalfSpacedValue( totalBounds.Minimum.Y, nodeSize.Y ) );
				Vec2 maximum = new Vec2(
					GetNextHalfSpacedValue( totalBounds.Maximum.X + nodeSize.X, nodeSize.X ),
					GetNextHalfSpacedValue( totalBounds.Maximum.Y + nodeSize.Y, nodeSize.Y ) );

				Rect bounds = new Rect( minimum, maximum );
				Vec2 treeSize = bounds.GetSize() / nodeSize;

				// One extra cell per axis, clamped to at least one cell, so the grid is never
				// empty.
				Vec2i treeSize2i = new Vec2i( (int)treeSize.X + 1, (int)treeSize.Y + 1 );
				if( treeSize2i.X <= 0 )
					treeSize2i.X = 1;
				if( treeSize2i.Y <= 0 )
					treeSize2i.Y = 1;

				// Snaps the maximum so the rect is an exact whole number of cells, keeping
				// index-to-world mapping consistent.
				bounds.Maximum = bounds.Minimum + treeSize2i.ToVec2() * nodeSize;

				int maxArraySize = treeSize2i.X * treeSize2i.Y;
				// A 25% margin is added to the cell count before comparing with the cap.
				maxArraySize = (int)( maxArraySize + maxArraySize * .25f );

				if( maxArraySize <= maximalNodeCount )
				{
					nodeBoundsSize = nodeSize;
					inverseNodeBoundsSize = 1.0f / nodeBoundsSize;
					nodeTreeBounds = bounds;
					nodeTreeSize = treeSize2i;

					return;
				}

				// Larger cells mean fewer cells. The loop ends once the count fits, because cells
				// grow without bound.
				nodeSize *= 1.1f;
			}
		}

		///////////////////////////////////////////

		Node AllocNode()
		{
			// Reuses a pooled node when one is available. Otherwise a new one is pushed and
			// immediately popped.
			if( nodeStack.Count == 0 )
				nodeStack.Push( new Node() );
			return nodeStack.Pop();
		}

		///////////////////////////////////////////

		void FreeNode( Node node )
		{
			// Clearing drops child, parent and object-list references before the node goes back to
			// the pool.
			node.Clear();
			nodeStack.Push( node );
		}

		///////////////////////////////////////////

		public override void RebuildTree()
		{
			// Order matters here. Objects are first detached, which lowers counts and queues
			// nodes. Destroying the old tree then unqueues them, the queue is checked, and finally
			// the grid is sized on fresh totals and every object is re-inserted.
			base.RebuildTree();

			forceProcessFullRebuild = false;

			//очистить все объекты в нодах
			foreach( _ISceneObject obj in linkedListAllSceneObjects )
			{
				RemoveObjectFromNodes( obj );
				// Cleared so the first OnUpdateObject after the rebuild sees a different footprint
				// and re-inserts the object.
				obj._SceneData.integerBounds = Boundsi.Cleared;
			}

			if( rootNode != null )
				DestroyNodeRecursive( rootNode );

			// Every node queued by the removals above should have been dequeued by
			// DestroyNodeRecursive, so any leftover is fatal.
			if( potentialNodesMarkedForDeletion.Count != 0 )
				Log.Fatal( "QuadtreeSceneGraph: RebuildTree: potentialNodesMarkedForDeletion.Count != 0." );

			{
				// Recomputes the totals if they are stale, then pads them by nodeBoundsIndents.
				Bounds bounds = GetTotalObjectsBounds();
				bounds.Expand( nodeBoundsIndents );
				CalculateTreeBounds( bounds );

				rootNode = AllocNode();
				// The root spans cells from zero to nodeTreeSize on each axis.
				rootNode.Init( null, new Recti( Vec2i.Zero, nodeTreeSize ) );

				foreach( _ISceneObject obj in linkedListAllSceneObjects )
					AddObjectToNodes( obj );
			}
		}

		///////////////////////////////////////////

		void CalculateSceneObjectNodeBounds( ref Rect bounds, out Boundsi indexBounds )
		{
			// Converts a world XY rect into cell indices relative to the grid minimum, truncating
			// toward zero, with Z fixed at 0. For example, grid min (-5,-5), cell 10 and rect min
			// (12,3) give (17 × 0.1 → 1, 8 × 0.1 → 0).
			var mmin = bounds.Minimum;
			var mmax = bounds.Maximum;
			var mrelativemin = nodeTreeBounds.Minimum;

			int minX = (int)( ( mmin.X - mrelativemin.X ) * inverseNodeBoundsSize.X );
			int minY = (int)( ( mmin.Y - mrelativemin.Y ) * inverseNodeBoundsSize.Y );

			int maxX = (int)( ( mmax.X - mrelativemin.X ) * inverseNodeBoundsSize.X );
			int maxY = (int)( ( mmax.Y - mrelativemin.Y ) * inverseNodeBoundsSize.Y );

			indexBounds = new Boundsi( minX, minY, 0, maxX, maxY, 0 );
		}

		///////////////////////////////////////////

		void CreateNodesForGetObjects( Node node, bool insideBounds, ref Rect bounds, List<Node> result )
		{
			// Picks the nodes that will store an object's rect. Descent stops at a single-cell
			// node, a node wholly covered by the rect, or any node while a full rebuild is
			// pending.
			bool endNode = node.endNode || insideBounds || forceProcessFullRebuild;
			if( !endNode )
			{
				// последний уровень всегда вкладывается в результат, иначе на последнем уровне
				// обнаружении that insideBounds==false, поэтому children дальше не создаются и получится,
				// что объект не обнаружен, когда на самом краю
				Vec2 s;
				bounds.GetSize( out s );
				// Descent also stops when the rect is wider than a quarter of the node on either
				// axis. For example, a node 80 wide has half size 40, and a 25-wide object exceeds
				// 20, so it is stored at this node.
				if( s.X > node.boundsHalfSize.X * .5f || s.Y > node.boundsHalfSize.Y * .5f )
					endNode = true;
			}
			if( endNode )
			{
				result.Add( node );
				return;
			}

			//expand children mebmers
			if( node.children == null )
				node.children = new Node[ node.childrenBounds.Length ];
			for( int n = 0; n < node.childrenBounds.Length; n++ )
			{
				Rect childBounds = node.childrenBounds[ n ];
				if( bounds.IsIntersectsRect( ref childBounds ) )
				{
					Node child = node.children[ n ];
					// Children that the rect overlaps are allocated on demand. Other slots stay
					// null until something needs them.
					if( child == null )
					{
						child = AllocNode();
						child.Init( node, node.childrenIndexBounds[ n ] );
						node.children[ n ] = child;
					}

					bool childInsideBounds = bounds.IsContainsRect( ref childBounds );
					CreateNodesForGetObjects( child, childInsideBounds, ref bounds, result );
				}
			}
		}

		///////////////////////////////////////////

		void CreateNodesForGetObjects( ref Rect bounds, List<Node> result )
		{
			// If the rect overlaps no child of a non-end root, for instance an object outside the
			// grid, the result stays empty. The root then stores the object.
			CreateNodesForGetObjects( rootNode, false, ref bounds, result );

			//end node always must exist. don't remove!!
			if( result.Count == 0 )
				result.Add( rootNode );
		}

		///////////////////////////////////////////

		static void MarkParentsForObject( int[] groups, Node node )
		{
			// Walks from the storing node up to the root. totalSceneObjectsCount rises once per
			// group, so an object in two groups adds 2 to each ancestor's total for every node it
			// is stored in.
			Node parent = node;

			do
			{
				foreach( int group in groups )
				{
					parent.insideSceneObjectsCount[ group ]++;
					parent.totalSceneObjectsCount++;
				}

				parent = parent.parent;

			} while( parent != null );
		}

		///////////////////////////////////////////

		static void UnmarkParentsForObject( int[] groups, Node node )
		{
			// Mirror of MarkParentsForObject. It must get the same groups array and nodes that
			// were used on insertion, which RemoveObjectFromNodes takes from nodeIndices and
			// dpNodes.
			Node parent = node;

			do
			{
				foreach( int group in groups )
				{
					parent.insideSceneObjectsCount[ group ]--;
					parent.totalSceneObjectsCount--;
				}

				parent = parent.parent;

			} while( parent != null );
		}

		///////////////////////////////////////////

		void AddObjectToNodes( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;
			Bounds bounds = data.currentBounds;

			Rect rect;
			bounds.ToRect( out rect );

			// A LinkedListNode can belong to only one list, so the object keeps one per (node,
			// group) pair. For example, 3 nodes × 2 groups use 6 entries. The list grows as needed
			// and is reused across inserts.
			if( data.linkedListNodes == null )
				data.linkedListNodes = new List<LinkedListNode<_ISceneObject>>( 4 );

			int[] groups = ObjectGroupsToArray( data.groups );
			// Saved so removal lowers exactly the counts that this insert raised, even if
			// data.groups changes later.
			data.nodeIndices = groups;

			List<Node> nodeOfHitRect = nodeListAllocator.Alloc();
			CreateNodesForGetObjects( ref rect, nodeOfHitRect );

			int index = 0;
			if( data.dpNodes == null )
				data.dpNodes = new List<Node>();
			for( int n = 0; n < nodeOfHitRect.Count; n++ )
			{
				Node beginNode = nodeOfHitRect[ n ];
				data.dpNodes.Add( beginNode );

				// Ancestor counts are raised before the lists are filled, one walk per storing
				// node.
				MarkParentsForObject( groups, beginNode );

				if( beginNode.objects == null )
					beginNode.objects = new LinkedList<_ISceneObject>[ SceneObjectGroupsCount ];

				foreach( int group in groups )
				{
					// index runs across all nodes and groups, so entries are consumed in order and
					// extended only when the pool is short.
					if( data.linkedListNodes.Count == index )
						data.linkedListNodes.Add( new LinkedListNode<_ISceneObject>( obj ) );
					LinkedListNode<_ISceneObject> node = data.linkedListNodes[ index ];


					if( beginNode.objects[ group ] == null )
						beginNode.objects[ group ] = new LinkedList<_ISceneObject>();

					//add node to list
					beginNode.objects[ group ].AddLast( node );

					index++;
				}
			}

			nodeListAllocator.Free( nodeOfHitRect );
		}

		///////////////////////////////////////////

		void MarkNodeForDeletionRecursively( Node node )
		{
			// Queues the node at most once. The root is never queued, and actual destruction waits
			// for UpdateQTree.
			if( node == rootNode )
				return;
			else if( !node.markedForDeletion )
			{
				potentialNodesMarkedForDeletion.Add( node );
				node.markedForDeletion = true;
			}
		}

		///////////////////////////////////////////

		void RemoveObjectFromNodes( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;

			for( int n = 0; n < data.linkedListNodes.Count; n++ )
			{
				LinkedListNode<_ISceneObject> node = data.linkedListNodes[ n ];
				// Entries left over from an earlier, larger insert were never placed in a list
				// this time, so they are skipped.
				if( node.List != null )
					node.List.Remove( node );
			}

			// All counts are lowered before any node is checked, so the emptiness test below sees
			// the object fully removed.
			for( int n = 0; n < data.dpNodes.Count; n++ )
			{
				Node node = data.dpNodes[ n ];
				UnmarkParentsForObject( data.nodeIndices, node );
			}

			//check potential deleting free nodes
			for( int n = 0; n < data.dpNodes.Count; n++ )
			{
				Node node = data.dpNodes[ n ];
				if( node.totalSceneObjectsCount == 0 )
					MarkNodeForDeletionRecursively( node );
			}

			// Resets per-insert state. linkedListNodes is kept so the next insert can reuse its
			// entries.
			data.dpNodes.Clear();
			data.nodeIndices = null;
		}

		///////////////////////////////////////////

		void DestroyNodeRecursive( Node node )
		{
			// Destroys children first, then clears this node's slot in its parent. Finally it
			// unqueues the node and returns it to the pool.
			if( node.children != null )
			{
				for( int n = 0; n < node.children.Length; n++ )
				{
					Node child = node.children[ n ];
					if( child != null )
						DestroyNodeRecursive( child );
				}
			}

			Node parent = node.parent;
			if( parent != null )
			{
				for( int n = 0; n < parent.children.Length; n++ )
				{
					if( parent.children[ n ] == node )
						parent.children[ n ] = null;
				}

				// An emptied parent is queued too, so chains of empty ancestors collapse within
				// the same UpdateQTree pass.
				if( parent.totalSceneObjectsCount == 0 )
					MarkNodeForDeletionRecursively( parent );
			}

			if( node.markedForDeletion )
			{
				// Removes the node from the queue, which is how UpdateQTree's loop advances when
				// it destroys the last entry.
				potentialNodesMarkedForDeletion.Remove( node );
				node.markedForDeletion = false;
			}

			if( node == rootNode )
				rootNode = null;
			FreeNode( node );
		}

		///////////////////////////////////////////

		void UpdateQTree()
		{
			// Works from the end of the queue. An empty node is destroyed, which dequeues it and
			// may queue its parent. A node that regained objects is simply dequeued. The loop ends
			// when the queue is empty.
			while( potentialNodesMarkedForDeletion.Count != 0 )
			{
				int index = potentialNodesMarkedForDeletion.Count - 1;
				Node node = potentialNodesMarkedForDeletion[ index ];

				if( node.totalSceneObjectsCount == 0 )
					DestroyNodeRecursive( node );
				else
				{
					node.markedForDeletion = false;
					potentialNodesMarkedForDeletion.RemoveAt( index );
				}
			}
		}

		///////////////////////////////////////////

		public override void UpdateAfterRendering()
		{
			// Empty-node cleanup runs here, outside queries and object updates.
			UpdateQTree();
		}

		///////////////////////////////////////////

		//QTree node
		internal class Node
		{
			/// <summary>
			/// Null only for the root. Count propagation and deletion checks walk up through this
			/// link.
			/// </summary>
			public Node parent;

			//children
			public Recti[] childrenIndexBounds;
			/// <summary>
			/// World-space rects matching childrenIndexBounds entry by entry.
			/// CreateNodesForGetObjects tests object rects against them before a child exists.
			/// </summary>
			public Rect[] childrenBounds;
			/// <summary>
			/// Slots stay null until a child is needed, and are nulled again when that child is
			/// destroyed.
			/// </summary>
			public Node[] children;

			//
			public Recti indexBounds;
			/// <summary>
			/// True for a node spanning one cell on both axes. Such a node has no child bounds and
			/// always stores objects directly.
			/// </summary>
			public bool endNode;

			public Rect bounds;
			public Vec2 boundsCenter;
			/// <summary>
			/// Half of the node's world size. CreateNodesForGetObjects uses it to decide whether an
			/// object is too large to push further down.
			/// </summary>
			public Vec2 boundsHalfSize;

			//scene object
			public LinkedList<_ISceneObject>[] objects;

			//for delete empty nodes
			public int[] insideSceneObjectsCount;
			/// <summary>
			/// Summed over groups and including descendants. At zero, the node becomes eligible for
			/// deletion.
			/// </summary>
			public int totalSceneObjectsCount;
			/// <summary>
			/// Set while the node is in potentialNodesMarkedForDeletion, which keeps it from being
			/// queued twice.
			/// </summary>
			public bool markedForDeletion;

			///////////////////////////////////////////

			public Node()
			{
			}

			///////////////////////////////////////////

			public void Clear()
			{
				// Returns the node to its freshly constructed state before pooling, so Init can
				// fill it from scratch.
				parent = null;

				childrenIndexBounds = null;
				childrenBounds = null;
				children = null;

				indexBounds = Recti.Cleared;
				endNode = false;

				bounds = Rect.Cleared;
				boundsCenter = Vec2.Zero;
				boundsHalfSize = Vec2.Zero;

				objects = null;

				insideSceneObjectsCount = null;
				totalSceneObjectsCount = 0;
				markedForDeletion = false;
			}

			///////////////////////////////////////////

			public void Init( Node parent, Recti indexBounds )
			{
				// Splits the cell rect at its center on every axis wider than one cell. For
				// example, (0,0)-(5,3) has center (2,1). The X split gives (0,0)-(2,3) and
				// (2,0)-(5,3), and the Y split turns these into four children. With width 1, only
				// Y is split, giving two children.
				Vec2 nodeBoundsSize = instance.nodeBoundsSize;
				Rect nodeTreeBounds = instance.nodeTreeBounds;

				this.parent = parent;
				this.indexBounds = indexBounds;

				Vec2i size = indexBounds.Size;
				// A node with no cells on either axis cannot be placed, so this is fatal.
				if( size.X <= 0 || size.Y <= 0 )
					Log.Fatal( "QuadtreeSceneGraph: Node: size.X <= 0 || size.Y <= 0." );

				//create children bounds
				bool splitByX = size.X > 1;
				bool splitByY = size.Y > 1;
				if( splitByX || splitByY )
				{
					ListAllocator<Recti> al = QuadtreeSceneGraph.instance.recti2ListAllocator;

					Vec2i center = indexBounds.Minimum + size / 2;

					List<Recti> childrenIndexBounds2;

					// The pooled lists alternate: each split fills a new list from the previous
					// one, then frees the previous one.
					childrenIndexBounds2 = al.Alloc();
					childrenIndexBounds2.Add( indexBounds );

					if( splitByX )
					{
						List<Recti> oldIndexBounds = childrenIndexBounds2;
						List<Recti> list = al.Alloc();
						for( int n = 0; n < oldIndexBounds.Count; n++ )
						{
							var r = oldIndexBounds[ n ];
							list.Add( new Recti( r.Minimum, new Vec2i( center.X, r.Maximum.Y ) ) );
							list.Add( new Recti( new Vec2i( center.X, r.Minimum.Y ), r.Maximum ) );
						}
						al.Free( oldIndexBounds );

						childrenIndexBounds2 = list;
					}

					if( splitByY )
					{
						List<Recti> oldIndexBounds = childrenIndexBounds2;
						List<Recti> list = al.Alloc();
						for( int n = 0; n < oldIndexBounds.Count; n++ )
						{
							var r = oldIndexBounds[ n ];
							list.Add( new Recti( r.Minimum, new Vec2i( r.Maximum.X, center.Y ) ) );
							list.Add( new Recti( new Vec2i( r.Minimum.X, center.Y ), r.Maximum ) );
						}
						al.Free( oldIndexBounds );

						childrenIndexBounds2 = list;
					}

					this.childrenIndexBounds = childrenIndexBounds2.ToArray();
					al.Free( childrenIndexBounds2 );

					childrenBounds = new Rect[ this.childrenIndexBounds.Length ];
					for( int n = 0; n < childrenBounds.Length; n++ )
					{
						Recti ib = this.childrenIndexBounds[ n ];
						// Maps cell indices to world space as grid minimum plus index × cell size.
						childrenBounds[ n ] = nodeTreeBounds.Minimum +
							new Rect( ib.Minimum.ToVec2() * nodeBoundsSize, ib.Maximum.ToVec2() * nodeBoundsSize );
					}
				}
				else
					endNode = true;

				// The node's own world rect uses the same mapping as its children.
				bounds = instance.nodeTreeBounds.Minimum +
					new Rect( indexBounds.Minimum.ToVec2() * nodeBoundsSize, indexBounds.Maximum.ToVec2() * nodeBoundsSize );
				boundsCenter = ( bounds.Minimum + bounds.Maximum ) * .5f;
				boundsHalfSize = bounds.Maximum - boundsCenter;

				//init for delete empty nodes
				insideSceneObjectsCount = new int[ SceneObjectGroupsCount ];
			}

			///////////////////////////////////////////

			public void GetBounds( out Bounds result )
			{
				// Builds a 3D box from the node's XY rect and the total objects' Z range. This may
				// first recompute stale totals.
				float topZ;
				float bottomZ;
				instance.GetTotalObjectsTopBottom( out topZ, out bottomZ );

				result = new Bounds( bounds.Minimum.X, bounds.Minimum.Y, topZ,
					bounds.Maximum.X, bounds.Maximum.Y, bottomZ );
			}
		}
	}
}
