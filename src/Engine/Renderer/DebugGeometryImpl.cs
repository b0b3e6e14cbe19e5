/*
 * Collects debug drawing requests during a frame and turns them into native line and triangle
 * renderables. Bounds, boxes, spheres, cones, capsules and arrows are broken into AddLine calls,
 * and meshes are stored by the AddVertexIndexBuffer overloads; each request is a pooled
 * DrawRequest that copies the current color and depth flags. Render packs the requests, in the
 * order they were added, into pooled RenderBatch vertex buffers of up to 1024 vertices each. It
 * starts a new batch whenever kind, depth flags or culling change, and after every mesh. It then
 * queues each non-empty batch and recycles everything, which also resets color and depth state to
 * their defaults. Device lost and restored events recycle as well, and Destroy unsubscribes and
 * frees the native handles, vertex data and materials.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Engine.Renderer;
using Engine.MathEx;

namespace Engine.Renderer
{
	sealed class DebugGeometryImpl : Engine.Utils.DebugGeometry
	{
		/// <summary>
		/// Vertex capacity of each batch's hardware buffer and the limit checked while packing; a
		/// line batch therefore holds at most 1022 vertices and a triangle batch at most 1023.
		/// </summary>
		private const int SizeOfPolygonBuffer = 1024;

		ColorValue color;
		/// <summary>
		/// Packed form of color that every request stores; it is kept in step with color by the
		/// Color setter.
		/// </summary>
		uint intColor;
		/// <summary>
		/// Static so the generated material names stay unique across all instances.
		/// </summary>
		static int materialCounter;
		/// <summary>
		/// Set once RenderablesAdd has packed this frame's requests and cleared by RecycleBatches,
		/// so packing happens at most once between recycles.
		/// </summary>
		bool renderablesCached;
		/// <summary>
		/// Scratch array of 8 corners, allocated on first AddBox and reused afterwards.
		/// </summary>
		Vec3[] boxPoints;
		bool depthTest = true;
		bool depthWrite = true;

		/// <summary>
		/// Requests of the current frame are kept in call order in renderables; finished ones go
		/// back to renderablesPool with their buffer references cleared.
		/// </summary>
		Stack<DrawRequest> renderablesPool = new Stack<DrawRequest>( 256 );
		List<DrawRequest> renderables = new List<DrawRequest>( 256 );
		/// <summary>
		/// Batches built for this frame sit in renderables2; the pool keeps their native
		/// renderable, vertex data and material alive for reuse.
		/// </summary>
		Stack<RenderBatch> renderables2Pool = new Stack<RenderBatch>( 256 );
		List<RenderBatch> renderables2 = new List<RenderBatch>( 256 );

		//

		private class DrawRequest
		{
			/// <summary>
			/// Kind decides which of the following fields RenderablesAdd reads; DepthTest2,
			/// DepthWrite2 and PackedColor are a snapshot taken at the moment of the Add call.
			/// </summary>
			public RequestKind Kind;
			public bool DepthTest2;
			public bool DepthWrite2;
			public uint PackedColor;

			//line
			public Vec3 Start;
			public Vec3 End;

			//vertex/index buffer
			public List<Vec3> VertexList;
			/// <summary>
			/// For a mesh request, one of the two pairs is set and the other is null;
			/// RenderablesAdd uses IndexList being non-null to choose the list pair.
			/// </summary>
			public List<int> IndexList;
			public Vec3[] VertexArray;
			public int[] IndexArray;
			public Mat4 Transform;
			public bool CopyData;
			/// <summary>
			/// Holds the wireframe argument; SetupBatch maps true to wireframe polygon mode.
			/// </summary>
			public bool Solid;
			/// <summary>
			/// True makes SetupBatch use clockwise culling; false disables culling.
			/// </summary>
			public bool Culled;

			/// <summary>
			/// Drops the mesh references so a pooled request does not keep caller data alive; the
			/// other fields are overwritten on the next use.
			/// </summary>
			public void ClearBuffers()
			{
				VertexList = null;
				IndexList = null;
				VertexArray = null;
				IndexArray = null;
			}

			public enum RequestKind
			{
				Lines,
				Triangles,
			}
		}

		//

		private struct NativeRenderable
		{
			/// <summary>
			/// Native entry points with raw pointers; an object made by New lives until Delete is
			/// called from DestroyAll.
			/// </summary>
			[DllImport( "OgreNativeWrapper.dll", EntryPoint = "DebugGeometryRenderable_New", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void* DebugGeometryRenderable_New( void* vertexData, void* material );

			[DllImport( "OgreNativeWrapper.dll", EntryPoint = "DebugGeometryRenderable_Delete", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void DebugGeometryRenderable_Delete( void* obj );

			[DllImport( "OgreNativeWrapper.dll", EntryPoint = "DebugGeometryRenderable_SetSquaredViewDepth", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void DebugGeometryRenderable_SetSquaredViewDepth( void* obj, float depth );

			[DllImport( "OgreNativeWrapper.dll", EntryPoint = "DebugGeometryRenderable_SetRenderOperationAndTransform", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void DebugGeometryRenderable_SetRenderOperationAndTransform( void* objPtr, RenderOperationType renderOperationType, ref OgreMatrix4 mat );

			[DllImport( "OgreNativeWrapper.dll", EntryPoint = "DebugGeometryRenderable_addToCurrentRenderQueue", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void DebugGeometryRenderable_addToCurrentRenderQueue( void* obj, void* queue, RenderQueueGroupID renderQueueGroup );
		}

		private class RenderBatch
		{
			/// <summary>
			/// Created in RenderablesAllocate from the native handles of Vertices and
			/// BatchMaterial, so all three belong together and are freed together.
			/// </summary>
			public unsafe NativeRenderable* NativeHandle;
			public VertexData Vertices;
			public Material BatchMaterial;
		}

		//

		public DebugGeometryImpl()
		{
			Init();
		}

		public void Destroy()
		{
			DestroyAll();
		}

		public override ColorValue Color
		{
			get { return color; }
			set
			{
				color = value;
				// Converted once here so AddLine and the mesh overloads can copy a ready uint into
				// each request.
				intColor = RenderSystem.Instance.ConvertColorValue( color );
			}
		}

		public override bool DepthTest
		{
			get { return depthTest; }
			set { depthTest = value; }
		}

		public override bool DepthWrite
		{
			get { return depthWrite; }
			set { depthWrite = value; }
		}

		public override void AddBounds( Bounds bounds )
		{
			// Draws the 12 edges of the axis-aligned box: a face at min Z, a face at max Z, and
			// four edges joining them.
			var min = bounds.Minimum;
			var max = bounds.Maximum;

			// front
			AddLine( new Vec3( min.X, min.Y, min.Z ), new Vec3( max.X, min.Y, min.Z ) );
			AddLine( new Vec3( max.X, min.Y, min.Z ), new Vec3( max.X, max.Y, min.Z ) );
			AddLine( new Vec3( max.X, max.Y, min.Z ), new Vec3( min.X, max.Y, min.Z ) );
			AddLine( new Vec3( min.X, max.Y, min.Z ), new Vec3( min.X, min.Y, min.Z ) );

			// back
			AddLine( new Vec3( min.X, min.Y, max.Z ), new Vec3( max.X, min.Y, max.Z ) );
			AddLine( new Vec3( max.X, min.Y, max.Z ), new Vec3( max.X, max.Y, max.Z ) );
			AddLine( new Vec3( max.X, max.Y, max.Z ), new Vec3( min.X, max.Y, max.Z ) );
			AddLine( new Vec3( min.X, max.Y, max.Z ), new Vec3( min.X, min.Y, max.Z ) );

			// joining edges
			AddLine( new Vec3( min.X, min.Y, min.Z ), new Vec3( min.X, min.Y, max.Z ) );
			AddLine( new Vec3( max.X, min.Y, min.Z ), new Vec3( max.X, min.Y, max.Z ) );
			AddLine( new Vec3( max.X, max.Y, min.Z ), new Vec3( max.X, max.Y, max.Z ) );
			AddLine( new Vec3( min.X, max.Y, min.Z ), new Vec3( min.X, max.Y, max.Z ) );
		}

		/// <summary>
		/// Draw a sphere.
		/// </summary>
		/// <param name="sphere"></param>
		/// <param name="segmentCount"></param>
		public override void AddSphere( Sphere sphere, int segmentCount )
		{
			// Draws three circles, in the XY, XZ and YZ planes. With segmentCount 16 the step is
			// pi/8, and the extra half step lets theta reach 2*pi despite float drift, giving 17
			// points and 16 lines per circle.
			float segmentStep = MathFunctions.PI * 2 / segmentCount;

			for( int p = 0; p < 3; p++ )
			{
				Vec3 vert0 = Vec3.Zero;

				for( float theta = 0; theta < ( MathFunctions.PI * 2 ) + ( segmentStep * 0.5f ); theta += segmentStep )
				{
					Vec3 vert1 = sphere.Origin;
					switch( p )
					{
					case 0:
						vert1 += new Vec3( MathFunctions.Cos16( theta ), MathFunctions.Sin16( theta ), 0 ) * sphere.Radius;
						break;
					case 1:
						vert1 += new Vec3( MathFunctions.Cos16( theta ), 0, MathFunctions.Sin16( theta ) ) * sphere.Radius;
						break;
					case 2:
						vert1 += new Vec3( 0, MathFunctions.Cos16( theta ), MathFunctions.Sin16( theta ) ) * sphere.Radius;
						break;
					}

					// The first point has no predecessor, so the Zero start value of vert0 is
					// never drawn.
					if( theta != 0 )
						AddLine( vert0, vert1 );

					vert0 = vert1;
				}
			}
		}

		/// <summary>
		/// Draw a cone.
		/// </summary>
		/// <param name="vertex"></param>
		/// <param name="qRotation"></param>
		/// <param name="height"></param>
		/// <param name="baseSize"></param>
		/// <param name="numSeg"></param>
		/// <param name="numSegBase"></param>
		public override void AddCone( Vec3 vertex, Quat qRotation, float height,
			float baseSize, int numSeg, int numSegBase )
		{
			// Apex at vertex, base circle at distance height along the rotated local X axis. The
			// minus half step stops the spokes before 2*pi: numSeg 4 gives spokes at 0, pi/2, pi
			// and 3*pi/2. The base ring uses plus half step so it closes back on its first point.
			float arc = MathFunctions.PI * 2 / numSeg;
			float a;

			for( a = 0; a < ( MathFunctions.PI * 2 ) - ( arc * 0.5f ); a += arc )
			{
				Vec3 basePos = vertex + qRotation * new Vec3( height, ( MathFunctions.Cos16( a ) * baseSize ), ( MathFunctions.Sin16( a ) * baseSize ) );
				AddLine( vertex, basePos );
			}

			arc = MathFunctions.PI * 2 / numSegBase;
			Vec3 prev = Vec3.Zero;
			for( a = 0; a < ( MathFunctions.PI * 2 ) + ( arc * 0.5f ); a += arc )
			{
				Vec3 basePos = vertex + qRotation * new Vec3( height, ( MathFunctions.Cos16( a ) * baseSize ), ( MathFunctions.Sin16( a ) * baseSize ) );
				if( a != 0 )
					AddLine( prev, basePos );

				prev = basePos;
			}
		}

		/// <summary>
		/// Draw a capsule.
		/// </summary>
		/// <param name="capsule"></param>
		/// <param name="segmentCount"></param>
		public override void AddCapsule( Capsule capsule, int segmentCount )
		{
			// Local points put the capsule axis along X; transform rotates them by the quaternion
			// built from the capsule direction and moves them to the center.
			var centerPos = capsule.GetCenter();
			var qRotation = Quat.FromDirectionZAxisUp( capsule.GetDirection() );

			float radius = capsule.Radius;
			float _height = capsule.GetLength();
			var transform = new Mat4( qRotation.ToMat3(), centerPos );

			float segmentStep = MathFunctions.PI * 2 / segmentCount;
			// One straight line per step around the cylinder wall, joining the two cap centers'
			// rings.
			for( float a = 0; a < ( MathFunctions.PI * 2 ) - ( segmentStep * 0.5f ); a += segmentStep )
			{
				float sa = MathFunctions.Sin16( a );
				float ca = MathFunctions.Cos16( a );

				AddLine( transform * new Vec3( _height * 0.5f, ca * radius, sa * radius ),
						 transform * new Vec3( -_height * 0.5f, ca * radius, sa * radius ) );
			}

			// Quadrant 0 draws the cap at +half length and quadrant 1 the cap at -half length.
			// Each draws a full ring in the YZ plane and two half-circle arcs.
			for( int quadrant = 0; quadrant < 2; ++quadrant )
			{
				for( float a = 0; a < ( MathFunctions.PI * 2 ) - ( segmentStep * 0.5f ); a += segmentStep )
				{
					// Shifting by pi for quadrant 1 flips the sign of sin, so the XZ arc X =
					// sin(a2)*radius is positive at the + cap and negative at the - cap. Each dome
					// therefore bulges away from the center.
					float a2 = a + ( quadrant != 0 ? MathFunctions.PI : 0f );
					float sa = MathFunctions.Sin16( a2 );
					float ca = MathFunctions.Cos16( a2 );
					float saStep = MathFunctions.Sin16( a2 + segmentStep );
					float caStep = MathFunctions.Cos16( a2 + segmentStep );

					var dstrans = transform * Mat4.FromTranslate( new Vec3( _height * 0.5f * ( quadrant != 0 ? -1f : 1f ), 0f, 0f ) );

					AddLine( dstrans * ( new Vec3( 0f, ca, sa ) * radius ),
						dstrans * ( new Vec3( 0f, caStep, saStep ) * radius ) );

					// Only the first half turn of a is used for the arcs, which makes them half
					// circles.
					if( a < MathFunctions.PI - ( segmentStep * 0.5f ) )
					{
						AddLine( dstrans * ( new Vec3( sa, 0f, ca ) * radius ),
							dstrans * ( new Vec3( saStep, 0f, caStep ) * radius ) );
						AddLine( dstrans * ( new Vec3( sa, ca, 0f ) * radius ),
							dstrans * ( new Vec3( saStep, caStep, 0f ) * radius ) );
					}
				}
			}
		}

		/// <summary>
		/// Add a box to the geometry.
		/// </summary>
		/// <param name="box"></param>
		public override void AddBox( Box box )
		{
			// The edge list treats corners 0 to 3 as one face and 4 to 7 as the other in matching
			// order.
			if( boxPoints == null )
				boxPoints = new Vec3[ 8 ];
			box.ToPoints( ref boxPoints );
			var p = boxPoints;

			// front
			AddLine( p[ 0 ], p[ 1 ] );
			AddLine( p[ 1 ], p[ 2 ] );
			AddLine( p[ 2 ], p[ 3 ] );
			AddLine( p[ 3 ], p[ 0 ] );

			// back
			AddLine( p[ 4 ], p[ 5 ] );
			AddLine( p[ 5 ], p[ 6 ] );
			AddLine( p[ 6 ], p[ 7 ] );
			AddLine( p[ 7 ], p[ 4 ] );

			// joining edges
			AddLine( p[ 0 ], p[ 4 ] );
			AddLine( p[ 1 ], p[ 5 ] );
			AddLine( p[ 2 ], p[ 6 ] );
			AddLine( p[ 3 ], p[ 7 ] );
		}

		/// <summary>
		/// Add a single arrow to the geometry which points to one direction.
		/// </summary>
		/// <param name="startPos"></param>
		/// <param name="endPos"></param>
		/// <param name="totalSize"></param>
		/// <param name="onlyHead"></param>
		public override void AddArrow( Vec3 startPos, Vec3 endPos, float totalSize, bool onlyHead )
		{
			// With onlyHead the shaft is skipped and only the head is drawn at endPos.
			if( !onlyHead )
				AddLine( startPos, endPos );

			Vec3 vOrthonormalized = endPos - startPos;
			float length = vOrthonormalized.LengthFast();
			vOrthonormalized.Normalize();

			// Caps the head length at a third of the arrow length; length 3 with totalSize 2 gives
			// a head of 1.
			if( length < totalSize * 3 )
				totalSize = length * ( 1.0f / 3 );

			Quat quatTemp;
			// Yaw and pitch come from the direction. When X and Y are both under 0.001 the yaw is
			// undefined, so a fixed pitch of plus or minus 90 degrees is used, negative when
			// pointing up, matching the sign of the general branch.
			if( Math.Abs( vOrthonormalized.X ) >= 0.001f || Math.Abs( vOrthonormalized.Y ) >= 0.001f )
			{
				var yaw = MathFunctions.ATan16( vOrthonormalized.Y, vOrthonormalized.X );
				var pitch = -MathFunctions.ATan16( vOrthonormalized.Z, vOrthonormalized.ToVec2().LengthFast() );

				float halfYaw = yaw * 0.5f;
				quatTemp = new Quat( new Vec3( 0, 0, MathFunctions.Sin16( halfYaw ) ), MathFunctions.Cos16( halfYaw ) );

				float halfPitch = pitch * 0.5f;
				quatTemp *= new Quat( 0, MathFunctions.Sin16( halfPitch ), 0, MathFunctions.Cos16( halfPitch ) );
			}
			else
			{
				float sign = vOrthonormalized.Z > 0 ? -1 : 1;
				float halfPitch = MathFunctions.PI / 4 * sign;

				quatTemp = new Quat( 0, MathFunctions.Sin16( halfPitch ), 0, MathFunctions.Cos16( halfPitch ) );
			}

			// The head is a cone of radius totalSize/6 whose base lies totalSize behind endPos
			// along the rotated local X. Each step of pi/3 draws one base edge and one spoke to
			// the tip.
			float segmentLength = totalSize / 6.0f;
			float angleStep = MathFunctions.PI / 3.0f;
			for( float angle = 0; angle < Math.PI * 2; angle += angleStep )
			{
				Vec3 s0 = new Vec3( -totalSize, MathFunctions.Cos16( angle ) * segmentLength, MathFunctions.Sin16( angle ) * segmentLength );
				Vec3 s1 = new Vec3( -totalSize, MathFunctions.Cos16( angle + angleStep ) * segmentLength, MathFunctions.Sin16( angle + angleStep ) * segmentLength );

				AddLine( endPos + s0 * quatTemp, endPos + s1 * quatTemp );
				AddLine( endPos + s0 * quatTemp, endPos );
			}
		}

		/// <summary>
		/// Adds a line to the geometry to be drawn.
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		public override void AddLine( Vec3 start, Vec3 end )
		{
			// Requests are dropped while the device is lost, and no pooled object is taken.
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			if( renderablesPool.Count == 0 )
				renderablesPool.Push( new DrawRequest() );
			var renderable = renderablesPool.Pop();

			renderable.Kind = DrawRequest.RequestKind.Lines;
			// Depth flags and color are copied now, so later changes only affect later requests.
			renderable.DepthTest2 = DepthTest;
			renderable.DepthWrite2 = DepthWrite;
			renderable.PackedColor = intColor;

			renderable.Start = start;
			renderable.End = end;

			renderables.Add( renderable );
		}

		/// <summary>
		/// Without copyInternalData the caller's lists are kept by reference and read at Render
		/// time, so later changes to them show up. With it, they are copied.
		/// </summary>
		public override void AddVertexIndexBuffer( List<Vec3> vertices, List<int> indices, Mat4 mat
			, bool copyInternalData, bool wireframe, bool culling )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			if( renderablesPool.Count == 0 )
				renderablesPool.Push( new DrawRequest() );
			var renderable = renderablesPool.Pop();

			renderable.Kind = DrawRequest.RequestKind.Triangles;
			renderable.DepthTest2 = DepthTest;
			renderable.DepthWrite2 = DepthWrite;
			renderable.PackedColor = intColor;

			renderable.Transform = mat;
			renderable.CopyData = copyInternalData;
			renderable.Solid = wireframe;
			renderable.Culled = culling;

			if( !copyInternalData )
			{
				renderable.VertexList = vertices;
				renderable.IndexList = indices;
			}
			else
			{
				renderable.VertexList = new List<Vec3>( vertices );
				renderable.IndexList = new List<int>( indices );
			}

			// Clearing the array pair keeps a recycled request from taking the wrong path in
			// RenderablesAdd.
			renderable.VertexArray = null;
			renderable.IndexArray = null;

			renderables.Add( renderable );
		}

		public override void AddVertexIndexBuffer( Vec3[] vertices, int[] indices, Mat4 mat
			, bool copyInternalData, bool wireframe, bool culling )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			if( renderablesPool.Count == 0 )
				renderablesPool.Push( new DrawRequest() );
			var renderable = renderablesPool.Pop();

			renderable.Kind = DrawRequest.RequestKind.Triangles;
			renderable.DepthTest2 = DepthTest;
			renderable.DepthWrite2 = DepthWrite;
			renderable.PackedColor = intColor;

			renderable.Transform = mat;
			renderable.CopyData = copyInternalData;
			renderable.Solid = wireframe;
			renderable.Culled = culling;

			if( !copyInternalData )
			{
				renderable.VertexArray = vertices;
				renderable.IndexArray = indices;
			}
			else
			{
				// Clone gives independent arrays; Vec3 is an unmanaged struct, so the element
				// values are copied too.
				renderable.VertexArray = (Vec3[])vertices.Clone();
				renderable.IndexArray = (int[])indices.Clone();
			}

			// The list pair is set to null so RenderablesAdd takes the array path.
			renderable.VertexList = null;
			renderable.IndexList = null;

			renderables.Add( renderable );
		}

		private void Init()
		{
			Color = new ColorValue( 1, 1, 1 );

			// Device events must reach RecycleBatches; DestroyAll removes this handler.
			RenderSystem.Instance.RenderSystemEvent += new RenderSystem.RenderSystemEventDelegate( RenderSystem_RenderSystemEvent );
		}

		private unsafe void DestroyAll()
		{
			// A new delegate for the same target and method compares equal, so this removes the
			// handler added in Init.
			RenderSystem.Instance.RenderSystemEvent -= new RenderSystem.RenderSystemEventDelegate( RenderSystem_RenderSystemEvent );

			// Moves in-use batches into the pool first, so the loop below frees every batch.
			RecycleBatches();

			while( renderables2Pool.Count != 0 )
			{
				var obj = renderables2Pool.Pop();

				if( obj.NativeHandle != null )
				{
					NativeRenderable.DebugGeometryRenderable_Delete( obj.NativeHandle );
					obj.NativeHandle = null;
				}

				if( obj.Vertices != null )
				{
					obj.Vertices.Dispose();
					obj.Vertices = null;
				}

				if( obj.BatchMaterial != null )
				{
					obj.BatchMaterial.Dispose();
					obj.BatchMaterial = null;
				}
			}
		}

		/// <summary>
		/// Packs requests if needed, then queues each non-empty batch in group Queue9. Afterwards
		/// everything is recycled, so requests must be added again every frame. Each batch gets a
		/// squared view depth 0.001 lower than the previous one: 100, 99.999, and so on.
		/// </summary>
		internal unsafe void Render()
		{
			if( !renderablesCached )
				RenderablesAdd();

			RenderQueue queue = SceneManager.Instance.RenderQueue;

			float squaredViewDepth = 100;

			foreach( var obj in renderables2 )
			{
				// The first batch is allocated even when no requests exist, so an empty batch is
				// normal.
				if( obj.Vertices.VertexCount == 0 )
					continue;

				var p = obj.NativeHandle;

				NativeRenderable.DebugGeometryRenderable_SetSquaredViewDepth( p, squaredViewDepth );

				squaredViewDepth -= 0.001f;

				NativeRenderable.DebugGeometryRenderable_addToCurrentRenderQueue( p, (void*)queue.NativeObject, RenderQueueGroupID.Queue9 );
			}

			RecycleBatches();
		}

		/// <summary>
		/// needCreateNew starts true, so the first request configures the first batch. Color is not
		/// part of the batch key because it is written into each vertex.
		/// </summary>
		unsafe void RenderablesAdd()
		{
			renderablesCached = true;

			bool needCreateNew = true;

			DrawRequest.RequestKind lastKind = DrawRequest.RequestKind.Lines;
			bool lastDepthTest = true;
			bool lastDepthWrite = true;
			bool lastCulled = false;

			// If allocation fails, nothing is packed and renderablesCached still stays true until
			// the next recycle.
			RenderBatch batch = RenderablesAllocate();
			if( batch == null )
				return;
			renderables2.Add( batch );

			VertexData vertexData = batch.Vertices;
			HardwareVertexBuffer hwbuf = vertexData.VertexBufferBinding.GetBuffer( 0 );
			vertexData.VertexCount = 0;
			// A discard lock replaces the old contents, which were consumed in an earlier frame.
			byte* bufPtr = (byte*)hwbuf.Lock( HardwareBuffer.LockOptions.Discard ).ToPointer();
			if( bufPtr == null )
				return;

			foreach( var renderable in renderables )
			{
				if( !needCreateNew )
				{
					// A change in kind, depth test, depth write or culling needs a different pass
					// or render operation, so a new batch is set up.
					if( renderable.Kind != lastKind ||
						renderable.DepthTest2 != lastDepthTest ||
						renderable.DepthWrite2 != lastDepthWrite ||
						renderable.Culled != lastCulled )
					{
						needCreateNew = true;
					}
				}

				if( needCreateNew )
				{
					//start a new batch only if the current one already holds geometry
					if( vertexData.VertexCount != 0 )
					{
						// The current batch has geometry, so it is closed and a fresh one takes
						// over; an empty one is simply reconfigured.
						if( !BeginNewBatch( ref batch, ref vertexData, ref hwbuf, ref bufPtr ) )
							return;
					}

					SetupBatch( renderable, batch );

					lastKind = renderable.Kind;
					lastDepthTest = renderable.DepthTest2;
					lastDepthWrite = renderable.DepthWrite2;
					lastCulled = renderable.Culled;
					needCreateNew = false;
				}

				switch( renderable.Kind )
				{
				case DrawRequest.RequestKind.Lines:
					{
						// A line needs 2 free slots. At VertexCount 1022 the check 1024 >= 1024
						// starts a new batch with the same setup.
						if( vertexData.VertexCount + 2 >= SizeOfPolygonBuffer )
						{
							if( !BeginNewBatch( ref batch, ref vertexData, ref hwbuf, ref bufPtr ) )
								return;
							SetupBatch( renderable, batch );
						}

						WriteVertex( ref bufPtr, renderable.Start, renderable.PackedColor );
						WriteVertex( ref bufPtr, renderable.End, renderable.PackedColor );
						vertexData.VertexCount += 2;
					}
					break;

				case DrawRequest.RequestKind.Triangles:
					{
						// Triangles are expanded to non-indexed vertices: each index triple writes
						// its 3 vertices, so shared vertices are repeated.
						int indexCount = renderable.IndexList != null ? renderable.IndexList.Count : renderable.IndexArray.Length;

						for( int index = 0; index < indexCount; index += 3 )
						{
							// At VertexCount 1021, 1024 >= 1024 starts a new batch; at 1020 the
							// triangle still fits and fills 1023 slots.
							if( vertexData.VertexCount + 3 >= SizeOfPolygonBuffer )
							{
								if( !BeginNewBatch( ref batch, ref vertexData, ref hwbuf, ref bufPtr ) )
									return;
								SetupBatch( renderable, batch );
							}

							if( renderable.IndexList != null )
							{
								WriteVertex( ref bufPtr, renderable.VertexList[ renderable.IndexList[ index ] ], renderable.PackedColor );
								WriteVertex( ref bufPtr, renderable.VertexList[ renderable.IndexList[ index + 1 ] ], renderable.PackedColor );
								WriteVertex( ref bufPtr, renderable.VertexList[ renderable.IndexList[ index + 2 ] ], renderable.PackedColor );
							}
							else
							{
								WriteVertex( ref bufPtr, renderable.VertexArray[ renderable.IndexArray[ index ] ], renderable.PackedColor );
								WriteVertex( ref bufPtr, renderable.VertexArray[ renderable.IndexArray[ index + 1 ] ], renderable.PackedColor );
								WriteVertex( ref bufPtr, renderable.VertexArray[ renderable.IndexArray[ index + 2 ] ], renderable.PackedColor );
							}

							vertexData.VertexCount += 3;
						}

						//every mesh uses its own transform, so the next request needs a fresh setup
						needCreateNew = true;
					}
					break;
				}
			}

			// The buffer must be unlocked before the batches are queued in Render.
			hwbuf.Unlock();
		}

		/// <summary>
		/// Unlocks the current buffer, then allocates, registers and locks a fresh batch through
		/// the ref parameters. It returns false if allocation or locking fails, and the caller then
		/// stops packing.
		/// </summary>
		unsafe bool BeginNewBatch( ref RenderBatch batch, ref VertexData vertexData, ref HardwareVertexBuffer hwbuf, ref byte* bufPtr )
		{
			hwbuf.Unlock();

			batch = RenderablesAllocate();
			if( batch == null )
				return false;
			renderables2.Add( batch );

			vertexData = batch.Vertices;
			hwbuf = vertexData.VertexBufferBinding.GetBuffer( 0 );
			vertexData.VertexCount = 0;
			bufPtr = (byte*)hwbuf.Lock( HardwareBuffer.LockOptions.Discard ).ToPointer();
			return bufPtr != null;
		}

		/// <summary>
		/// Writes position then packed color, the element order declared in RenderablesAllocate,
		/// and advances bufPtr past both.
		/// </summary>
		static unsafe void WriteVertex( ref byte* bufPtr, Vec3 position, uint packedColor )
		{
			*(Vec3*)bufPtr = position;
			bufPtr += sizeof( Vec3 );
			*(int*)bufPtr = (int)packedColor;
			bufPtr += 4;
		}

		/// <summary>
		/// Returns batches to their pool with their native resources kept, and clears and pools all
		/// requests. It also resets color to white and both depth flags to true, so state set
		/// before Add calls lasts only until the next Render.
		/// </summary>
		internal void RecycleBatches()
		{
			foreach( var r in renderables2 )
				renderables2Pool.Push( r );
			renderables2.Clear();

			renderablesCached = false;

			foreach( var r in renderables )
			{
				r.ClearBuffers();
				renderablesPool.Push( r );
			}
			renderables.Clear();

			Color = new ColorValue( 1, 1, 1 );
			DepthTest = true;
			DepthWrite = true;
		}

		/// <summary>
		/// Both events discard queued requests and the cached packing; only the event names listed
		/// here have any effect.
		/// </summary>
		private void RenderSystem_RenderSystemEvent( string eventName )
		{
			switch( eventName )
			{
			case "DeviceLost":
			case "DeviceRestored":
				RecycleBatches();
				break;
			}
		}

		/// <summary>
		/// Builds a new batch only when the pool is empty. Each vertex has a Float3 position at
		/// offset 0 and a color at offset 12, in a buffer of SizeOfPolygonBuffer vertices. A null
		/// buffer returns null, which stops packing.
		/// </summary>
		private unsafe RenderBatch RenderablesAllocate()
		{
			if( renderables2Pool.Count == 0 )
			{
				var obj = new RenderBatch();

				//VertexData
				obj.Vertices = new VertexData();
				VertexDeclaration decl = obj.Vertices.VertexDeclaration;
				decl.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position );
				decl.AddElement( 0, 12, VertexElementType.Color, VertexElementSemantic.Diffuse );
				HardwareVertexBuffer buf = HardwareBufferManager.Instance.CreateVertexBuffer( decl.GetVertexSizeInBytes( 0 ), SizeOfPolygonBuffer, HardwareBuffer.Usage.DynamicWriteOnlyDiscardable, false );
				if( buf == null )
				{
					obj.Vertices.Dispose();
					return null;
				}
				obj.Vertices.VertexBufferBinding.SetBinding( 0, buf, true );

				//Material
				materialCounter++;
				// The counter makes each name unique, for example _DebugGeometryMaterial1 and then
				// _DebugGeometryMaterial2.
				string materialName = string.Format( "_DebugGeometryMaterial{0}", materialCounter );
				obj.BatchMaterial = MaterialManager.Instance.Create( materialName );
				obj.BatchMaterial.ReceiveShadows = false;
				Technique t = obj.BatchMaterial.CreateTechnique();
				Pass p = t.CreatePass();
				// The pass uses alpha blending, ignores lighting, fog and shadows, and has its
				// depth and culling settings changed per batch by SetupBatch.
				p.SourceBlendFactor = SceneBlendFactor.SourceAlpha;
				p.DestBlendFactor = SceneBlendFactor.OneMinusSourceAlpha;
				p.Lighting = false;
				p.SetFogOverride( FogMode.None, new ColorValue( 0, 0, 0 ), 0, 0, 0 );

				//native renderable
				obj.NativeHandle = (NativeRenderable*)NativeRenderable.DebugGeometryRenderable_New( (void*)obj.Vertices.nativeHandle, (void*)obj.BatchMaterial.nativeMaterial );

				// Pushing the new object lets the single Pop below serve both the new and the
				// reused case.
				renderables2Pool.Push( obj );
			}

			return renderables2Pool.Pop();
		}

		private unsafe void SetupBatch( DrawRequest request, RenderBatch batch )
		{
			// Uses the only technique and pass created in RenderablesAllocate.
			Pass pass = batch.BatchMaterial.Techniques[ 0 ].Passes[ 0 ];

			pass.DepthCheck = request.DepthTest2;
			pass.DepthWrite = request.DepthWrite2;

			switch( request.Kind )
			{
			case DrawRequest.RequestKind.Lines:
				{
					// Line endpoints are already final positions, so the identity transform is
					// used, with no culling and solid fill.
					var identity = OgreMatrix4.Identity;
					NativeRenderable.DebugGeometryRenderable_SetRenderOperationAndTransform( batch.NativeHandle, RenderOperationType.LineList, ref identity );

					pass.CullingMode = CullingMode.None;
					pass.PolygonMode = PolygonMode.Solid;
				}
				break;

			case DrawRequest.RequestKind.Triangles:
				{
					OgreMatrix4 transform;
					// The whole batch shares this transform, which is why RenderablesAdd gives
					// every mesh its own batch.
					OgreMatrix4.Convert( ref request.Transform, out transform );
					NativeRenderable.DebugGeometryRenderable_SetRenderOperationAndTransform( batch.NativeHandle, RenderOperationType.TriangleList, ref transform );

					pass.CullingMode = request.Culled ? CullingMode.Clockwise : CullingMode.None;
					pass.PolygonMode = request.Solid ? PolygonMode.Wireframe : PolygonMode.Solid;
				}
				break;
			}
		}
	}
}
