using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	//Skeletons and animations made in code, saved and loaded, animating mesh objects in the scene.
	[Collection( "Renderer" )]
	public class SkeletonAnimationTests : IDisposable
	{
		string directory = Path.Combine( Path.GetTempPath(), "SkeletonAnimationTests_" + Guid.NewGuid().ToString( "N" ) );
		Form form = new Form();

		public SkeletonAnimationTests()
		{
			Directory.CreateDirectory( directory );
			VirtualFileSystem.ResourceDirectoryPath = directory;
			Assert.True( TestRenderer.Start( form, new Vec2i( 320, 240 ), new TestRenderer.Timer() ) );
			RendererWorld.Instance.RenderWindow.AddViewport( SceneManager.Instance.CreateCamera( "Camera" ) );
		}

		public void Dispose()
		{
			RendererWorld.Shutdown();
			form.Dispose();
			VirtualFileSystem.ResourceDirectoryPath = null;
			Directory.Delete( directory, true );
		}

		//Hips at (0,0,1) with Head 0.5 above it, and "Nod" of 2 seconds that moves the head by 1 along X
		//at its middle
		static Skeleton MakeSkeleton( string name )
		{
			Skeleton skeleton = SkeletonManager.Instance.Create( name );
			Bone hips = skeleton.CreateBone( null, "Hips" );
			hips.Position = new Vec3( 0, 0, 1 );
			Bone head = skeleton.CreateBone( hips, "Head" );
			head.Position = new Vec3( 0, 0, 0.5f );
			skeleton.SetBindingPose();

			NodeAnimationTrack track = skeleton.CreateAnimation( "Nod", 2 ).CreateNodeTrack( head.Handle, head );
			track.CreateNodeKeyFrame( 0 );
			track.CreateNodeKeyFrame( 2 );
			track.CreateNodeKeyFrame( 1 ).Position = new Vec3( 1, 0, 0 );
			return skeleton;
		}

		//a mesh object of a mesh made in code with that skeleton, shown in the scene
		static MeshObject Show( string meshName, string skeletonName )
		{
			Mesh mesh = MeshManager.Instance.GetByName( meshName );
			if( mesh == null )
			{
				mesh = MeshManager.Instance.CreateManual( meshName );
				mesh.CreateSubMesh().MaterialName = "BaseWhite";
				mesh.SetBoundsAndRadius( new Bounds( new Vec3( -1, -1, 0 ), new Vec3( 1, 1, 2 ) ), 2 );
				mesh.SkeletonName = skeletonName;
			}
			MeshObject meshObject = SceneManager.Instance.CreateMeshObject( meshName );
			new SceneNode().Attach( meshObject );
			return meshObject;
		}

		static void Render()
		{
			Assert.True( RendererWorld.Instance.RenderFrame() );
		}

		static void AssertNear( Vec3 expected, Vec3 actual )
		{
			Assert.True( expected.Equals( actual, 0.0001f ), string.Format( "expected {0}, got {1}", expected, actual ) );
		}

		[Fact]
		public void ASkeletonMadeInCodeIsSavedLoadedAndAnimatesMeshObjectsInTheScene()
		{
			Skeleton made = MakeSkeleton( "Made" );
			Assert.True( made.Save( Path.Combine( directory, "Walker.skeleton" ) ) );
			made.Dispose();

			Skeleton skeleton = SkeletonManager.Instance.Load( "Walker.skeleton" );
			Assert.Same( skeleton, SkeletonManager.Instance.Load( "walker.skeleton" ) );
			Assert.Equal( new[] { "Hips", "Head" }, skeleton.Bones.Select( b => b.Name ) );
			Assert.Same( skeleton.GetBone( "Hips" ), skeleton.GetBone( "Head" ).Parent );
			AssertNear( new Vec3( 0, 0, 1.5f ), skeleton.GetBone( "Head" ).GetDerivedPosition() );
			Animation nod = skeleton.GetAnimation( "Nod" );
			Assert.Equal( 2, nod.Length );
			Assert.Equal( 3, nod.NodeTracks.Single().GetKeyFramesCount() );

			MeshObject body = Show( "Body", "Walker.skeleton" );
			MeshObject.AnimationState state = body.GetAnimationState( "Nod" );
			Assert.False( state.Enable );
			Assert.True( state.Loop );
			Bone head = body.Skeleton.GetBone( "Head" );

			state.Enable = true;
			state.AddTime( 0.5f );
			Render();
			Assert.Equal( 0.5f, state.TimePosition );
			AssertNear( new Vec3( 0.5f, 0, 1.5f ), head.GetDerivedPosition() );

			//a looping state wraps, one that does not stops at the end
			state.AddTime( 2 );
			Assert.Equal( 0.5f, state.TimePosition );
			Assert.False( state.HasEnded() );
			state.Loop = false;
			state.AddTime( 1 );
			Render();
			Assert.Equal( 1.5f, state.TimePosition );
			AssertNear( new Vec3( 0.5f, 0, 1.5f ), head.GetDerivedPosition() );
			state.AddTime( 1 );
			Assert.Equal( 2, state.TimePosition );
			Assert.True( state.HasEnded() );

			//the instance is posed, the loaded skeleton keeps its binding pose
			AssertNear( new Vec3( 0, 0, 0.5f ), skeleton.GetBone( "Head" ).Position );

			//a second object of the mesh shares the first one's skeleton instance and states
			MeshObject shadow = Show( "Body", null );
			shadow.ShareSkeletonInstanceWith( body );
			Assert.True( shadow.GetAnimationState( "Nod" ).Enable );
			state.TimePosition = 1;
			Render();
			AssertNear( new Vec3( 1, 0, 1.5f ), shadow.Skeleton.GetBone( "Head" ).GetDerivedPosition() );
		}
	}
}
