/*
 * Builds meshes, vertex declarations and hardware buffers through the renderer's managers and
 * checks what comes back: merged geometry, save and load round trips, poses, animations, LOD
 * levels, tangents, bone assignments and buffer locking. MakeSquare gives most tests a two-part
 * unit square, one triangle on the mesh's shared vertices and one on its own, so the results show
 * how shared and own vertex data are joined. Each test starts the renderer on its own DataFolder,
 * and saved files are then loaded by names relative to that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Xunit;

namespace Renderer.Tests
{
	/// <summary>
	/// xUnit runs the tests of one collection one at a time; tests in this collection share the
	/// renderer and its manager singletons.
	/// </summary>
	[Collection( "Renderer" )]
	public class MeshTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test has its own data folder, which
		/// Dispose releases after the test.
		/// </summary>
		DataFolder dataFolder = new DataFolder( nameof( MeshTests ) );

		/// <summary>
		/// Corners of the unit square in the XY plane, in the order that MakeSquare and the
		/// expected geometry refer to.
		/// </summary>
		static readonly Vec3[] corners = { new Vec3( 0, 0, 0 ), new Vec3( 1, 0, 0 ), new Vec3( 0, 1, 0 ), new Vec3( 1, 1, 0 ) };

		public MeshTests()
		{
			Assert.True( dataFolder.StartRenderer() );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
		}

		//position, normal and texture coordinates of a corner of the unit square
		static byte[] Vertex( Vec3 corner )
		{
			// Eight floats, 32 bytes: the position, the normal (0, 0, 1) and texture coordinates
			// equal to the corner's X and Y, matching the offsets 0, 12 and 24 in MakeSquare.
			float[] values = { corner.X, corner.Y, corner.Z, 0, 0, 1, corner.X, corner.Y };
			byte[] bytes = new byte[ values.Length * 4 ];
			// BlockCopy copies the floats' raw bytes in the machine's byte order.
			Buffer.BlockCopy( values, 0, bytes, 0, bytes.Length );
			return bytes;
		}

		//the unit square as two triangles: the first on the mesh's shared vertices, the second on its own
		static Mesh MakeSquare( string name )
		{
			// All three elements use source 0, so one vertex is 12 + 12 + 8 = 32 bytes, as Vertex
			// writes.
			VertexDeclaration declaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
			declaration.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position );
			declaration.AddElement( 0, 12, VertexElementType.Float3, VertexElementSemantic.Normal );
			declaration.AddElement( 0, 24, VertexElementType.Float2, VertexElementSemantic.TextureCoordinates );

			Mesh mesh = MeshManager.Instance.CreateManual( name );
			mesh.SharedVertexData = VertexData.CreateFromList( declaration,
				new List<byte[]> { Vertex( corners[ 0 ] ), Vertex( corners[ 1 ] ), Vertex( corners[ 2 ] ) } );
			SubMesh first = mesh.CreateSubMesh();
			first.UseSharedVertices = true;
			first.IndexData = IndexData.CreateFromList( new List<int> { 0, 1, 2 }, false );
			first.MaterialName = "Red";

			SubMesh second = mesh.CreateSubMesh();
			second.UseSharedVertices = false;
			// The second submesh holds its own copies of corners 2 and 1 plus corner 3, so merged
			// geometry lists corners 2 and 1 twice.
			second.VertexData = VertexData.CreateFromArray( declaration,
				Vertex( corners[ 2 ] ).Concat( Vertex( corners[ 1 ] ) ).Concat( Vertex( corners[ 3 ] ) ).ToArray() );
			second.IndexData = IndexData.CreateFromArray( new int[] { 0, 1, 2 }, 0, 3, false );
			second.MaterialName = "Blue";

			// The bounds span the square at z = 0; the radius of 1.5 is set by hand and checked
			// again after loading.
			mesh.SetBoundsAndRadius( new Bounds( Vec3.Zero, new Vec3( 1, 1, 0 ) ), 1.5f );
			HardwareBufferManager.Instance.DestroyVertexDeclaration( declaration );
			return mesh;
		}

		[Fact]
		public void AMeshMadeInCodeGivesItsGeometryBackAndIsSavedAndLoaded()
		{
			Mesh mesh = MakeSquare( "Square" );
			// The pose moves vertex 1 by (0, 0, 0.5); the same offset is read back from the loaded
			// mesh.
			mesh.CreatePose( 0, "Raised" ).AddVertex( 1, new Vec3( 0, 0, 0.5f ) );
			Animation wave = mesh.CreateAnimation( "Wave", 2 );
			VertexAnimationTrack poses = wave.CreateVertexTrack( 0, VertexAnimationType.Pose );
			// Keys at 0, 0.5 and 1 use the pose at full influence and the key at 2 at half; the
			// loaded track keeps all four times.
			for( int n = 0; n < 3; n++ )
				poses.CreateVertexPoseKeyFrame( n * 0.5f ).AddPoseReference( 0, 1 );
			poses.CreateVertexPoseKeyFrame( 2 ).AddPoseReference( 0, 0.5f );
			float[] raised = { 0, 0, 1, 1, 0, 1, 1, 1, 1 };
			// Three vertices of 12 bytes, one float3 each; locked with Discard and filled whole
			// with the nine floats of raised.
			HardwareVertexBuffer morphBuffer = HardwareBufferManager.Instance.CreateVertexBuffer( 12, 3, HardwareBuffer.Usage.Static );
			Marshal.Copy( raised, 0, morphBuffer.Lock( HardwareBuffer.LockOptions.Discard ), raised.Length );
			morphBuffer.Unlock();
			// The morph track is tied to the second submesh's own vertex data under handle 2; the
			// loaded animation gives back handles 0 and 2 in that order.
			wave.CreateVertexTrack( 2, mesh.SubMeshes[ 1 ].VertexData, VertexAnimationType.Morph ).CreateVertexMorphKeyFrame( 1 ).SetVertexBuffer( morphBuffer );

			Vec3[] positions;
			int[] indices;
			// The two submeshes are joined: the second's indices 0, 1, 2 are shifted by the three
			// vertices before them, to 3, 4, 5.
			mesh.GetSomeGeometry( out positions, out indices );
			Assert.Equal( new[] { corners[ 0 ], corners[ 1 ], corners[ 2 ], corners[ 2 ], corners[ 1 ], corners[ 3 ] }, positions );
			Assert.Equal( new[] { 0, 1, 2, 3, 4, 5 }, indices );

			Assert.True( mesh.Save( Path.Combine( dataFolder.path, "Saved.mesh" ) ) );

			//other engine parts read the file's geometry, which loads it
			Vec3[] loadedPositions;
			int[] loadedIndices;
			// GetData takes the name relative to the data folder and loads Saved.mesh, so the
			// manager then holds it as a mesh apart from the manual Square.
			Assert.True( MeshGeometryReceiver.Instance.GetData( "Saved.mesh", out loadedPositions, out loadedIndices ) );
			Assert.Equal( positions, loadedPositions );
			Assert.Equal( indices, loadedIndices );

			// Lookup by name ignores case: "saved.mesh" finds the mesh whose Name stays
			// "Saved.mesh".
			Mesh loaded = MeshManager.Instance.GetByName( "saved.mesh" );
			Assert.NotSame( mesh, loaded );
			Assert.Equal( "Saved.mesh", loaded.Name );
			Assert.Equal( new[] { "Red", "Blue" }, loaded.SubMeshes.Select( s => s.MaterialName ) );
			Assert.Equal( new[] { true, false }, loaded.SubMeshes.Select( s => s.UseSharedVertices ) );
			Assert.Equal( mesh.Bounds, loaded.Bounds );
			Assert.Equal( 1.5f, loaded.BoundingSphereRadius );
			Assert.Equal( new Vec3( 0, 0, 0.5f ), loaded.GetPose( "Raised" ).GetVertexOffset( 1 ) );
			Animation loadedWave = loaded.GetAnimation( "Wave" );
			Assert.Equal( 2, loadedWave.Length );
			Assert.Equal( new[] { 0, 2 }, loadedWave.VertexTracks.Select( t => t.Handle ) );
			Assert.Equal( new[] { VertexAnimationType.Pose, VertexAnimationType.Morph }, loadedWave.VertexTracks.Select( t => t.AnimationType ).ToArray() );
			VertexAnimationTrack loadedPoses = loadedWave.VertexTracks.First();
			Assert.Equal( new[] { 0, 0.5f, 1, 2 }, Enumerable.Range( 0, 4 ).Select( i => loadedPoses.GetKeyFrame( i ).Time ) );
			//the first three keys keep the same pose reference and the last its other influence: optimising drops one key
			loadedPoses.Optimize();
			Assert.Equal( 3, loadedPoses.GetKeyFramesCount() );
			VertexMorphKeyFrame loadedMorph = loadedWave.VertexTracks.Last().GetKeyFrame( 0 );
			Assert.Equal( 1, loadedMorph.Time );
			HardwareVertexBuffer loadedBuffer = loadedMorph.GetVertexBuffer();
			float[] loadedRaised = new float[ raised.Length ];
			Marshal.Copy( loadedBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly ), loadedRaised, 0, loadedRaised.Length );
			loadedBuffer.Unlock();
			Assert.Equal( raised, loadedRaised );
			// Loading a name that is already loaded returns the same instance.
			Assert.Same( loaded, MeshManager.Instance.Load( "Saved.mesh" ) );

			//a short index list that reaches past 16 bits keeps its values
			int[] far = { 0, 70000, 1 };
			Assert.Equal( far, IndexData.CreateFromArray( far, 0, 3, false ).GetIndices() );
			Assert.Equal( far, IndexData.CreateFromList( far.ToList(), false ).GetIndices() );
		}

		[Fact]
		public void SubMeshesWithCollisionDisabledStaySoInTheFileAndAreLeftOutOfCollisionGeometry()
		{
			Mesh mesh = MakeSquare( "Square" );
			// Only the first submesh, the triangle on the shared vertices, is left out of
			// collision.
			mesh.SubMeshes[ 0 ].AllowCollision = false;
			Assert.True( mesh.Save( Path.Combine( dataFolder.path, "Wall.mesh" ) ) );

			List<Vec3> positions = null;
			List<int> indices = null;
			// With the last argument true, only submeshes that allow collision contribute, so the
			// result is the second triangle's corners 2, 1, 3 with indices 0, 1, 2; the lists
			// start as null and GetData fills them.
			Assert.True( MeshGeometryReceiver.Instance.GetData( "Wall.mesh", ref positions, ref indices, true ) );
			Assert.Equal( new[] { corners[ 2 ], corners[ 1 ], corners[ 3 ] }, positions );
			Assert.Equal( new[] { 0, 1, 2 }, indices );
			// The loaded mesh keeps the flag, so it was stored in the saved file.
			Assert.False( MeshManager.Instance.GetByName( "Wall.mesh" ).SubMeshes[ 0 ].AllowCollision );

			// With false, both triangles come back, six indices.
			Assert.True( MeshGeometryReceiver.Instance.GetData( "Wall.mesh", ref positions, ref indices, false ) );
			Assert.Equal( 6, indices.Count );
		}

		[Fact]
		public void MissingOrForeignFilesLoadNoMesh()
		{
			File.WriteAllText( Path.Combine( dataFolder.path, "Notes.mesh" ), "not a mesh" );
			Vec3[] positions;
			int[] indices;
			// A text file with a .mesh extension is not taken as a mesh.
			Assert.False( MeshGeometryReceiver.Instance.GetData( "Notes.mesh", out positions, out indices ) );
			Assert.Null( MeshManager.Instance.Load( "Missing.mesh" ) );
			// Saving into a folder that does not exist returns false.
			Assert.False( MakeSquare( "Square" ).Save( Path.Combine( dataFolder.path, "NoSuchFolder", "Square.mesh" ) ) );
		}

		[Fact]
		public void UniqueNamesSkipCreatedAndLoadedMeshesUntilTheyAreDisposed()
		{
			uint count, size, countBefore;
			MeshManager.Instance.GetStatistics( out countBefore, out size );
			Mesh created = MakeSquare( "Box0" );
			// Saved under the bare name Box1, with no extension, so Load can use the same name.
			Assert.True( created.Save( Path.Combine( dataFolder.path, "Box1" ) ) );
			Mesh loaded = MeshManager.Instance.Load( "Box1" );
			MeshManager.Instance.GetStatistics( out count, out size );
			// Both the manual mesh and the loaded one count in the manager's statistics.
			Assert.Equal( countBefore + 2, count );

			// GetUniqueName returns the lowest Box{n} the manager does not hold: Box0 and Box1 are
			// taken, so Box2; each Dispose frees its name again.
			Assert.Equal( "Box2", MeshManager.Instance.GetUniqueName( "Box" ) );
			loaded.Dispose();
			Assert.Equal( "Box1", MeshManager.Instance.GetUniqueName( "Box" ) );
			created.Dispose();
			Assert.Equal( "Box0", MeshManager.Instance.GetUniqueName( "Box" ) );
			Assert.Null( MeshManager.Instance.GetByName( "Box0" ) );
		}

		[Fact]
		public void BoneAssignmentsComeBackOneRecordPerVertex()
		{
			SubMesh subMesh = MakeSquare( "Square" ).SubMeshes[ 1 ];
			// The arguments are vertex index, bone index and weight, so vertex 1 gets bones 2 and
			// 3.
			subMesh.AddBoneAssignment( 1, 2, 0.25f );
			subMesh.AddBoneAssignment( 1, 3, 0.75f );
			Mesh.BoneAssignmentItem[][] assignments = subMesh.GetBoneAssignments();
			// There is one array per vertex of the submesh's three, empty where no bone is
			// assigned.
			Assert.Equal( new[] { 0, 2, 0 }, assignments.Select( a => a.Length ) );
			Assert.Equal( new[] { 2, 3 }, assignments[ 1 ].Select( a => a.BoneIndex ) );
			Assert.Equal( new[] { 0.25f, 0.75f }, assignments[ 1 ].Select( a => a.Weight ) );
			subMesh.ClearBoneAssignments();
			Assert.All( subMesh.GetBoneAssignments(), a => Assert.Empty( a ) );
		}

		[Fact]
		public void APlaneHasAVertexPerGridPointAndTwoTrianglesPerCellFacingItsNormal()
		{
			// A plane with normal +Z and distance -5 lies at z = 5, as the bounds show; 40 by 20
			// is the full size and 4 by 2 the segment counts.
			Mesh plane = MeshManager.Instance.CreatePlane( "Ground", new Plane( new Vec3( 0, 0, 1 ), -5 ), new Vec2( 40, 20 ),
				new Vec2i( 4, 2 ), true, 1, new Vec2( 1, 1 ), new Vec3( 0, 1, 0 ) );
			Vec3[] positions, normals;
			Vec2[] texCoords;
			int[] indices;
			plane.GetSomeGeometry( out positions, out normals, out texCoords, out indices );

			// (4 + 1) by (2 + 1) grid points give 15 vertices; 8 cells of two triangles with three
			// indices each give 48.
			Assert.Equal( 5 * 3, positions.Length );
			Assert.Equal( 4 * 2 * 6, indices.Length );
			Assert.Equal( new Bounds( -20, -10, 5, 20, 10, 5 ), plane.Bounds );
			Assert.All( normals, n => Assert.Equal( new Vec3( 0, 0, 1 ), n ) );
			// Each triangle's (b - a) x (c - a) must have a positive Z, meaning counter-clockwise
			// seen from +Z, facing the normal.
			for( int n = 0; n < indices.Length; n += 3 )
			{
				Vec3 a = positions[ indices[ n ] ], b = positions[ indices[ n + 1 ] ], c = positions[ indices[ n + 2 ] ];
				Assert.True( Vec3.Cross( b - a, c - a ).Z > 0 );
			}

			//a curved plane keeps the rows asked for
			Mesh sky = MeshManager.Instance.CreateCurvedIllusionPlane( "Sky", new Plane( new Vec3( 0, -1, 0 ), 100 ),
				new Vec2( 400, 400 ), 10, new Vec2i( 4, 4 ), false, 1, new Vec2( 1, 1 ), new Vec3( 0, 0, 1 ), Quat.Identity, 2 );
			// Four segments each way, but with the last argument 2 only two rows are kept: 5 by 3
			// vertices and 4 by 2 cells, the same counts as the flat plane.
			sky.GetSomeGeometry( out positions, out indices );
			Assert.Equal( 5 * 3, positions.Length );
			Assert.Equal( 4 * 2 * 6, indices.Length );
			Assert.Equal( "Sky", MeshManager.Instance.GetByName( "sky" ).Name );
		}

		[Fact]
		public void GeneratedLevelsOfDetailHaveFewerIndicesEachAndManualLevelsCountTheirMesh()
		{
			Mesh plane = MeshManager.Instance.CreatePlane( "Ground", new Plane( new Vec3( 0, 0, 1 ), 0 ), new Vec2( 10, 10 ),
				new Vec2i( 8, 8 ), true, 1, new Vec2( 1, 1 ), new Vec3( 0, 1, 0 ) );
			// Two generated levels from depths 10 and 20 with a proportional reduction of 0.5;
			// level 0 at depth 0 stays the full mesh.
			plane.GenerateLodLevels( new float[] { 10, 20 }, ProgressiveMeshVertexReductionQuota.Proportional, 0.5f );
			Assert.False( plane.IsLodManual() );
			Assert.Equal( new float[] { 0, 10, 20 }, plane.GetLodLevels().Select( l => l.FromDepth ) );
			// 8 by 8 cells, two triangles each, three indices per triangle: 384.
			Assert.Equal( 384, plane.GetIndicesCount( 0 ) );
			Assert.InRange( plane.GetIndicesCount( 1 ), 1, 383 );
			// Each level must have fewer indices than the one before, but at least one.
			Assert.InRange( plane.GetIndicesCount( 2 ), 1, plane.GetIndicesCount( 1 ) - 1 );

			// Creates the mesh "Far" that the manual level refers to.
			MakeSquare( "Far" );
			plane.CreateManualLodLevel( 50, "Far" );
			Assert.True( plane.IsLodManual() );
			Assert.Equal( "Far", plane.GetLodLevels()[ 1 ].ManualName );
			// Level 1 now counts the indices of Far, the square's 3 + 3.
			Assert.Equal( 6, plane.GetIndicesCount( 1 ) );
		}

		[Fact]
		public void TangentsFollowTheTextureUAxisWithTheirParityInW()
		{
			Mesh mesh = MakeSquare( "Square" );
			VertexDeclaration declaration = mesh.SharedVertexData.VertexDeclaration;
			// Only position, normal and texture coordinates exist before tangents are built.
			Assert.Equal( 3, declaration.Elements.Length );
			// Asks for tangents in the Tangent semantic; the element expected afterwards is Float4
			// with the parity in W.
			mesh.BuildTangentVectors( VertexElementSemantic.Tangent, 0, 0, true );

			VertexElement tangent = declaration.Elements[ declaration.FindElementBySemantic( VertexElementSemantic.Tangent ) ];
			Assert.Equal( VertexElementType.Float4, tangent.Type );
			HardwareVertexBuffer buffer = mesh.SharedVertexData.VertexBufferBinding.GetBuffer( tangent.Source );
			float[] values = new float[ 3 * 4 ];
			// The 48 bytes from the tangent's offset are read as three Float4 tangents back to
			// back, one per shared vertex.
			Marshal.Copy( buffer.Lock( HardwareBuffer.LockOptions.ReadOnly, tangent.Offset, 48 ), values, 0, 12 );
			buffer.Unlock();
			// Texture U equals position X in Vertex, so every tangent points along +X, with W = 1.
			Assert.Equal( new float[] { 1, 0, 0, 1, 1, 0, 0, 1, 1, 0, 0, 1 }, values );
		}

		[Fact]
		public void AVertexDeclarationKeepsOffsetsAndSizesEachSource()
		{
			VertexDeclaration declaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
			int offset = 0;
			declaration.AddElement( 0, offset, VertexElementType.Float3, VertexElementSemantic.Position );
			// GetTypeSize gives 12 for Float3 and 4 for Color, so the texture coordinates start at
			// 16.
			offset += VertexElement.GetTypeSize( VertexElementType.Float3 );
			declaration.AddElement( 0, offset, VertexElementType.Color, VertexElementSemantic.Diffuse );
			offset += VertexElement.GetTypeSize( VertexElementType.Color );
			declaration.AddElement( 0, offset, VertexElementType.Float2, VertexElementSemantic.TextureCoordinates, 0 );
			// AddElement returns the new element's index, 3 for the fourth; this element starts
			// source 1 at offset 0.
			Assert.Equal( 3, declaration.AddElement( 1, 0, VertexElementType.Float2, VertexElementSemantic.TextureCoordinates, 1 ) );

			Assert.Equal( new[] { 0, 12, 16, 0 }, declaration.Elements.Select( e => e.Offset ) );
			// Source 0 sums to 12 + 4 + 8 = 24 bytes; source 1 holds only the Float2, 8 bytes.
			Assert.Equal( 24, declaration.GetVertexSizeInBytes( 0 ) );
			Assert.Equal( 8, declaration.GetVertexSizeInBytes( 1 ) );

			declaration.RemoveElement( VertexElementSemantic.Diffuse );
			Assert.Equal( 3, declaration.Elements.Length );
			// Without the 4-byte colour, source 0 is 20 bytes.
			Assert.Equal( 20, declaration.GetVertexSizeInBytes( 0 ) );
			HardwareBufferManager.Instance.DestroyVertexDeclaration( declaration );
		}

		[Fact]
		public void LockingARangeWritesOnlyThatRange()
		{
			// Eight vertices of 4 bytes each: 32 bytes.
			HardwareVertexBuffer buffer = HardwareBufferManager.Instance.CreateVertexBuffer( 4, 8, HardwareBuffer.Usage.DynamicWriteOnly );
			Assert.Equal( 32, buffer.GetSizeInBytes() );
			Marshal.Copy( Enumerable.Repeat( (byte)1, 32 ).ToArray(), 0, buffer.Lock( HardwareBuffer.LockOptions.Discard ), 32 );
			buffer.Unlock();

			// Locks 8 bytes from offset 8 and writes 7s there; bytes outside that range keep their
			// 1s, as the read-back shows.
			Marshal.Copy( Enumerable.Repeat( (byte)7, 8 ).ToArray(), 0, buffer.Lock( HardwareBuffer.LockOptions.Normal, 8, 8 ), 8 );
			Assert.True( buffer.IsLocked() );
			buffer.Unlock();
			Assert.False( buffer.IsLocked() );

			byte[] read = new byte[ 32 ];
			Marshal.Copy( buffer.Lock( HardwareBuffer.LockOptions.ReadOnly ), read, 0, 32 );
			buffer.Unlock();
			Assert.Equal( Enumerable.Repeat( (byte)1, 8 ).Concat( Enumerable.Repeat( (byte)7, 8 ) ).Concat( Enumerable.Repeat( (byte)1, 16 ) ), read );
			buffer.Dispose();
		}
	}
}
