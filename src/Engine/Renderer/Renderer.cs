/*
 * Collects debug shapes (wireframe lines for bounds, spheres, cones, capsules, boxes and arrows,
 * plus indexed triangle meshes) into pooled vertex batches and turns them into native renderables
 * queued for drawing. Each shape method breaks down into AddLine calls, and AddLine and
 * AddVertexIndexBuffer fill Item batches split by primitive type, depth flags and capacity.
 * AddRenderablesToRenderQueue maps each Item to a pooled RenderableItem (vertex buffer, material,
 * native renderable), copies the vertices in, queues it, then Clear returns everything to the
 * pools and resets the color to white. A device lost or restored event also clears pending
 * batches, and SDKInfo compares the value reported by a native library with a compiled-in
 * constant.
 */
#region Using Directives

using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Asks the native wrapper library for an SDKs value and treats any value other than the
	/// compiled-in one as fatal.
	/// </summary>
	static class SDKInfo
	{
		/// <summary>
		/// The only value GetSDK accepts from the native call.
		/// </summary>
		const SDKs currentSDK = SDKs.Commercial;

		public enum SDKs
		{
			NonCommercial,
			Indie,
			Commercial,
		}

		[DllImport( "UtilsNativeWrapper", CallingConvention = CallingConvention.Cdecl )]
		static extern int NativeUtils_CheckNativeBridgeObject( IntPtr data );

		/// <summary>
		/// Guards the one-time preload so later GetSDK calls skip it; it is not synchronized.
		/// </summary>
		static bool utilsNativeWrapperLibraryLoaded;

		/// <summary>
		/// The native library is preloaded before the first P/Invoke so the DllImport can resolve,
		/// and the returned int is cast straight to SDKs with no range check.
		/// </summary>
		public static unsafe SDKs GetSDK()
		{
			if( !utilsNativeWrapperLibraryLoaded )
			{
				NativeLibraryManager.PreLoadLibrary( "UtilsNativeWrapper" );
				utilsNativeWrapperLibraryLoaded = true;
			}

			// The argument is a pointer to a stack int holding the pointer size (4 or 8), valid
			// only for the duration of the call.
			int v = sizeof( IntPtr );
			int* p = &v;

			SDKs sdk = (SDKs)NativeUtils_CheckNativeBridgeObject( (IntPtr)p );
			// A mismatch goes through Log.Fatal, and the value is returned only after it passes
			// this check.
			if( sdk != currentSDK )
				Log.Fatal( "EngineApp: Invalid native bridge." );

			return sdk;
		}
	}

	/// <summary>
	/// Buffers debug geometry between frames, where colors and depth flags are captured per vertex
	/// or per batch at the time each Add call is made.
	/// </summary>
	sealed class DebugGeometryImpl : DebugGeometry
	{
		/// <summary>
		/// Capacity of one Item and of each hardware vertex buffer, so any Item always fits its
		/// renderable: 512 lines, or 341 triangles (1023 vertices).
		/// </summary>
		const int BUFFER_VERTEX_COUNT = 1024;

		ColorValue currentColorValue;
		/// <summary>
		/// Packed form of currentColorValue, written into every vertex so it never has to be
		/// converted per vertex.
		/// </summary>
		uint currentColor;
		/// <summary>
		/// The defaults (depth test on, depth write off) are the same values that
		/// RestoreDefaultDepthSettings puts back.
		/// </summary>
		bool currentDepthTest = true;
		bool currentDepthWrite;
		bool specialDepthSettingsActivated;

		//reusable renderables
		Stack<RenderableItem> freeRenderables = new Stack<RenderableItem>( 256 );
		/// <summary>
		/// Renderables in use for the current frame, in the same order as items; Clear moves them
		/// back to freeRenderables.
		/// </summary>
		List<RenderableItem> renderables = new List<RenderableItem>( 256 );

		//items for drawing (path: AddBox -> items -> renderables)
		Stack<Item> freeItems = new Stack<Item>( 256 );
		List<Item> items = new List<Item>( 256 );

		/// <summary>
		/// Static so material names stay unique across all instances of this class.
		/// </summary>
		static int materialsCreateCounter;
		/// <summary>
		/// Set by GenerateRenderables and reset by Clear, so the upload happens at most once
		/// between clears.
		/// </summary>
		bool renderablesGenerated;

		public DebugGeometryImpl()
		{
			InitInternal();
		}

		public void Dispose()
		{
			ShutdownInternal();
		}

		public override ColorValue Color
		{
			get { return currentColorValue; }
			set
			{
				// Skipping equal values avoids calling into the render system when the color has
				// not changed.
				if( currentColorValue == value )
					return;

				currentColorValue = value;
				currentColor = RenderSystem.Instance.ConvertColorValue( ref currentColorValue );
			}
		}

		/// <summary>
		/// Must be paired with RestoreDefaultDepthSettings, because a second call without a restore
		/// is fatal. Only batches started after this call use the new flags.
		/// </summary>
		public override void SetSpecialDepthSettings( bool depthTest, bool depthWrite )
		{
			if( specialDepthSettingsActivated )
				Log.Fatal( "DebugGeometry: SetSpecialDepthSettings: Special settings already activated." );

			specialDepthSettingsActivated = true;
			currentDepthTest = depthTest;
			currentDepthWrite = depthWrite;
		}

		public override void RestoreDefaultDepthSettings()
		{
			if( !specialDepthSettingsActivated )
				Log.Fatal( "DebugGeometry: RestoreDefaultDepthSettings: Nothing to restore. Special settings are not activated." );

			specialDepthSettingsActivated = false;
			currentDepthTest = true;
			currentDepthWrite = false;
		}

		/// <summary>
		/// Draws the 12 edges of the axis-aligned box: four edges at minimum Z, four at maximum Z,
		/// and four vertical edges joining them.
		/// </summary>
		public override void AddBounds( Bounds bounds )
		{
			var minimum = bounds.Minimum;
			var maximum = bounds.Maximum;

			// lower
			AddLine( new Vec3( minimum.X, minimum.Y, minimum.Z ), new Vec3( maximum.X, minimum.Y, minimum.Z ) );
			AddLine( new Vec3( maximum.X, minimum.Y, minimum.Z ), new Vec3( maximum.X, maximum.Y, minimum.Z ) );
			AddLine( new Vec3( maximum.X, maximum.Y, minimum.Z ), new Vec3( minimum.X, maximum.Y, minimum.Z ) );
			AddLine( new Vec3( minimum.X, maximum.Y, minimum.Z ), new Vec3( minimum.X, minimum.Y, minimum.Z ) );
			// upper
			AddLine( new Vec3( minimum.X, minimum.Y, maximum.Z ), new Vec3( maximum.X, minimum.Y, maximum.Z ) );
			AddLine( new Vec3( maximum.X, minimum.Y, maximum.Z ), new Vec3( maximum.X, maximum.Y, maximum.Z ) );
			AddLine( new Vec3( maximum.X, maximum.Y, maximum.Z ), new Vec3( minimum.X, maximum.Y, maximum.Z ) );
			AddLine( new Vec3( minimum.X, maximum.Y, maximum.Z ), new Vec3( minimum.X, minimum.Y, maximum.Z ) );
			// sides
			AddLine( new Vec3( minimum.X, minimum.Y, minimum.Z ), new Vec3( minimum.X, minimum.Y, maximum.Z ) );
			AddLine( new Vec3( maximum.X, minimum.Y, minimum.Z ), new Vec3( maximum.X, minimum.Y, maximum.Z ) );
			AddLine( new Vec3( maximum.X, maximum.Y, minimum.Z ), new Vec3( maximum.X, maximum.Y, maximum.Z ) );
			AddLine( new Vec3( minimum.X, maximum.Y, minimum.Z ), new Vec3( minimum.X, maximum.Y, maximum.Z ) );
		}

		public override void AddSphere( Sphere sphere, int segments )
		{
			// segments must be non-zero; with segments 4, step is π/2, so each of the three great
			// circles (XY, XZ and YZ planes) gets 4 lines.
			float step = ( MathFunctions.PI * 2 ) / segments;
			for( int nAxis = 0; nAxis < 3; nAxis++ )
			{
				Vec3 prevPos = Vec3.Zero;
				// The half-step margin lets the last angle reach about 2π despite float drift,
				// closing the circle: 0, π/2, π, 3π/2, 2π gives 5 points.
				for( float angle = 0; angle < ( ( MathFunctions.PI * 2 ) + step * 0.5f ); angle += step )
				{
					Vec3 currentPos = sphere.Origin;

					switch( nAxis )
					{
					case 0:
						currentPos += new Vec3( MathFunctions.Cos16( angle ), MathFunctions.Sin16( angle ), 0 ) * sphere.Radius;
						break;
					case 1:
						currentPos += new Vec3( MathFunctions.Cos16( angle ), 0, MathFunctions.Sin16( angle ) ) * sphere.Radius;
						break;
					case 2:
						currentPos += new Vec3( 0, MathFunctions.Cos16( angle ), MathFunctions.Sin16( angle ) ) * sphere.Radius;
						break;
					}

					// The first point has no predecessor yet, so it only seeds prevPos.
					if( angle != 0 )
						AddLine( prevPos, currentPos );
					prevPos = currentPos;
				}
			}
		}

		public override void AddCone( Vec3 position, Quat rotation, float length, float radius, int edgeSegments,
			int basicSegments )
		{
			//делл€ каждого ребра к окружности
			var stepEdge = ( MathFunctions.PI * 2 ) / edgeSegments;
			// The minus half-step bound stops before 2π so no edge is drawn twice over angle 0;
			// edgeSegments 4 gives edges at 0, π/2, π and 3π/2.
			for( var curLengthAngle = 0.0f; curLengthAngle < ( ( MathFunctions.PI * 2 ) - stepEdge * 0.5f );
				curLengthAngle += stepEdge )
			{
				//точка к которой тащим ребро. например если наша коническа€ фигура должна быть построена на оси X, то эта точка будет на t€нутом до этой длины радиусе
				//в повороте вокруг этой оси
				var lengthTip = position + rotation * new Vec3(
					length,
					MathFunctions.Cos16( curLengthAngle ) * radius,
					MathFunctions.Sin16( curLengthAngle ) * radius );

				AddLine( position, lengthTip );
			}

			//делаем вторую вещь. это сам базис.
			{
				// The base circle lies at local X equal to length, in the YZ plane, and is rotated
				// by the same rotation as the edges, so the edges end on it.
				var step = ( MathFunctions.PI * 2 ) / basicSegments;
				var prevPos = Vec3.Zero;
				// Same closing rule as in AddSphere: the extra half step includes the 2π point so
				// the last segment meets the first.
				for( var angle = 0.0f; angle < ( ( MathFunctions.PI * 2 ) + step * 0.5f ); angle += step )
				{
					var currentPos = position + rotation * new Vec3( length, MathFunctions.Cos16( angle ) * radius,
						MathFunctions.Sin16( angle ) * radius );

					if( angle != 0.0f )
						AddLine( prevPos, currentPos );

					prevPos = currentPos;
				}
			}
		}

		public override void AddCapsule( Capsule capsule, int segments )
		{
			var capsuleCenter = capsule.GetCenter();

			// Capsule geometry is built along local X and then moved into place by
			// transformMatrix, which combines this rotation with the capsule center.
			var capsuleRotation = Quat.FromDirectionZAxisUp( capsule.GetDirection() );

			var capsuleRadius = capsule.Radius;
			var capsuleLength = capsule.GetLength();

			//transformMatrix is used to draw easier
			var transformMatrix = new Mat4( capsuleRotation.ToMat3(), capsuleCenter );

			// segments must be non-zero; the side lines, the end rings and the cap arcs all use
			// this same angular step.
			var step = ( MathFunctions.PI * 2 ) / segments;

			//draw edges keep the shape
			{
				// Draws segments straight lines parallel to the axis, running from +length/2 to
				// −length/2 on the surface radius.
				for( var angle = 0.0f; angle < ( ( MathFunctions.PI * 2 ) - step * 0.5f ); angle += step )
				{
					var zSin = MathFunctions.Sin16( angle );
					var ySin = MathFunctions.Cos16( angle );

					AddLine( transformMatrix * new Vec3( capsuleLength * .5f, ySin * capsuleRadius, zSin * capsuleRadius ),
						transformMatrix * new Vec3( -capsuleLength * .5f, ySin * capsuleRadius, zSin * capsuleRadius ) );
				}
			}

			//we will loop two times one for each up and down sides
			for( var directionSide = 0; directionSide < 2; directionSide++ )
			{
				// The first pass draws the cap at +length/2 and the second pass draws the cap at
				// −length/2.
				for( var angle = 0.0f; angle < ( ( MathFunctions.PI * 2 ) - step * 0.5f ); angle += step )
				{
					// The second cap starts half a turn later, so its half-circle arcs bulge
					// toward −X instead of +X.
					var plotAngle = angle + ( directionSide != 0 ? ( MathFunctions.PI * 1f ) : 0 );

					var zSin = MathFunctions.Sin16( plotAngle );
					var ySin = MathFunctions.Cos16( plotAngle );
					var zSin2 = MathFunctions.Sin16( plotAngle + step );
					var ySin2 = MathFunctions.Cos16( plotAngle + step );

					// half is +length/2 for the first cap and −length/2 for the second; the
					// translation moves the ring center onto that end.
					var half = capsuleLength * .5f * ( directionSide != 0 ? -1 : 1 );

					var transform = transformMatrix * Mat4.FromTranslate( new Vec3( half, 0, 0 ) );

					AddLine( transform * ( new Vec3( 0, ySin, zSin ) * capsuleRadius ),
						transform * ( new Vec3( 0, ySin2, zSin2 ) * capsuleRadius ) );

					// Only the first half turn of angles draws the arcs in the XZ and XY planes,
					// so each cap gets a half circle in each plane, forming a hemisphere outline
					// on the ring.
					if( angle < ( ( MathFunctions.PI ) - step * 0.5f ) )
					{
						AddLine( transform * ( new Vec3( zSin, 0, ySin ) * capsuleRadius ), transform * ( new Vec3( zSin2, 0, ySin2 ) * capsuleRadius ) );
						AddLine( transform * ( new Vec3( zSin, ySin, 0 ) * capsuleRadius ), transform * ( new Vec3( zSin2, ySin2, 0 ) * capsuleRadius ) );
					}
				}
			}
		}

		/// <summary>
		/// Adds an Box to be rendered.
		/// Note that rendering done by Debug Geometry is not necessarily immediate, 
		/// it may be buffered and issued later for managing render state and objects 
		/// efficiently.
		/// </summary>
		public override void AddBox( Box box )
		{
			// The scratch array is allocated once and reused so that AddBox does not allocate on
			// every call.
			if( tempVec3ArrayForAddBox == null )
				tempVec3ArrayForAddBox = new Vec3[ 8 ];

			// The 12 pairs below assume ToPoints returns one face as points 0–3 and the opposite
			// face as points 4–7, with index k on one face matching k+4 on the other.
			box.ToPoints( ref tempVec3ArrayForAddBox );
			Vec3[] vec = tempVec3ArrayForAddBox;

			AddLine( vec[ 0 ], vec[ 1 ] );
			AddLine( vec[ 1 ], vec[ 2 ] );
			AddLine( vec[ 2 ], vec[ 3 ] );
			AddLine( vec[ 3 ], vec[ 0 ] );
			AddLine( vec[ 4 ], vec[ 5 ] );
			AddLine( vec[ 5 ], vec[ 6 ] );
			AddLine( vec[ 6 ], vec[ 7 ] );
			AddLine( vec[ 7 ], vec[ 4 ] );
			AddLine( vec[ 0 ], vec[ 4 ] );
			AddLine( vec[ 1 ], vec[ 5 ] );
			AddLine( vec[ 2 ], vec[ 6 ] );
			AddLine( vec[ 3 ], vec[ 7 ] );
		}

		Vec3[] tempVec3ArrayForAddBox;

		/// <summary>
		/// The head is a small cone at to, pointing along the from→to direction; noLine draws the
		/// head only.
		/// </summary>
		public override void AddArrow( Vec3 from, Vec3 to, float arrowSize, bool noLine )
		{
			if( !noLine )
				AddLine( from, to );

			var diff = to - from;
			var length = diff.LengthFast();
			diff.Normalize();

			// Caps the head at a third of the shaft, for example length 1.5 with arrowSize 1 gives
			// a head size of 0.5.
			if( length < arrowSize * 3 )
			{
				// Size the head to avoid going beyond the origin
				arrowSize = length * ( 1.0f / 3.0f );
			}

			Quat invRotation;
			// For a nearly vertical direction, yaw is undefined, so a fixed quarter-turn
			// half-angle about Y is used, with the sign taken from diff.Z.
			if( Math.Abs( diff.X ) < 0.001f && Math.Abs( diff.Y ) < 0.001f )
			{
				var v = ( MathFunctions.PI * 0.25f ) * ( diff.Z > 0 ? -1 : 1 );
				invRotation = new Quat( 0, MathFunctions.Sin16( v ), 0, MathFunctions.Cos16( v ) );
			}
			else
			{
				// Otherwise yaw comes from atan2 of Y and X, and pitch from Z against the
				// horizontal length; both are applied as half-angle quaternions and composed as
				// yaw then pitch.
				float z = MathFunctions.ATan16( diff.Y, diff.X );
				float y = -MathFunctions.ATan16( diff.Z, diff.ToVec2().LengthFast() );
				var angle = z * 0.5f;
				invRotation = new Quat( new Vec3( 0, 0, MathFunctions.Sin16( angle ) ), MathFunctions.Cos16( angle ) );
				var angle2 = y * 0.5f;
				invRotation *= new Quat( 0, MathFunctions.Sin16( angle2 ), 0, MathFunctions.Cos16( angle2 ) );
			}

			// Despite its name, cos is the radius of the head base, a sixth of arrowSize.
			float cos = arrowSize / 6.0f;
			float piStep = MathFunctions.PI * 2 / 6;

			// Steps in sixths of a turn, and for each step draws one rim segment of the base ring
			// and one spoke to the tip.
			for( float f = 0; f < Math.PI * 2; f += piStep )
			{
				var basepos1 = new Vec3( -arrowSize, MathFunctions.Cos16( f ) * cos, MathFunctions.Sin16( f ) * cos );
				var basepos2 = new Vec3( -arrowSize, MathFunctions.Cos16( f + piStep ) * cos, MathFunctions.Sin16( f + piStep ) * cos );
				AddLine( to + basepos1 * invRotation, to + basepos2 * invRotation );
				AddLine( to + basepos1 * invRotation, to );
			}
		}

		/// <summary>
		/// Adds a line to be rendered.
		/// 
		/// Note that rendering done by Debug Geometry is not necessarily immediate, 
		/// it may be buffered and issued later for managing render state and objects 
		/// efficiently.
		/// </summary>
		public override unsafe void AddLine( Vec3 start, Vec3 end )
		{
			//get the linelist
			Item item = null;
			// Reuses the last batch only when it is a line batch with the same depth flags and has
			// room for two more vertices, so consecutive lines share one draw.
			if( items.Count != 0 )
			{
				Item lastItem = items[ items.Count - 1 ];
				if( lastItem.type == Item.ItemType.Lines && lastItem.depthTest == currentDepthTest &&
					lastItem.depthWrite == currentDepthWrite && lastItem.vertexCount + 2 <= BUFFER_VERTEX_COUNT )
				{
					item = lastItem;
				}
			}

			//create new item
			if( item == null )
			{
				//get a new item
				if( freeItems.Count == 0 )
					freeItems.Push( new Item() );
				// Pooled items keep their vertex arrays and their old transform, wireframe and
				// culling values; line batches never read those fields.
				item = freeItems.Pop();

				item.type = Item.ItemType.Lines;
				item.depthTest = currentDepthTest;
				item.depthWrite = currentDepthWrite;
				item.vertexCount = 0;

				items.Add( item );
			}

			//add the line
			fixed( Vertex* vertexPtr = item.vertices )
			{
				// vertexCount + 2 never goes past the array end, since the checks above guarantee
				// at most BUFFER_VERTEX_COUNT vertices.
				Vertex* v = vertexPtr + item.vertexCount;
				v->position = start;
				v->color = currentColor;
				v++;
				v->position = end;
				v->color = currentColor;
			}
			item.vertexCount += 2;
		}

		public override unsafe void AddVertexIndexBuffer( IList<Vec3> vertices, IList<int> indices, Mat4 transform, bool wireFrame, bool culling )
		{
			// An index count that is not a multiple of three is fatal; the indices themselves are
			// not range-checked here.
			if( indices.Count % 3 != 0 )
				Log.Fatal( "DebugGeometry: AddVertexIndexBuffer: Invalid index count." );

			// Each call starts a fresh batch (item is null on entry) because transform, wireFrame
			// and culling are stored per batch.
			var triangleCount = indices.Count / 3;

			Item item = null;

			for( var n = 0; n < triangleCount; n++ )
			{
				var i1 = indices[ n * 3 + 0 ];
				var i2 = indices[ n * 3 + 1 ];
				var i3 = indices[ n * 3 + 2 ];

				// Splits when three more vertices would not fit: at 1023 vertices, 1026 is over
				// 1024, so a new batch starts.
				if( item == null || item.vertexCount + 3 > BUFFER_VERTEX_COUNT )
				{
					if( freeItems.Count == 0 )
						freeItems.Push( new Item() );
					item = freeItems.Pop();

					item.type = Item.ItemType.Triangles;
					item.depthTest = currentDepthTest;
					item.depthWrite = currentDepthWrite;
					item.vertexCount = 0;
					// All batches from one call share the same transform, which is applied at draw
					// time, so the vertices stay in their own space.
					item.transform = transform;
					item.wireFrame = wireFrame;
					item.culling = culling;

					items.Add( item );
				}

				fixed( Vertex* vertexPtr = item.vertices )
				{
					Vertex* v = vertexPtr + item.vertexCount;
					v->position = vertices[ i1 ];
					v->color = currentColor;
					v++;
					v->position = vertices[ i2 ];
					v->color = currentColor;
					v++;
					v->position = vertices[ i3 ];
					v->color = currentColor;
				}
				item.vertexCount += 3;
			}
		}

		void InitInternal()
		{
			// Setting the property computes the packed currentColor as well, which is needed
			// before any Add call.
			Color = new ColorValue( 1, 1, 1 );
			RenderSystem.Instance.RenderSystemEvent += RenderSystemEvent;
		}

		unsafe void ShutdownInternal()
		{
			RenderSystem.Instance.RenderSystemEvent -= RenderSystemEvent;
			// Clear runs first so every in-use renderable is back in freeRenderables before the
			// native objects and buffers are released.
			Clear();

			while( freeRenderables.Count != 0 )
			{
				var re = freeRenderables.Pop();
				if( re.renderable != null )
				{
					DebugGeometryRenderable.Delete( re.renderable );
					re.renderable = null;
				}
				if( re.vertexData != null )
				{
					re.vertexData.Dispose();
					re.vertexData = null;
				}
				if( re.material != null )
				{
					re.material.Dispose();
					re.material = null;
				}
			}
		}

		internal unsafe void AddRenderablesToRenderQueue()
		{
			if( !renderablesGenerated )
				GenerateRenderables();

			// Each renderable gets a slightly smaller squared view depth (100, 99.999, 99.998, …),
			// so every one has a distinct value in submission order.
			float maxSquaredDepth = 100;

			foreach( var re in renderables )
			{
				// Renderables with no vertices are skipped and never submitted.
				if( re.vertexData.VertexCount == 0 )
					continue;

				var renderable = re.renderable;
				DebugGeometryRenderable.SetSquaredViewDepth( renderable, maxSquaredDepth );
				// Clear runs after submission, so geometry added afterward goes to the next call,
				// and the color is back to white.
				maxSquaredDepth -= .001f;
				DebugGeometryRenderable.addToCurrentRenderQueue( renderable, InternalRenderQueueGroupID.Queue9 );
			}

			Clear();
		}

		unsafe void GenerateRenderables()
		{
			// Set before the loop, so an early return still counts as generated until the next
			// Clear.
			renderablesGenerated = true;

			foreach( var item in items )
			{
				var renderable = GetFreeRenderable();
				// A failed buffer allocation stops the upload; this item and all later items are
				// not drawn this time.
				if( renderable == null )
					return;
				renderables.Add( renderable );

				PrepareRenderable( item, renderable );

				var vertexData = renderable.vertexData;
				vertexData.VertexCount = item.vertexCount;

				var vb = vertexData.VertexBufferBinding.GetBuffer( 0 );

				// Copies exactly the used vertices; Discard locking lets the driver drop the
				// previous contents of the buffer.
				var size = item.vertexCount * sizeof( Vertex );

				var dest = vb.Lock( HardwareBuffer.LockOptions.Discard, 0, size );

				fixed( Vertex* vertexPtr = item.vertices )
					NativeUtils.CopyMemory( dest, (IntPtr)vertexPtr, size );

				vb.Unlock();
			}
		}

		internal void Clear()
		{
			// Pooled objects are returned, not freed, so both the vertex arrays and the native
			// objects are reused in later frames.
			foreach( var re in renderables )
				freeRenderables.Push( re );
			renderables.Clear();
			renderablesGenerated = false;

			foreach( var item in items )
				freeItems.Push( item );
			items.Clear();

			// Resetting the color here means callers must set it again after each flush.
			Color = new ColorValue( 1, 1, 1 );
		}

		void RenderSystemEvent( RenderSystemEvents name )
		{
			// Drops all pending batches whenever the device is lost or restored.
			if( name == RenderSystemEvents.DeviceRestored || name == RenderSystemEvents.DeviceLost )
				Clear();
		}

		unsafe RenderableItem GetFreeRenderable()
		{
			// Creates a renderable on demand only when the pool is empty; it is pushed and popped
			// again so both paths return through the same Pop.
			if( freeRenderables.Count == 0 )
			{
				var item = new RenderableItem();

				item.vertexData = new VertexData();
				var decl = item.vertexData.VertexDeclaration;
				decl.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position );
				// Color starts at byte offset 12, right after the three floats of position,
				// matching the Vertex struct that is copied raw into the buffer.
				decl.AddElement( 0, 12, VertexElementType.Color, VertexElementSemantic.Diffuse );

				// The buffer is sized to BUFFER_VERTEX_COUNT vertices, so any Item fits in it, and
				// a null buffer means this renderable cannot be created.
				var vertexBuffer = HardwareBufferManager.Instance.CreateVertexBuffer( decl.GetVertexSizeInBytes( 0 ), BUFFER_VERTEX_COUNT, HardwareBuffer.Usage.DynamicWriteOnlyDiscardable, false );
				if( vertexBuffer == null )
				{
					item.vertexData.Dispose();
					return null;
				}

				item.vertexData.VertexBufferBinding.SetBinding( 0, vertexBuffer, true );

				// The counter makes each material name unique, e.g. _DebugGeometryMaterial1, then
				// _DebugGeometryMaterial2.
				materialsCreateCounter++;
				string materialName = string.Format( "_DebugGeometryMaterial{0}", materialsCreateCounter );

				item.material = MaterialManager.Instance.Create( materialName );
				item.material.ReceiveShadows = false;
				Technique tech = item.material.CreateTechnique();
				Pass pass = tech.CreatePass();
				// The pass uses alpha blending with lighting off and fog overridden to none, so
				// colors show as written into the vertices.
				pass.SourceBlendFactor = SceneBlendFactor.SourceAlpha;
				pass.DestBlendFactor = SceneBlendFactor.OneMinusSourceAlpha;
				pass.Lighting = false;
				pass.SetFogOverride( FogMode.None, new ColorValue( 0, 0, 0 ), 0, 0, 0 );

				item.renderable = (DebugGeometryRenderable*)DebugGeometryRenderable.New( (void*)RendererWorld.NativeRoot,
					(void*)item.vertexData.nativeHandle, (void*)item.material.nativeMaterial );
				freeRenderables.Push( item );
			}

			// Callers own the returned item until Clear pushes it back onto the pool.
			return freeRenderables.Pop();
		}

		unsafe void PrepareRenderable( Item item, RenderableItem renderableItem )
		{
			// Pooled renderables serve different items each frame, so depth, culling and polygon
			// mode are reset here every time.
			Pass pass = renderableItem.material.Techniques[ 0 ].Passes[ 0 ];
			pass.DepthCheck = item.depthTest;
			pass.DepthWrite = item.depthWrite;

			switch( item.type )
			{
			case Item.ItemType.Lines:
				{
					// Line vertices are stored as given, so lines get an identity transform and no
					// culling.
					var matrixNativeIdentity = OgreMatrix4.Identity;
					DebugGeometryRenderable.SetRenderOperationAndTransform( renderableItem.renderable,
						RenderOperationType.LineList, ref matrixNativeIdentity );
					pass.CullingMode = CullingMode.None;
					pass.PolygonMode = PolygonMode.Solid;
					break;
				}

			case Item.ItemType.Triangles:
				OgreMatrix4 matrixNative;
				// Triangle batches carry their own Mat4, converted into the native matrix layout;
				// culling is clockwise only when requested, and wireframe switches the polygon
				// mode.
				OgreMatrix4.Convert( ref item.transform, out matrixNative );
				DebugGeometryRenderable.SetRenderOperationAndTransform( renderableItem.renderable,
					RenderOperationType.TriangleList, ref matrixNative );
				pass.CullingMode = item.culling ? CullingMode.Clockwise : CullingMode.None;
				pass.PolygonMode = item.wireFrame ? PolygonMode.Wireframe : PolygonMode.Solid;
				break;
			}
		}

		/// <summary>
		/// Pairs a native renderable with the vertex data and material it was created from; all
		/// three are released together in ShutdownInternal.
		/// </summary>
		class RenderableItem
		{
			public unsafe DebugGeometryRenderable* renderable;
			public VertexData vertexData;
			public Material material;
		}

		/// <summary>
		/// One batch of a single primitive type with fixed depth flags; transform, wireFrame and
		/// culling apply only to Triangles.
		/// </summary>
		class Item
		{
			public enum ItemType
			{
				Lines,
				Triangles,
			}

			public ItemType type;
			public bool depthTest;
			public bool depthWrite;
			public int vertexCount;

			public Mat4 transform;
			public bool wireFrame;
			public bool culling;

			/// <summary>
			/// Allocated once per Item at full capacity and kept across reuse from the freeItems
			/// pool.
			/// </summary>
			public Vertex[] vertices = new Vertex[ BUFFER_VERTEX_COUNT ];
			//array with max vertex count
		}

		/// <summary>
		/// P/Invoke entry points for the native renderable; every call takes the raw pointer stored
		/// in RenderableItem.renderable.
		/// </summary>
		struct DebugGeometryRenderable
		{
			[DllImport( "OgreMain", EntryPoint = "DebugGeometryRenderable_New", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void* New( void* root, void* vertexData, void* materialPtr );
			[DllImport( "OgreMain", EntryPoint = "DebugGeometryRenderable_Delete", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void Delete( void* obj );

			[DllImport( "OgreMain", EntryPoint = "DebugGeometryRenderable_SetSquaredViewDepth", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void SetSquaredViewDepth( void* _this, float value );
			[DllImport( "OgreMain", EntryPoint = "DebugGeometryRenderable_SetRenderOperationAndTransform", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void SetRenderOperationAndTransform( void* _this, RenderOperationType renderOperationType, ref OgreMatrix4 transform );

			[DllImport( "OgreMain", EntryPoint = "DebugGeometryRenderable_addToCurrentRenderQueue", CallingConvention = CallingConvention.Cdecl )]
			public static extern unsafe void addToCurrentRenderQueue( void* _this, InternalRenderQueueGroupID groupId );
		}

		/// <summary>
		/// Layout must match the vertex declaration: position first, then the packed color at
		/// offset 12, since vertices are copied into the buffer byte for byte.
		/// </summary>
		public struct Vertex
		{
			public Vec3 position;
			public uint color;
		}
	}
}
