/*
 * Builds skeletons, animations and meshes in code and checks how animation states pose a mesh
 * object's skeleton instance when a frame renders. MakeSkeleton gives a two-bone skeleton with a
 * 2-second Nod track on the head. Show puts a mesh object of a skeletal mesh on a new scene node.
 * Render draws one frame, after which the tests compare derived bone positions with AssertNear.
 * The constructor starts the renderer on the data folder's form and adds a camera viewport, and
 * Dispose shuts it down. Further tests cover key-frame order and optimising, merging, mesh vertex
 * animations and animation tree templates.
 */
using System;
using System.IO;
using System.Linq;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	//Skeletons and animations made in code, saved and loaded, animating mesh objects in the scene.
	[Collection( "Renderer" )]
	public class SkeletonAnimationTests : IDisposable
	{
		DataFolder dataFolder = new DataFolder( nameof( SkeletonAnimationTests ) );

		public SkeletonAnimationTests()
		{
			Assert.True( dataFolder.StartRenderer() );
			RendererWorld.Instance.RenderWindow.AddViewport( SceneManager.Instance.CreateCamera( "Camera" ) );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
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
			// Taken after both positions are set, so the binding pose has the head at (0,0,1.5) in
			// skeleton space.
			skeleton.SetBindingPose();

			// The track is tied to the head's handle. The keys at 0 and 2 keep their default
			// position and the key at 1 holds (1,0,0), so the head moves out by 1 and back, as the
			// tests read it: 0.5 out at times 0.5 and 1.5.
			NodeAnimationTrack track = skeleton.CreateAnimation( "Nod", 2 ).CreateNodeTrack( head.Handle, head );
			track.CreateNodeKeyFrame( 0 );
			track.CreateNodeKeyFrame( 2 );
			track.CreateNodeKeyFrame( 1 ).Position = new Vec3( 1, 0, 0 );
			return skeleton;
		}

		//a mesh object of a mesh made in code with that skeleton, shown in the scene
		static MeshObject Show( string meshName, string skeletonName )
		{
			// An existing mesh of that name is reused, so only the first call sets its skeleton
			// name. A later Show of the same mesh with null keeps that skeleton.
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
			// A tolerance of 0.0001 on each component, since blended positions come from float
			// arithmetic.
			Assert.True( expected.Equals( actual, 0.0001f ), string.Format( "expected {0}, got {1}", expected, actual ) );
		}

		[Fact]
		public void ASkeletonMadeInCodeIsSavedLoadedAndAnimatesMeshObjectsInTheScene()
		{
			Skeleton made = MakeSkeleton( "Made" );
			Assert.True( made.Save( Path.Combine( dataFolder.path, "Walker.skeleton" ) ) );
			// Disposed before loading, so the checks below run on a skeleton read back from the
			// file.
			made.Dispose();

			Skeleton skeleton = SkeletonManager.Instance.Load( "Walker.skeleton" );
			// A name that differs only in case gives the same skeleton.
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
			// 0.5 of 2 seconds is halfway to the key at 1, so the head is 0.5 out along X.
			state.AddTime( 0.5f );
			Render();
			Assert.Equal( 0.5f, state.TimePosition );
			AssertNear( new Vec3( 0.5f, 0, 1.5f ), head.GetDerivedPosition() );

			//a looping state wraps, one that does not stops at the end
			state.AddTime( 2 );
			// 0.5 + 2 = 2.5 wraps past the length of 2 to 0.5.
			Assert.Equal( 0.5f, state.TimePosition );
			Assert.False( state.HasEnded() );
			state.Loop = false;
			state.AddTime( 1 );
			Render();
			// 1.5 lies halfway back from the key at 1 (X 1) to the one at 2 (X 0), so X is 0.5.
			Assert.Equal( 1.5f, state.TimePosition );
			AssertNear( new Vec3( 0.5f, 0, 1.5f ), head.GetDerivedPosition() );
			state.AddTime( 1 );
			// 1.5 + 1 would be 2.5, but without looping the time stops at the length, 2.
			Assert.Equal( 2, state.TimePosition );
			Assert.True( state.HasEnded() );

			//the instance is posed, the loaded skeleton keeps its binding pose
			AssertNear( new Vec3( 0, 0, 0.5f ), skeleton.GetBone( "Head" ).Position );

			//a second object of the mesh shares the first one's skeleton instance and states
			MeshObject shadow = Show( "Body", null );
			// Shown with null, the mesh Body is reused with Walker.skeleton. After sharing, the
			// body's states are its own, so Nod is already enabled, and setting the body's time to
			// 1 moves the shared head to X 1.
			shadow.ShareSkeletonInstanceWith( body );
			Assert.True( shadow.GetAnimationState( "Nod" ).Enable );
			state.TimePosition = 1;
			Render();
			AssertNear( new Vec3( 1, 0, 1.5f ), shadow.Skeleton.GetBone( "Head" ).GetDerivedPosition() );
		}

		[Fact]
		public void AKeyFrameAtATimeAlreadyTakenComesAfterTheOneThere()
		{
			Skeleton skeleton = MakeSkeleton( "Steps.skeleton" );
			NodeAnimationTrack track = skeleton.GetAnimation( "Nod" ).NodeTracks.Single();
			// A second key at time 1 goes after the first one there. That makes four keys: 0, 1
			// with X 1, 1 with X 3, and 2.
			track.CreateNodeKeyFrame( 1 ).Position = new Vec3( 3, 0, 0 );
			Assert.Equal( 4, track.GetKeyFramesCount() );

			MeshObject body = Show( "Body", "Steps.skeleton" );
			MeshObject.AnimationState state = body.GetAnimationState( "Nod" );
			state.Enable = true;
			Bone head = body.Skeleton.GetBone( "Head" );
			//up to the time the first key frame there holds; after it the later one, on towards the key at 2
			state.TimePosition = 0.5f;
			Render();
			// At 0.5 the head is halfway from the key at 0 to the first key at 1, so X is 0.5.
			AssertNear( new Vec3( 0.5f, 0, 1.5f ), head.GetDerivedPosition() );
			state.TimePosition = 1;
			Render();
			// Exactly at 1 the first key there holds, so X is 1, not 3.
			AssertNear( new Vec3( 1, 0, 1.5f ), head.GetDerivedPosition() );
			state.TimePosition = 1.5f;
			Render();
			// At 1.5 it is halfway from the later key at 1 (X 3) to the key at 2 (X 0), so X is
			// 1.5.
			AssertNear( new Vec3( 1.5f, 0, 1.5f ), head.GetDerivedPosition() );

			//optimising drops the middle one of five equal key frames in a row
			NodeAnimationTrack still = skeleton.CreateAnimation( "Still", 4 ).CreateNodeTrack( 0, skeleton.GetBone( "Hips" ) );
			for( int n = 0; n < 5; n++ )
				still.CreateNodeKeyFrame( n );
			still.Optimize();
			Assert.Equal( 4, still.GetKeyFramesCount() );
		}

		[Fact]
		public void OnlyEnabledStatesMoveBonesByTheirWeightsAndBlendMasks()
		{
			//"Lean" moves the hips by 2 along Y all through
			Skeleton skeleton = MakeSkeleton( "Blend.skeleton" );
			Bone skeletonHips = skeleton.GetBone( "Hips" );
			// Lean has one key, at 0, and the results below show the hips held at (0,2,0)
			// throughout.
			skeleton.CreateAnimation( "Lean", 2 ).CreateNodeTrack( skeletonHips.Handle, skeletonHips ).CreateNodeKeyFrame( 0 ).Position =
				new Vec3( 0, 2, 0 );

			MeshObject body = Show( "Body", "Blend.skeleton" );
			Bone hips = body.Skeleton.GetBone( "Hips" );
			Bone head = body.Skeleton.GetBone( "Head" );
			MeshObject.AnimationState nod = body.GetAnimationState( "Nod" );
			MeshObject.AnimationState lean = body.GetAnimationState( "Lean" );
			nod.TimePosition = 1;
			Render();
			// Nod's time is set, but the state is still disabled, so the head stays at its binding
			// position.
			AssertNear( new Vec3( 0, 0, 1.5f ), head.GetDerivedPosition() );

			nod.Enable = true;
			nod.Weight = 0.5f;
			Render();
			// A weight of 0.5 halves Nod's X of 1 at time 1.
			AssertNear( new Vec3( 0.5f, 0, 1.5f ), head.GetDerivedPosition() );

			//blending by average shares out weights that add up to more than 1; cumulative blending adds them
			nod.Weight = 1;
			lean.Enable = true;
			lean.Weight = 3;
			Render();
			// Weights 1 and 3 add up to 4, so each share is divided by 4. Nod's X of 1 becomes
			// 0.25, and Lean's Y of 2 × 3 becomes 1.5, which the head takes from the hips.
			AssertNear( new Vec3( 0.25f, 1.5f, 1.5f ), head.GetDerivedPosition() );
			body.Skeleton.BlendMode = SkeletonAnimationBlendMode.Cumulative;
			Render();
			// Cumulative blending adds the full amounts: X 1 from Nod and Y 2 × 3 = 6 from Lean.
			AssertNear( new Vec3( 1, 6, 1.5f ), head.GetDerivedPosition() );

			//a bone's blend mask entry scales what the state does to it
			lean.CreateBlendMask( 1 );
			lean.SetBlendMaskEntry( hips.Handle, 0.5f );
			Render();
			// The hips' mask entry of 0.5 halves Lean's 6 to 3. Nod has no mask and still gives X
			// 1.
			AssertNear( new Vec3( 1, 3, 1.5f ), head.GetDerivedPosition() );
			lean.DestroyBlendMask();
			Assert.False( lean.HasBlendMask() );
		}

		[Fact]
		public void MergingTakesTheAnimationsOfASkeletonWhoseBonesMatch()
		{
			Skeleton target = MakeSkeleton( "Target" );
			Skeleton source = SkeletonManager.Instance.Create( "Source" );
			Bone hips = source.CreateBone( null, "Hips" );
			Bone tail = source.CreateBone( hips, "Tail" );
			source.SetBindingPose();
			// The source shares Hips with the target and adds Tail under it, and its Wag animation
			// moves Tail.
			source.CreateAnimation( "Wag", 1 ).CreateNodeTrack( tail.Handle, tail ).CreateNodeKeyFrame( 0 );

			string error;
			Assert.Single( target.Animations );
			// The error text is passed as the message, so a failed merge shows why.
			Assert.True( target.MergeSkeletonAnimations( source, out error ), error );
			Assert.Equal( new[] { "Nod", "Wag" }, target.Animations.Select( a => a.Name ) );
			Assert.True( SkeletonManager.Instance.SaveToFile( target, Path.Combine( dataFolder.path, "Merged.skeleton" ) ) );
			Skeleton merged = SkeletonManager.Instance.Load( "Merged.skeleton" );
			// After a save and a load, the target's bones come first and Tail follows, still under
			// Hips.
			Assert.Equal( new[] { "Hips", "Head", "Tail" }, merged.Bones.Select( b => b.Name ) );
			Assert.Same( merged.GetBone( "Hips" ), merged.GetBone( "Tail" ).Parent );
			Assert.Equal( new[] { "Nod", "Wag" }, merged.Animations.Select( a => a.Name ) );
			// Wag's track uses Tail's handle in the merged skeleton.
			Assert.Equal( merged.GetBone( "Tail" ).Handle, merged.GetAnimation( "Wag" ).NodeTracks.Single().Handle );

			//an animation of the same name is there already
			Assert.False( target.MergeSkeletonAnimations( source, out error ) );
			// Merging the same source a second time fails, and the error names the clashing
			// animation.
			Assert.Contains( "'Wag'", error );

			//a bone of the same name under another parent
			Skeleton other = SkeletonManager.Instance.Create( "Other" );
			other.CreateBone( null, "Head" );
			// Head is at the root here but under Hips in the target, so the merge fails and the
			// error names Head.
			Assert.False( target.MergeSkeletonAnimations( other, out error ) );
			Assert.Contains( "'Head'", error );
		}

		[Fact]
		public void MeshAnimationsHaveVertexTracksAndStatesOfTheirOwn()
		{
			Mesh mesh = MeshManager.Instance.CreateManual( "Blob" );
			mesh.CreateSubMesh().MaterialName = "BaseWhite";
			mesh.CreatePose( 0, "Puffed" ).AddVertex( 0, new Vec3( 0, 0, 1 ) );
			Animation breathe = mesh.CreateAnimation( "Breathe", 1 );

			VertexAnimationTrack morph = breathe.CreateVertexTrack( 1, VertexAnimationType.Morph );
			morph.CreateVertexMorphKeyFrame( 1 ).SetVertexBuffer( HardwareBufferManager.Instance.CreateVertexBuffer( 12, 3, HardwareBuffer.Usage.Static ) );
			morph.CreateVertexMorphKeyFrame( 0 );
			// The frames were created at 1 and then at 0, yet index 1 holds the frame at time 1:
			// frames are kept in time order.
			Assert.Equal( 1, morph.GetKeyFrame( 1 ).Time );
			Assert.Equal( 3, morph.GetKeyFrame( 1 ).GetVertexBuffer().VertexCount );

			//optimising drops the middle one of three key frames in a row with the same pose references
			VertexAnimationTrack poses = breathe.CreateVertexTrack( 2, VertexAnimationType.Pose );
			// Keys at 0, 0.5 and 1 all reference pose 0 with weight 1. Then a second key at 1
			// references it with 0.5, and optimising leaves 3 of these 4.
			for( int n = 0; n < 3; n++ )
				poses.CreateVertexPoseKeyFrame( n * 0.5f ).AddPoseReference( 0, 1 );
			poses.CreateVertexPoseKeyFrame( 1 ).AddPoseReference( 0, 0.5f );
			poses.Optimize();
			Assert.Equal( 3, poses.GetKeyFramesCount() );
			Assert.Equal( new[] { VertexAnimationType.Morph, VertexAnimationType.Pose }, breathe.VertexTracks.Select( t => t.AnimationType ).ToArray() );

			// Blob was made above without a skeleton, so Show reuses it and the mesh object has
			// none.
			MeshObject blob = Show( "Blob", null );
			Assert.Null( blob.Skeleton );
			// The Breathe state has the animation's length of 1.
			Assert.Equal( 1, blob.GetAnimationState( "Breathe" ).Length );
		}

		/// <summary>
		/// A block type with nothing of its own, registered below under the name Swim.
		/// </summary>
		class SwimBlock : AnimationTree.Block
		{
		}

		[Fact]
		public void AnAnimationTreeTemplateNamingAnUnknownBlockTypeDoesNotLoad()
		{
			File.WriteAllText( Path.Combine( dataFolder.path, "Walk.animationTree" ), "Animation Walk\n{\n\tspeed = 1\n}\nOutput\n{\n}\n" );
			// The Swim template's block is named Swim, a type the manager does not know until it
			// is registered.
			File.WriteAllText( Path.Combine( dataFolder.path, "Swim.animationTree" ), "Swim\n{\n}\nOutput\n{\n}\n" );
			AnimationTreeManager manager = AnimationTreeManager.Instance;

			AnimationTree walk = manager.LoadTemplate( "Walk.animationTree", true );
			Assert.NotNull( walk );
			// Templates are cached by name, so a second load returns the same object.
			Assert.Same( walk, manager.LoadTemplate( "Walk.animationTree", true ) );
			Assert.NotNull( manager.LoadForMeshObject( "Walk.animationTree", Show( "Body", null ), true ) );

			Assert.Null( manager.LoadTemplate( "Swim.animationTree", true ) );
			manager.RegisterBlockType( "Swim", typeof( SwimBlock ) );
			Assert.NotNull( manager.LoadTemplate( "Swim.animationTree", true ) );

			manager.ClearCache();
			// ClearCache drops the cached templates, so the next load builds a new one.
			Assert.NotSame( walk, manager.LoadTemplate( "Walk.animationTree", true ) );
		}
	}
}
