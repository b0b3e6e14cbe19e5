/*
 * Indexes scene objects in a lazily built octree over a uniform grid of cells, and answers queries
 * by walking only nodes that hold objects of the requested groups. The queries take bounds,
 * sphere, box, plane set, frustum or ray. Insertion finds the nodes an object's bounds reach,
 * links the object into each node's per-group lists, and raises per-group counters on those nodes
 * and all their ancestors. Removal reverses this and queues emptied nodes, which CollectGarbage
 * destroys after rendering. A rebuild, flagged when a dynamic-tree object leaves the covered
 * volume and run at the next query, strips all objects, sizes a new grid from their total bounds
 * and re-inserts them.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Engine.MathEx;
using Engine.Utils;
using Engine.FileSystem;
using Engine.Renderer;
#endregion

namespace OgreInterop
{
	/// <summary>
	/// The constructor stores itself in a static field that Node.Init reads for the grid origin and
	/// cell size, so nodes take their geometry from the most recently constructed graph.
	/// </summary>
	internal class OctreeSceneGraph : _SceneGraph
	{
		static OctreeSceneGraph instance;
		/// <summary>
		/// Set after the first configuration load so the config file is read once per process;
		/// later instances reuse the static values.
		/// </summary>
		static bool octreeSceneGraphDefinitionInitialized;

		//config
		static Vec3 minimalNodeSize = new Vec3( 10, 10, 10 );
		/// <summary>
		/// Upper limit on the estimated node count; CalculateTreeParameters grows the cell size by
		/// 10% per attempt until the grid fits under it.
		/// </summary>
		static int maximalNodeCount = 15000;
		/// <summary>
		/// Margin added on every side of the total object bounds before the grid is sized, so
		/// objects can move that far before leaving the covered volume.
		/// </summary>
		static float nodeBoundsIndents = 50;

		//

		LinkedList<_ISceneObject> sceneObjects = new LinkedList<_ISceneObject>();

		/// <summary>
		/// Scratch lists recycled across calls; each Alloc in this class is paired with a Free
		/// before the method returns.
		/// </summary>
		ListAllocator<_ISceneObject> pool_ISceneObjectList = new ListAllocator<_ISceneObject>();
		ListAllocator<ObjectRayItem> pool_ObjectRayItemList = new ListAllocator<ObjectRayItem>();
		ListAllocator<Boundsi> pool_List_Boundsi = new ListAllocator<Boundsi>();
		ListAllocator<Node> pool_NodeList = new ListAllocator<Node>();

		/// <summary>
		/// Cleared nodes waiting for reuse; AllocNode pops from it and FreeNode clears a node and
		/// pushes it back.
		/// </summary>
		Stack<Node> pool_Nodes = new Stack<Node>();

		/// <summary>
		/// Edge length of one grid cell in world units, chosen by CalculateTreeParameters.
		/// </summary>
		Vec3 tree_nodeSize;
		/// <summary>
		/// Per-axis reciprocal of the cell size, so GetIndexBounds multiplies instead of dividing.
		/// </summary>
		Vec3 tree_nodeSizeInverted;
		/// <summary>
		/// World volume covered by the grid; its minimum is the origin of every index-to-world
		/// conversion, and objects outside it flag a rebuild when DynamicTree is on.
		/// </summary>
		Bounds tree_cameraBounds;
		/// <summary>
		/// Grid extent in cells per axis; the root node spans from zero to this.
		/// </summary>
		Vec3i tree_size;
		Node tree_rootNode;

		/// <summary>
		/// Union of all object bounds, grown on add and recomputed from scratch in
		/// GetTotalObjectsBounds once marked dirty.
		/// </summary>
		Bounds totalObjectsBounds = Bounds.Zero;
		//faster get, no need recalculate every time
		bool totalObjectsBoundsDirty;

		/// <summary>
		/// Set when an object falls outside the grid volume; every query rebuilds first, and while
		/// it stays set GetCells places new objects at the root.
		/// </summary>
		bool rebuildTreeDirty;

		/// <summary>
		/// A ray hit collected during a ray query; scale is the hit parameter from RayIntersection
		/// and serves as the sort key.
		/// </summary>
		struct ObjectRayItem
		{
			public _ISceneObject obj;
			public float scale;
		}
		/// <summary>
		/// Cache from a group mask to the bit positions set in it.
		/// </summary>
		Dictionary<_SceneObjectGroups, int[]> groupsIndexes = new Dictionary<_SceneObjectGroups, int[]>();

		/// <summary>
		/// Nodes whose total count reached zero, waiting for CollectGarbage; a node's
		/// markedForDeletion flag tells whether it is already listed.
		/// </summary>
		List<Node> potentialNodesMarkedForDeletion = new List<Node>();
		/// <summary>
		/// Delegate held in a field so each ray query reuses it rather than converting the method
		/// group again.
		/// </summary>
		Comparison<ObjectRayItem> sortComparerObjectByRayScale = SortComparerObjectByRayScale;

		/// <summary>
		/// Number of values in the group enumeration; sizes every node's per-group arrays, which
		/// are indexed by the bit positions from GetGroupIndexes.
		/// </summary>
		static int objectGroupCount;

		/// <summary>
		/// One octree node covering a box of grid cells; it can hold objects directly and has
		/// lazily created children for the halves of its box.
		/// </summary>
		internal class Node
		{
			public Node parent;

			/// <summary>
			/// Grid-cell boxes of the possible children, computed once in Init; stays null for an
			/// end node.
			/// </summary>
			public Boundsi[] childrenIndexBounds;
			public Bounds[] childrenBounds;
			/// <summary>
			/// Created on the first descent in GetCells with one slot per child box; a null slot
			/// means that child was not created yet or has been destroyed.
			/// </summary>
			public Node[] children;

			public Boundsi indexBounds;
			/// <summary>
			/// True when the box is one cell on every axis, so GetCells stores objects here without
			/// descending.
			/// </summary>
			public bool endNode;
			public Bounds bounds;
			/// <summary>
			/// Center and half size of bounds, cached for the plane tests and the object-size
			/// threshold in GetCells.
			/// </summary>
			public Vec3 boundsCenter;
			public Vec3 boundsHalfSize;

			//scene objects
			/// <summary>
			/// For each group.
			/// </summary>
			public LinkedList<_ISceneObject>[] objects;
			/// <summary>
			/// Per group, the number of objects in this node and every descendant; queries skip a
			/// child whose counters are zero for all requested groups.
			/// </summary>
			public int[] insideSceneObjectsCount;
			/// <summary>
			/// Sum of group memberships in this node and its descendants, so an object in two
			/// groups adds two. Zero means the whole subtree holds nothing and may be destroyed.
			/// </summary>
			public int totalSceneObjectsCount;

			//для деинициализации
			public bool markedForDeletion;

			//

			public Node()
			{
			}

			/// <summary>
			/// Resets every field so a pooled node carries no stale links or counts into its next
			/// Init.
			/// </summary>
			public void Clear()
			{
				parent = null;
				childrenIndexBounds = null;
				childrenBounds = null;
				children = null;
				indexBounds = Boundsi.Cleared;
				endNode = false;
				bounds = Bounds.Cleared;
				boundsCenter = Vec3.Zero;
				boundsHalfSize = Vec3.Zero;
				objects = null;
				insideSceneObjectsCount = null;
				totalSceneObjectsCount = 0;
				markedForDeletion = false;
			}

			/// <summary>
			/// Builds the node for a box of grid cells. It halves the box on each axis longer than
			/// one cell, stores the child boxes in both index and world form, and sets its own
			/// world bounds. Grid origin and cell size are read through the static instance, so the
			/// owning graph must already be stored there.
			/// </summary>
			public void Init( Node parent, Boundsi indexBounds )
			{
				Vec3 nodeSize = OctreeSceneGraph.Instance.tree_nodeSize;
				Bounds treeBounds = OctreeSceneGraph.Instance.tree_cameraBounds;

				//

				this.parent = parent;
				this.indexBounds = indexBounds;

				//

				Vec3i size = indexBounds.GetSize();
				if( size.X <= 0 || size.Y <= 0 || size.Z <= 0 )
					Log.Fatal( "OctreeSceneGraph: Node: size.X <= 0 || size.Y <= 0 || size.Z <= 0." );

				bool sizeXMore1 = size.X > 1;
				bool sizeYMore1 = size.Y > 1;
				bool sizeZMore1 = size.Z > 1;

				if( sizeXMore1 || sizeYMore1 || sizeZMore1 )
				{
					ListAllocator<Boundsi> poolList = OctreeSceneGraph.instance.pool_List_Boundsi;

					// Integer halving picks the split plane. For a box from 0 to 14 the center is
					// 7; for an X extent of 3 starting at 0 it is 1, giving halves of one and two
					// cells.
					Vec3i center = indexBounds.Minimum + size / 2;

					// Each axis pass doubles the list: one box, two after X, four after Y, eight
					// after Z. An axis only one cell long is not split, so a 3×1×1 box yields two
					// children.
					List<Boundsi> list = poolList.Alloc();
					list.Add( indexBounds );

					//by X
					if( sizeXMore1 )
					{
						List<Boundsi> newList = poolList.Alloc();
						for( int n = 0; n < list.Count; n++ )
						{
							Boundsi v = list[ n ];
							newList.Add( new Boundsi( v.Minimum, new Vec3i( center.X, v.Maximum.Y, v.Maximum.Z ) ) );
							newList.Add( new Boundsi( new Vec3i( center.X, v.Minimum.Y, v.Minimum.Z ), v.Maximum ) );
						}
						poolList.Free( list );
						list = newList;
					}

					//by Y
					if( sizeYMore1 )
					{
						List<Boundsi> newList = poolList.Alloc();
						for( int n = 0; n < list.Count; n++ )
						{
							Boundsi v = list[ n ];
							newList.Add( new Boundsi( v.Minimum, new Vec3i( v.Maximum.X, center.Y, v.Maximum.Z ) ) );
							newList.Add( new Boundsi( new Vec3i( v.Minimum.X, center.Y, v.Minimum.Z ), v.Maximum ) );
						}
						poolList.Free( list );
						list = newList;
					}

					//by Z
					if( sizeZMore1 )
					{
						List<Boundsi> newList = poolList.Alloc();
						for( int n = 0; n < list.Count; n++ )
						{
							Boundsi v = list[ n ];
							newList.Add( new Boundsi( v.Minimum, new Vec3i( v.Maximum.X, v.Maximum.Y, center.Z ) ) );
							newList.Add( new Boundsi( new Vec3i( v.Minimum.X, v.Minimum.Y, center.Z ), v.Maximum ) );
						}
						poolList.Free( list );
						list = newList;
					}

					//

					childrenIndexBounds = list.ToArray();
					poolList.Free( list );

					childrenBounds = new Bounds[ childrenIndexBounds.Length ];
					for( int n = 0; n < childrenBounds.Length; n++ )
					{
						Boundsi v = childrenIndexBounds[ n ];
						// Index coordinates times cell size, offset by the grid minimum, give
						// world bounds; with cell size 10 and grid minimum -5, cells 0 to 7 span
						// -5 to 65.
						childrenBounds[ n ] = treeBounds.Minimum + new Bounds( v.Minimum.ToVec3() * nodeSize, v.Maximum.ToVec3() * nodeSize );
					}
				}
				else
				{
					// A one-cell box has no children. childrenBounds stays null, and GetCells
					// accepts end nodes before reaching its child loop.
					endNode = true;
				}

				//

				bounds = OctreeSceneGraph.Instance.tree_cameraBounds.Minimum + new Bounds( indexBounds.Minimum.ToVec3() * nodeSize, indexBounds.Maximum.ToVec3() * nodeSize );
				bounds.GetCenter( out boundsCenter );
				boundsHalfSize = bounds.Maximum - boundsCenter;

				// Fresh zeroed counters; the objects array is created only when the node first
				// receives an object.
				insideSceneObjectsCount = new int[ objectGroupCount ];
			}

		}

		/// <summary>
		/// The instance must be stored before RebuildTree, because building the root node reads the
		/// grid parameters through it.
		/// </summary>
		public OctreeSceneGraph()
		{
			Ctor_InitConfig();
			instance = this;
			RebuildTree();
		}

		static OctreeSceneGraph Instance
		{
			get
			{
				return instance;
			}
		}

		public override SceneGraphTypes Type
		{
			get { return SceneGraphTypes.Octree; }
		}

		/// <summary>
		/// Reads optional overrides from the renderer config once and counts the group enumeration
		/// values. A missing file, block or attribute keeps the defaults, while a present but
		/// malformed number throws from Parse.
		/// </summary>
		static void Ctor_InitConfig()
		{
			if( octreeSceneGraphDefinitionInitialized )
				return;

			TextBlock block = null;
			if( VirtualFile.Exists( "Definitions/Renderer.config" ) )
				block = TextBlockUtils.LoadFromVirtualFile( "Definitions/Renderer.config" );
			if( block != null )
			{
				TextBlock sceneGraphBlock = block.FindChild( "octreeSceneGraph" );
				if( sceneGraphBlock != null )
				{
					if( sceneGraphBlock.IsAttributeExist( "minimalNodeSize" ) )
						minimalNodeSize = Vec3.Parse( sceneGraphBlock.GetAttribute( "minimalNodeSize" ) );
					if( sceneGraphBlock.IsAttributeExist( "maximalNodeCount" ) )
						maximalNodeCount = int.Parse( sceneGraphBlock.GetAttribute( "maximalNodeCount" ) );
					if( sceneGraphBlock.IsAttributeExist( "nodeBoundsIndents" ) )
						nodeBoundsIndents = float.Parse( sceneGraphBlock.GetAttribute( "nodeBoundsIndents" ) );
				}
			}

			objectGroupCount = Enum.GetValues( typeof( _SceneObjectGroups ) ).Length;

			octreeSceneGraphDefinitionInitialized = true;
		}

		/// <summary>
		/// Registers an object: appends it to the master list, caches its grid-cell box for change
		/// detection, grows the total bounds unless they already await recomputation, and links it
		/// into the tree.
		/// </summary>
		protected override void OnAddObject( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;

			// With a dynamic tree, an object outside the covered volume only flags a rebuild. The
			// rebuild waits for the next query, and until then GetCells places the object at the
			// root.
			if( _SceneGraph.DynamicTree && !tree_cameraBounds.IsContainsBounds( ref data.currentBounds ) )
				rebuildTreeDirty = true;

			// The master-list node is kept in the object data and reused when the object is
			// removed and added again.
			if( data.listNode == null )
				data.listNode = new LinkedListNode<_ISceneObject>( obj );

			sceneObjects.AddLast( data.listNode );

			GetIndexBounds( ref data.currentBounds, out data.integerBounds );

			// Growing matters only while the cached bounds are valid; once dirty they are rebuilt
			// from every object anyway.
			if( !totalObjectsBoundsDirty )
				totalObjectsBounds.Add( data.currentBounds );

			AddObjectToTree( obj );
		}

		/// <summary>
		/// Unlinks the object from the tree, then from the master list.
		/// </summary>
		protected override void OnRemoveObject( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;

			RemoveObjectFromTree( obj );

			sceneObjects.Remove( data.listNode );

			// The removed bounds, widened by 0.01, are tested for containment in the total. If
			// they stick out, the object touched the edge, the total may shrink, and a full
			// recomputation is scheduled.
			if( !totalObjectsBoundsDirty )
			{
				Bounds b = data.currentBounds;
				b.Expand( .01f );
				if( !totalObjectsBounds.IsContainsBounds( ref b ) )
					totalObjectsBoundsDirty = true;
			}
		}

		/// <summary>
		/// Moves an object after its bounds changed. It is re-inserted only when its grid-cell box
		/// changed; a move within the same cells keeps its node links.
		/// </summary>
		protected override void OnUpdateObject( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;

			if( _SceneGraph.DynamicTree && !tree_cameraBounds.IsContainsBounds( ref data.currentBounds ) )
				rebuildTreeDirty = true;

			Boundsi newIndexBounds;
			GetIndexBounds( ref data.currentBounds, out newIndexBounds );

			if( newIndexBounds != data.integerBounds )
			{
				data.integerBounds = newIndexBounds;

				RemoveObjectFromTree( obj );

				AddObjectToTree( obj );
			}

			// The previous bounds get the same edge test as in removal; if they touched the edge a
			// recomputation is scheduled, otherwise the new bounds are merged in.
			if( !totalObjectsBoundsDirty )
			{
				Bounds b = data.previousBounds;
				b.Expand( .01f );
				if( !totalObjectsBounds.IsContainsBounds( ref b ) )
					totalObjectsBoundsDirty = true;
			}

			if( !totalObjectsBoundsDirty )
				totalObjectsBounds.Add( data.currentBounds );
		}

		/// <summary>
		/// Walks the master list rather than the tree, so each registered object is reported once
		/// however many nodes hold it.
		/// </summary>
		protected override void OnEnumerateAllObjects( GetObjectsDelegate callback )
		{
			foreach( _ISceneObject obj in sceneObjects )
			{
				//doesn't support interruption
				callback( obj );
			}
		}

		//

		int[] GetGroupIndexes( _SceneObjectGroups group )
		{
			//save, because requests is very big times
			int[] indexes;
			// Converts a group bit mask into the positions of its set bits, caching the array per
			// mask value. A mask of 5 (binary 101) yields 0 and 2; a mask of 0 yields an empty
			// array, and queries for it then find nothing.
			if( !groupsIndexes.TryGetValue( group, out indexes ) )
			{
				List<int> list = new List<int>();
				int value = (int)group;
				int index = 0;
				while( value != 0 )
				{
					if( ( value & 1 ) != 0 )
						list.Add( index );
					value >>= 1;
					index++;
				}
				indexes = list.ToArray();
				groupsIndexes.Add( group, indexes );
			}
			return indexes;
		}

		/// <summary>
		/// Collects objects of the requested groups whose bounds intersect the query bounds.
		/// fullContains means the node lies wholly inside the query, so its objects and descendants
		/// are taken without further tests.
		/// </summary>
		void GetNodeObjects( Node node, bool fullContains, ref Bounds bounds, int[] groupIndexes, List<_ISceneObject> resultObjects )
		{
			LinkedList<_ISceneObject> objects;
			LinkedListNode<_ISceneObject> objNode;
			_ISceneObject obj;
			_SceneObjectData data;

			if( node.objects != null )
			{
				foreach( int groupIndex in groupIndexes )
				{
					objects = node.objects[ groupIndex ];
					if( objects != null )
					{
						for( objNode = objects.First; objNode != null; objNode = objNode.Next )
						{
							obj = objNode.Value;
							data = obj._SceneData;

							// An object can be linked into several nodes and several group lists;
							// checking and setting this mark is what keeps it from being collected
							// twice in one query.
							if( !IsObjectsIsMarkForGetObjects( data ) )
							{
								MarkObjectAsEnumeratedForGetObjects( data );

								//filter objects
								if( fullContains || bounds.IsIntersectsBounds( ref data.currentBounds ) )
									resultObjects.Add( obj );
							}
						}
					}
				}
			}

			if( node.children != null )
			{
				foreach( Node child in node.children )
				{
					if( child != null )
					{
						//optimization
						bool haveObjectsOfGroup = false;
						// A child is entered only if its subtree counters show an object of a
						// requested group, so an empty branch costs one array lookup per group.
						foreach( int groupIndex in groupIndexes )
						{
							if( child.insideSceneObjectsCount[ groupIndex ] != 0 )
							{
								haveObjectsOfGroup = true;
								break;
							}
						}
						if( haveObjectsOfGroup )
						{
							if( fullContains )
								GetNodeObjects( child, true, ref bounds, groupIndexes, resultObjects );
							else if( bounds.IsIntersectsBounds( ref child.bounds ) )
							{
								// Once a child lies inside the query bounds, its subtree is walked
								// with intersection tests switched off.
								bool fullContains2 = bounds.IsContainsBounds( ref child.bounds );
								GetNodeObjects( child, fullContains2, ref bounds, groupIndexes, resultObjects );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds first if flagged, gathers candidates from the tree into a pooled list, then
		/// reports those with isPushed set. The tree walk completes before the first callback runs.
		/// </summary>
		protected override void OnGetObjects( ref Bounds bounds, _SceneObjectGroups group, GetObjectsDelegate callback )
		{
			if( rebuildTreeDirty )
				RebuildTree();

			List<_ISceneObject> nodeObjs = pool_ISceneObjectList.Alloc();
			int[] groupIndexes = GetGroupIndexes( group );
			GetNodeObjects( tree_rootNode, false, ref bounds, groupIndexes, nodeObjs );
			for( int n = 0; n < nodeObjs.Count; n++ )
			{
				_ISceneObject obj = nodeObjs[ n ];
				_SceneObjectData data = obj._SceneData;

				//filter objects
				if( data.isPushed )
				{
					//doesn't support interruption
					callback( obj );
				}
			}
			pool_ISceneObjectList.Free( nodeObjs );
		}

		/// <summary>
		/// Walks the tree with the box that ToBounds produces from the sphere, then tests each
		/// candidate against the sphere itself, dropping objects that lie in the box but outside
		/// the sphere.
		/// </summary>
		protected override void OnGetObjects( ref Sphere sphere, _SceneObjectGroups group, GetObjectsDelegate callback )
		{
			if( rebuildTreeDirty )
				RebuildTree();

			Bounds bounds;
			sphere.ToBounds( out bounds );

			List<_ISceneObject> nodeObjs = pool_ISceneObjectList.Alloc();
			int[] groupIndexes = GetGroupIndexes( group );
			GetNodeObjects( tree_rootNode, false, ref bounds, groupIndexes, nodeObjs );
			for( int n = 0; n < nodeObjs.Count; n++ )
			{
				_ISceneObject obj = nodeObjs[ n ];
				_SceneObjectData data = obj._SceneData;

				//filter objects
				if( sphere.IsIntersectsBounds( ref obj._SceneData.currentBounds ) && data.isPushed )
				{
					//doesn't support interruption
					callback( obj );
				}
			}
			pool_ISceneObjectList.Free( nodeObjs );
		}

		/// <summary>
		/// Same walk as the bounds version, with a Box as the query shape.
		/// </summary>
		void GetNodeObjects( Node node, bool fullContains, ref Box box, int[] groupIndexes, List<_ISceneObject> resultObjects )
		{
			LinkedList<_ISceneObject> objects;
			LinkedListNode<_ISceneObject> objNode;
			_ISceneObject obj;
			_SceneObjectData data;

			if( node.objects != null )
			{
				foreach( int groupIndex in groupIndexes )
				{
					objects = node.objects[ groupIndex ];
					if( objects != null )
					{
						for( objNode = objects.First; objNode != null; objNode = objNode.Next )
						{
							obj = objNode.Value;
							data = obj._SceneData;

							if( !IsObjectsIsMarkForGetObjects( data ) )
							{
								MarkObjectAsEnumeratedForGetObjects( data );

								//filter objects
								if( fullContains || box.IsIntersectsBounds( ref data.currentBounds ) )
									resultObjects.Add( obj );
							}
						}
					}
				}
			}

			if( node.children != null )
			{
				foreach( Node child in node.children )
				{
					if( child != null )
					{
						//optimization
						bool haveObjectsOfGroup = false;
						foreach( int groupIndex in groupIndexes )
						{
							if( child.insideSceneObjectsCount[ groupIndex ] != 0 )
							{
								haveObjectsOfGroup = true;
								break;
							}
						}
						if( haveObjectsOfGroup )
						{
							if( fullContains )
								GetNodeObjects( child, true, ref box, groupIndexes, resultObjects );
							else if( box.IsIntersectsBounds( ref child.bounds ) )
							{
								bool fullContains2 = box.IsContainsBounds( ref child.bounds );
								GetNodeObjects( child, fullContains2, ref box, groupIndexes, resultObjects );
							}
						}
					}
				}
			}
		}

		protected override void OnGetObjects( ref Box box, _SceneObjectGroups group, GetObjectsDelegate callback )
		{
			if( rebuildTreeDirty )
				RebuildTree();

			List<_ISceneObject> nodeObjs = pool_ISceneObjectList.Alloc();
			int[] groupIndexes = GetGroupIndexes( group );
			GetNodeObjects( tree_rootNode, false, ref box, groupIndexes, nodeObjs );
			for( int n = 0; n < nodeObjs.Count; n++ )
			{
				_ISceneObject obj = nodeObjs[ n ];
				_SceneObjectData data = obj._SceneData;

				//filter objects
				if( data.isPushed )
				{
					//doesn't support interruption
					callback( obj );
				}
			}
			pool_ISceneObjectList.Free( nodeObjs );
		}

		/// <summary>
		/// Plane-set walk: an object or node is rejected when any plane reports its box, given by
		/// center and half extents, on the negative side.
		/// </summary>
		void GetNodeObjects( Node node, bool fullContains, Plane[] planes, int[] groupIndexes, List<_ISceneObject> resultObjects )
		{
			LinkedList<_ISceneObject> objects;
			LinkedListNode<_ISceneObject> objNode;
			_ISceneObject obj;
			_SceneObjectData data;

			if( node.objects != null )
			{
				foreach( int groupIndex in groupIndexes )
				{
					objects = node.objects[ groupIndex ];
					if( objects != null )
					{
						for( objNode = objects.First; objNode != null; objNode = objNode.Next )
						{
							obj = objNode.Value;
							data = obj._SceneData;

							if( !IsObjectsIsMarkForGetObjects( data ) )
							{
								MarkObjectAsEnumeratedForGetObjects( data );

								//filter objects
								if( !fullContains )
								{
									bool isOutside = false;
									foreach( Plane plane in planes )
									{
										// One rejecting plane is enough to skip the object; it is
										// kept only if no plane rejects it.
										if( plane.GetSide( ref data.center, ref data.halfExtents ) == Plane.Side.Negative )
										{
											//skip object
											isOutside = true;
											break;
										}
									}
									if( isOutside )
										continue;
								}
								resultObjects.Add( obj );
							}
						}
					}
				}
			}

			if( node.children != null )
			{
				foreach( Node child in node.children )
				{
					if( child != null )
					{
						//optimization
						bool haveObjectsOfGroup = false;
						foreach( int groupIndex in groupIndexes )
						{
							if( child.insideSceneObjectsCount[ groupIndex ] != 0 )
							{
								haveObjectsOfGroup = true;
								break;
							}
						}
						if( haveObjectsOfGroup )
						{
							if( fullContains )
								GetNodeObjects( child, true, planes, groupIndexes, resultObjects );
							else
							{
								//skip node
								{
									bool nodeIsOutside = false;
									foreach( Plane plane in planes )
									{
										if( plane.GetSide( ref child.boundsCenter, ref child.boundsHalfSize ) == Plane.Side.Negative )
										{
											//skip node
											nodeIsOutside = true;
											break;
										}
									}
									if( nodeIsOutside )
										continue;
								}

								//
								{
									// The child counts as completely inside only when every plane
									// returns Side.No for its box; its whole subtree is then
									// collected without plane tests.
									bool childNodeCompleteInside = true;
									foreach( Plane plane in planes )
									{
										if( plane.GetSide( ref child.boundsCenter, ref child.boundsHalfSize ) != Plane.Side.No )
										{
											childNodeCompleteInside = false;
											break;
										}
									}
									GetNodeObjects( child, childNodeCompleteInside, planes, groupIndexes, resultObjects );
								}
							}
						}
					}
				}
			}
		}

		protected override void OnGetObjects( Plane[] planes, _SceneObjectGroups group, GetObjectsDelegate callback )
		{
			if( rebuildTreeDirty )
				RebuildTree();

			List<_ISceneObject> nodeObjs = pool_ISceneObjectList.Alloc();
			int[] groupIndexes = GetGroupIndexes( group );
			GetNodeObjects( tree_rootNode, false, planes, groupIndexes, nodeObjs );
			for( int n = 0; n < nodeObjs.Count; n++ )
			{
				_ISceneObject obj = nodeObjs[ n ];
				_SceneObjectData data = obj._SceneData;

				//filter objects
				if( data.isPushed )
				{
					//doesn't support interruption
					callback( obj );
				}
			}
			pool_ISceneObjectList.Free( nodeObjs );
		}

		/// <summary>
		/// Frustum walk. fastCheck selects which frustum routine tests objects and nodes, and a
		/// corner test decides full containment.
		/// </summary>
		void GetNodeObjects( Node node, bool fullContains, ref Frustum frustum, bool fastCheck, int[] groupIndexes, List<_ISceneObject> resultObjects )
		{
			LinkedList<_ISceneObject> objects;
			LinkedListNode<_ISceneObject> objNode;
			_ISceneObject obj;
			_SceneObjectData data;

			if( node.objects != null )
			{
				foreach( int groupIndex in groupIndexes )
				{
					objects = node.objects[ groupIndex ];
					if( objects != null )
					{
						for( objNode = objects.First; objNode != null; objNode = objNode.Next )
						{
							obj = objNode.Value;
							data = obj._SceneData;

							if( !IsObjectsIsMarkForGetObjects( data ) )
							{
								MarkObjectAsEnumeratedForGetObjects( data );

								//filter objects
								if( !fullContains )
								{
									if( fastCheck )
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
								resultObjects.Add( obj );
							}
						}
					}
				}
			}

			if( node.children != null )
			{
				foreach( Node child in node.children )
				{
					if( child != null )
					{
						//optimization
						bool haveObjectsOfGroup = false;
						foreach( int groupIndex in groupIndexes )
						{
							if( child.insideSceneObjectsCount[ groupIndex ] != 0 )
							{
								haveObjectsOfGroup = true;
								break;
							}
						}
						if( haveObjectsOfGroup )
						{
							if( fullContains )
								GetNodeObjects( child, true, ref frustum, fastCheck, groupIndexes, resultObjects );
							else
							{
								bool nodeIsIntersects;
								if( fastCheck )
									nodeIsIntersects = frustum.IsIntersects( ref child.bounds );
								else
									nodeIsIntersects = frustum.IsIntersectsFast( ref child.bounds );

								if( nodeIsIntersects )
								{
									Bounds bounds = child.bounds;

									bool childNodeCompleteInside;
									if( fastCheck )
									{
										// The node is taken as completely inside when all eight
										// corners of its bounds pass the frustum test; its subtree
										// then skips per-object tests.
										childNodeCompleteInside =
											frustum.IsIntersects( new Vec3( bounds.Minimum.X, bounds.Minimum.Y, bounds.Minimum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Minimum.X, bounds.Minimum.Y, bounds.Maximum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Minimum.X, bounds.Maximum.Y, bounds.Minimum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Minimum.X, bounds.Maximum.Y, bounds.Maximum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Maximum.X, bounds.Minimum.Y, bounds.Minimum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Maximum.X, bounds.Minimum.Y, bounds.Maximum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Maximum.X, bounds.Maximum.Y, bounds.Minimum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Maximum.X, bounds.Maximum.Y, bounds.Maximum.Z ) );
									}
									else
									{
										childNodeCompleteInside =
											frustum.IsIntersects( new Vec3( bounds.Minimum.X, bounds.Minimum.Y, bounds.Minimum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Minimum.X, bounds.Minimum.Y, bounds.Maximum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Minimum.X, bounds.Maximum.Y, bounds.Minimum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Minimum.X, bounds.Maximum.Y, bounds.Maximum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Maximum.X, bounds.Minimum.Y, bounds.Minimum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Maximum.X, bounds.Minimum.Y, bounds.Maximum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Maximum.X, bounds.Maximum.Y, bounds.Minimum.Z ) ) &&
											frustum.IsIntersects( new Vec3( bounds.Maximum.X, bounds.Maximum.Y, bounds.Maximum.Z ) );
									}

									GetNodeObjects( child, childNodeCompleteInside, ref frustum, fastCheck, groupIndexes, resultObjects );
								}
							}
						}
					}
				}
			}
		}

		protected override void OnGetObjects( ref Frustum frustum, bool fastCheck, _SceneObjectGroups group, GetObjectsDelegate callback )
		{
			if( rebuildTreeDirty )
				RebuildTree();

			List<_ISceneObject> nodeObjs = pool_ISceneObjectList.Alloc();
			int[] groupIndexes = GetGroupIndexes( group );
			GetNodeObjects( tree_rootNode, false, ref frustum, fastCheck, groupIndexes, nodeObjs );
			for( int n = 0; n < nodeObjs.Count; n++ )
			{
				_ISceneObject obj = nodeObjs[ n ];
				_SceneObjectData data = obj._SceneData;

				//filter objects
				if( data.isPushed )
				{
					//doesn't support interruption
					callback( obj );
				}
			}
			pool_ISceneObjectList.Free( nodeObjs );
		}

		/// <summary>
		/// Ray walk: keeps every object whose bounds the ray hits, with the hit parameter, and
		/// descends only into children whose bounds the ray hits. There is no full-containment
		/// shortcut here.
		/// </summary>
		void GetNodeObjects( Node node, ref Ray ray, int[] groupIndexes, List<ObjectRayItem> resultObjects )
		{
			LinkedList<_ISceneObject> objects;
			LinkedListNode<_ISceneObject> objNode;
			_ISceneObject obj;
			_SceneObjectData data;

			if( node.objects != null )
			{
				foreach( int groupIndex in groupIndexes )
				{
					objects = node.objects[ groupIndex ];
					if( objects != null )
					{
						for( objNode = objects.First; objNode != null; objNode = objNode.Next )
						{
							obj = objNode.Value;
							data = obj._SceneData;

							if( !IsObjectsIsMarkForGetObjects( data ) )
							{
								MarkObjectAsEnumeratedForGetObjects( data );

								float scale;
								if( data.currentBounds.RayIntersection( ref ray, out scale ) )
								{
									ObjectRayItem item;
									item.obj = obj;
									item.scale = scale;
									resultObjects.Add( item );
								}
							}
						}
					}
				}
			}

			if( node.children != null )
			{
				foreach( Node child in node.children )
				{
					if( child != null )
					{
						//optimization
						bool haveObjectsOfGroup = false;
						foreach( int groupIndex in groupIndexes )
						{
							if( child.insideSceneObjectsCount[ groupIndex ] != 0 )
							{
								haveObjectsOfGroup = true;
								break;
							}
						}
						if( haveObjectsOfGroup )
						{
							if( child.bounds.RayIntersection( ref ray ) )
								GetNodeObjects( child, ref ray, groupIndexes, resultObjects );
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the sign of the scale difference, so 0.3 against 0.7 gives -1 and equal scales
		/// give 0, which sorts hits nearest first.
		/// </summary>
		static int SortComparerObjectByRayScale( ObjectRayItem item1, ObjectRayItem item2 )
		{
			float result = item1.scale - item2.scale;
			if( result < 0 )
				return -1;
			if( result > 0 )
				return 1;
			return 0;
		}

		/// <summary>
		/// Reports ray hits nearest first. The callback returns false to stop, and the result tells
		/// the caller whether enumeration ran to the end.
		/// </summary>
		protected override bool OnGetObjects( ref Ray ray, _SceneObjectGroups group, GetObjectsRayDelegate callback )
		{
			if( rebuildTreeDirty )
				RebuildTree();

			List<ObjectRayItem> nodeObjs = pool_ObjectRayItemList.Alloc();
			int[] groupIndexes = GetGroupIndexes( group );
			GetNodeObjects( tree_rootNode, ref ray, groupIndexes, nodeObjs );

			//sorting by scale. closest first
			ListUtils.SelectionSort( nodeObjs, sortComparerObjectByRayScale );

			// Stays true unless a callback stops the enumeration; objects without isPushed are
			// passed over without a callback.
			bool needObjects = true;
			for( int n = 0; n < nodeObjs.Count; n++ )
			{
				ObjectRayItem item = nodeObjs[ n ];

				//filter objects
				if( item.obj._SceneData.isPushed )
				{
					if( !callback( item.obj, item.scale ) )
					{
						needObjects = false;
						break;
					}
				}
			}
			pool_ObjectRayItemList.Free( nodeObjs );
			return needObjects;
		}

		/// <summary>
		/// Recomputes the union of all object bounds only when flagged dirty. With no objects, the
		/// cleared result is replaced by a zero-size box at the origin, so callers get a point box
		/// rather than cleared bounds.
		/// </summary>
		public override Bounds GetTotalObjectsBounds()
		{
			if( totalObjectsBoundsDirty )
			{
				totalObjectsBounds = Bounds.Cleared;
				foreach( _ISceneObject obj in sceneObjects )
					totalObjectsBounds.Add( obj._SceneData.currentBounds );
				if( totalObjectsBounds.IsCleared() )
					totalObjectsBounds = new Bounds( Vec3.Zero );
				totalObjectsBoundsDirty = false;
			}
			return totalObjectsBounds;
		}

		//

		void RenderNodeDebugInfo( Camera camera, Node node, ref Frustum frustum )
		{
			// Draws this node's bounds in blue, then recurses only into existing children that
			// pass the fast frustum test.
			camera.DebugGeometry.Color = new ColorValue( 0, 0, 1 );
			camera.DebugGeometry.AddBounds( node.bounds );

			if( node.children != null )
			{
				foreach( Node child in node.children )
				{
					if( child != null && frustum.IsIntersectsFast( ref child.bounds ) )
						RenderNodeDebugInfo( camera, child, ref frustum );
				}
			}
		}

		/// <summary>
		/// Adds the base debug drawing, then the octree node boxes inside the camera frustum.
		/// </summary>
		public override void RenderDebugInfo( Camera camera )
		{
			base.RenderDebugInfo( camera );

			Frustum frustum = FrustumUtils.GetFrustumByCamera( camera );
			RenderNodeDebugInfo( camera, tree_rootNode, ref frustum );
		}

		//

		static float AlignValue( float sourceValue, float step )
		{
			// Rounds the magnitude up to the next multiple of step and adds half a step, mirrored
			// for negatives. With step 10, 23 gives 30 + 5 = 35 and -23 gives -35; an exact
			// multiple still steps up, so 20 gives 35.
			float value = sourceValue;
			bool negative = value < 0;
			if( negative )
				value = -value;

			value /= step;
			value = (int)value + 1;
			value *= step;

			value += step * .5f;

			if( negative )
				value = -value;
			return value;
		}

		static float AlignPreviousValue( float sourceValue, float step )
		{
			// Floors to a multiple of step and subtracts half a step: with step 10, 23 gives 15
			// and -23 gives -35.
			float value = (float)Math.Floor( sourceValue / step ) * step;
			value -= step * .5f;
			return value;
		}

		/// <summary>
		/// Finds a cell size, starting from minimalNodeSize and growing by 10% per attempt, for
		/// which the grid over the given bounds stays within maximalNodeCount. On success it sets
		/// the cell size, its reciprocal, the covered volume and the per-axis cell counts.
		/// </summary>
		void CalculateTreeParameters( Bounds bounds )
		{
			Vec3 nodeSize = minimalNodeSize;

			while( true )
			{
				Vec3 min = new Vec3( AlignPreviousValue( bounds.Minimum.X, nodeSize.X ), AlignPreviousValue( bounds.Minimum.Y, nodeSize.Y ), AlignPreviousValue( bounds.Minimum.Z, nodeSize.Z ) );
				// The maximum is pushed out by one extra cell before aligning, leaving headroom on
				// the high side.
				Vec3 max = new Vec3( AlignValue( bounds.Maximum.X + nodeSize.X, nodeSize.X ), AlignValue( bounds.Maximum.Y + nodeSize.Y, nodeSize.Y ), AlignValue( bounds.Maximum.Z + nodeSize.Z, nodeSize.Z ) );

				Bounds size = new Bounds( min, max );

				//check count nodes
				Vec3 s = size.GetSize() / nodeSize;
				// One extra cell per axis; the maximum is then reset from the cell count so the
				// volume is an exact grid. Bounds 0 to 100 with cell 10 give min -5 and max 125,
				// 13 cells plus one is 14, and the maximum becomes 135.
				Vec3i divs = new Vec3i( (int)s.X + 1, (int)s.Y + 1, (int)s.Z + 1 );
				if( divs.X <= 0 )
					divs.X = 1;
				if( divs.Y <= 0 )
					divs.Y = 1;
				if( divs.Z <= 0 )
					divs.Z = 1;

				size.Maximum = size.Minimum + divs.ToVec3() * nodeSize;

				int totalCount = divs.X * divs.Y * divs.Z;

				// An eighth is added as an estimate of the inner nodes above the cells: 14 cells
				// per axis give 2744 plus 343, 3087, under the built-in limit of 15000.
				totalCount += totalCount / 8;

				if( totalCount <= maximalNodeCount )
				{
					tree_nodeSize = nodeSize;
					tree_nodeSizeInverted = 1f / tree_nodeSize;

					tree_cameraBounds = size;
					tree_size = divs;
					break;
				}

				// Too many nodes: enlarge the cells and try again.
				nodeSize *= 1.1f;
			}
		}

		/// <summary>
		/// Reuses a pooled node when one is available, otherwise creates one.
		/// </summary>
		Node AllocNode()
		{
			if( pool_Nodes.Count == 0 )
				pool_Nodes.Push( new Node() );
			return pool_Nodes.Pop();
		}

		void FreeNode( Node node )
		{
			node.Clear();
			pool_Nodes.Push( node );
		}

		/// <summary>
		/// Rebuilds the whole tree for the current objects: unlinks every object, destroys all
		/// nodes, sizes a new grid from the total object bounds plus the indent, and re-inserts
		/// every object.
		/// </summary>
		public override void RebuildTree()
		{
			base.RebuildTree();

			// Cleared before re-insertion because GetCells stops at the root while this flag is
			// set; left set, every object would land there.
			rebuildTreeDirty = false;

			//remove all objects
			foreach( _ISceneObject obj in sceneObjects )
			{
				// Each object is unlinked before the nodes it references are destroyed. Its index
				// box is then reset to Boundsi.Cleared, which the next OnUpdateObject compares
				// against a freshly computed box.
				RemoveObjectFromTree( obj );

				//support for DynamicTree removing from old cells
				obj._SceneData.integerBounds = Boundsi.Cleared;
			}

			//destroy tree
			if( tree_rootNode != null )
				DestroyNode( tree_rootNode );

			//
			//garbage collecting
			if( potentialNodesMarkedForDeletion.Count != 0 )
				Log.Fatal( "OctreeSceneGraph: RebuildTree: potentialNodesMarkedForDeletion.Count != 0." );

			// Total bounds come from the objects in the master list; with none they are a point at
			// the origin, and the indent still gives the grid a volume.
			Bounds bounds = GetTotalObjectsBounds();
			bounds.Expand( nodeBoundsIndents );

			//create tree
			CalculateTreeParameters( bounds );

			tree_rootNode = AllocNode();
			// The root spans the whole grid; children are created only when objects reach them.
			tree_rootNode.Init( null, new Boundsi( Vec3i.Zero, tree_size ) );

			//add all objects
			foreach( _ISceneObject obj in sceneObjects )
				AddObjectToTree( obj );
		}

		/// <summary>
		/// Maps world bounds to grid cells by taking the offset from the grid minimum times the
		/// reciprocal cell size, truncated toward zero. With grid minimum -5 and cell 10, an object
		/// from 12 to 27 maps to cells 1 to 3. The result is only stored and compared for change;
		/// placement itself uses world bounds.
		/// </summary>
		void GetIndexBounds( ref Bounds bounds, out Boundsi indexBounds )
		{
			Vec3 min = bounds.Minimum;
			Vec3 max = bounds.Maximum;

			Vec3 treeMin = tree_cameraBounds.Minimum;

			int minX = (int)( ( min.X - treeMin.X ) * tree_nodeSizeInverted.X );
			int minY = (int)( ( min.Y - treeMin.Y ) * tree_nodeSizeInverted.Y );
			int minZ = (int)( ( min.Z - treeMin.Z ) * tree_nodeSizeInverted.Z );

			int maxX = (int)( ( max.X - treeMin.X ) * tree_nodeSizeInverted.X );
			int maxY = (int)( ( max.Y - treeMin.Y ) * tree_nodeSizeInverted.Y );
			int maxZ = (int)( ( max.Z - treeMin.Z ) * tree_nodeSizeInverted.Z );


			indexBounds = new Boundsi( minX, minY, minZ, maxX, maxY, maxZ );
		}

		/// <summary>
		/// Collects the nodes that store an object with the given bounds. A node keeps the object
		/// when it is an end node, lies inside the bounds, a rebuild is pending, or the object on
		/// any axis exceeds half the node's half size, a quarter of the node. Otherwise it recurses
		/// into each intersected child box, creating children as needed.
		/// </summary>
		void GetCells( Node node, bool fullContains, ref Bounds bounds, List<Node> result )
		{
			bool addThisNode = node.endNode || fullContains || rebuildTreeDirty;
			if( !addThisNode )
			{
				Vec3 objectSize;
				bounds.GetSize( out objectSize );
				// With a node 80 units wide the half size is 40 and the threshold 20, so a 25-unit
				// object stops here instead of spreading over many small nodes.
				if( objectSize.X > node.boundsHalfSize.X * .5f || objectSize.Y > node.boundsHalfSize.Y * .5f || objectSize.Z > node.boundsHalfSize.Z * .5f )
					addThisNode = true;
			}
			if( addThisNode )
			{
				result.Add( node );
				return;
			}

			// Child slots are allocated on the first descent; childrenBounds is non-null here
			// because end nodes returned above.
			if( node.children == null )
				node.children = new Node[ node.childrenBounds.Length ];

			for( int n = 0; n < node.childrenBounds.Length; n++ )
			{
				Bounds childBounds = node.childrenBounds[ n ];

				if( bounds.IsIntersectsBounds( ref childBounds ) )
				{
					Node child = node.children[ n ];
					if( child == null )
					{
						//alloc
						child = AllocNode();
						child.Init( node, node.childrenIndexBounds[ n ] );

						node.children[ n ] = child;
					}

					bool fullContains2 = bounds.IsContainsBounds( ref childBounds );
					GetCells( child, fullContains2, ref bounds, result );
				}
			}
		}

		/// <summary>
		/// An object outside every child box reaches no node, so it falls back to the root and
		/// stays findable.
		/// </summary>
		void GetCells( ref Bounds bounds, List<Node> result )
		{
			GetCells( tree_rootNode, false, ref bounds, result );
			if( result.Count == 0 )
				result.Add( tree_rootNode );
		}

		/// <summary>
		/// Raises the requested group counters and the total on the node and every ancestor up to
		/// the root. The total rises once per group, so it counts memberships rather than objects.
		/// </summary>
		static void IncrementObjectsCount( int[] groupIndexes, Node node )
		{
			Node currentParent = node;
			do
			{
				foreach( int groupIndex in groupIndexes )
				{
					currentParent.insideSceneObjectsCount[ groupIndex ]++;
					currentParent.totalSceneObjectsCount++;
				}

				currentParent = currentParent.parent;
			}
			while( currentParent != null );
		}

		/// <summary>
		/// Inverse of IncrementObjectsCount; it must get the same group indices as the matching
		/// increment for the counters to return to zero.
		/// </summary>
		static void DecrementObjectsCount( int[] groupIndexes, Node node )
		{
			Node currentParent = node;
			do
			{
				foreach( int groupIndex in groupIndexes )
				{
					currentParent.insideSceneObjectsCount[ groupIndex ]--;
					currentParent.totalSceneObjectsCount--;
				}

				currentParent = currentParent.parent;
			}
			while( currentParent != null );
		}

		/// <summary>
		/// Inserts an object into every node returned by GetCells, once per group. Link nodes from
		/// the object's linkedListNodes list are reused in order, and the list grows only when more
		/// links are needed than it holds.
		/// </summary>
		void AddObjectToTree( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;
			Bounds bounds = data.currentBounds;

			//

			//for GetSceneObjectsData list optimization
			if( data.linkedListNodes == null )
				data.linkedListNodes = new List<LinkedListNode<_ISceneObject>>( 4 );

			// Stored so removal decrements with the same groups used here, even if the object's
			// groups change in between.
			int[] groupIndexes = GetGroupIndexes( data.groups );
			data.nodeIndices = groupIndexes;

			List<Node> cells = pool_NodeList.Alloc();
			GetCells( ref bounds, cells );

			//add to objects lists
			int cellListElementIndex = 0;

			// dzNodes records the cells the object was linked into, for RemoveObjectFromTree.
			if( data.dzNodes == null )
				data.dzNodes = new List<Node>();

			for( int n = 0; n < cells.Count; n++ )
			{
				Node cell = cells[ n ];

				//save for GetSceneObjectsData list optimization
				data.dzNodes.Add( cell );

				//

				//update cell's objects count state
				IncrementObjectsCount( groupIndexes, cell );

				//

				if( cell.objects == null )
					cell.objects = new LinkedList<_ISceneObject>[ objectGroupCount ];

				//add to cell's objects lists
				foreach( int groupIndex in groupIndexes )
				{
					// Link nodes are handed out by one running index across all cells and groups:
					// an object in two cells with three groups uses six.
					LinkedListNode<_ISceneObject> node;

					//get LinkedListNode object for add to list
					if( data.linkedListNodes.Count == cellListElementIndex )
						data.linkedListNodes.Add( new LinkedListNode<_ISceneObject>( obj ) );
					node = data.linkedListNodes[ cellListElementIndex ];

					if( cell.objects[ groupIndex ] == null )
						cell.objects[ groupIndex ] = new LinkedList<_ISceneObject>();
					cell.objects[ groupIndex ].AddLast( node );

					cellListElementIndex++;
				}
			}

			pool_NodeList.Free( cells );
		}

		/// <summary>
		/// Queues a node for CollectGarbage at most once; the root is never queued.
		/// </summary>
		void MarkNodeForDeletion( Node node )
		{
			if( node == tree_rootNode )
				return;

			if( !node.markedForDeletion )
			{
				potentialNodesMarkedForDeletion.Add( node );
				node.markedForDeletion = true;
			}
		}

		/// <summary>
		/// Unlinks the object from every node list, decrements counters along each recorded cell's
		/// ancestor chain, then queues cells whose total fell to zero. Needs a prior
		/// AddObjectToTree, which creates the lists read here.
		/// </summary>
		void RemoveObjectFromTree( _ISceneObject obj )
		{
			_SceneObjectData data = obj._SceneData;

			//remove from objects lists
			for( int n = 0; n < data.linkedListNodes.Count; n++ )
			{
				LinkedListNode<_ISceneObject> node = data.linkedListNodes[ n ];
				// Link nodes beyond those used by the last insertion are in no list, so they are
				// skipped.
				if( node.List != null )
					node.List.Remove( node );
			}

			//update cells state
			for( int n = 0; n < data.dzNodes.Count; n++ )
			{
				Node cell = data.dzNodes[ n ];
				DecrementObjectsCount( data.nodeIndices, cell );
			}

			//detect nodes for required deletion
			for( int n = 0; n < data.dzNodes.Count; n++ )
			{
				// Only recorded cells are queued; emptied ancestors are queued later, when
				// DestroyNode removes their last child.
				Node cell = data.dzNodes[ n ];
				if( cell.totalSceneObjectsCount == 0 )
					MarkNodeForDeletion( cell );
			}

			//for GetSceneObjectsData list optimization
			data.dzNodes.Clear();
			data.nodeIndices = null;
		}

		//for CollectGarbage
		void DestroyNode( Node node )
		{
			//remove child nodes
			if( node.children != null )
			{
				// Children go first so the whole subtree returns to the pool. A node with zero
				// total holds no objects anywhere below, so no linked object is lost.
				for( int n = 0; n < node.children.Length; n++ )
				{
					Node child = node.children[ n ];
					if( child != null )
						DestroyNode( child );
				}
			}

			//

			//remove itself from parent
			Node parent = node.parent;
			// Clearing the parent's slot lets GetCells recreate the child later; an empty parent
			// is queued in turn, so collection climbs toward the root.
			if( parent != null )
			{
				for( int n = 0; n < parent.children.Length; n++ )
				{
					if( parent.children[ n ] == node )
						parent.children[ n ] = null;
				}

				//add parent to potentialNodesMarkedForDeletion list
				if( parent.totalSceneObjectsCount == 0 )
					MarkNodeForDeletion( parent );
			}

			//for precise tree garbage collecting
			if( node.markedForDeletion )
			{
				// Taking the node off the pending list keeps CollectGarbage from destroying a
				// pooled node a second time.
				potentialNodesMarkedForDeletion.Remove( node );
				node.markedForDeletion = false;
			}

			//remove root node
			if( node == tree_rootNode )
				tree_rootNode = null;

			FreeNode( node );
		}

		//for precise tree garbage collecting
		void CollectGarbage()
		{
			// Processes the pending list from its end. An empty node is destroyed, which removes
			// it from the list and may queue its parent, while a node that has objects again is
			// just unqueued.
			while( potentialNodesMarkedForDeletion.Count != 0 )
			{
				int index = potentialNodesMarkedForDeletion.Count - 1;
				Node node = potentialNodesMarkedForDeletion[ index ];
				if( node.totalSceneObjectsCount == 0 )
					DestroyNode( node );
				else
				{
					node.markedForDeletion = false;
					potentialNodesMarkedForDeletion.RemoveAt( index );
				}
			}
		}

		/// <summary>
		/// Garbage collection runs after rendering, outside any query walk.
		/// </summary>
		public override void UpdateAfterRendering()
		{
			CollectGarbage();
		}

	}
}
