using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using Engine.MathEx;

namespace Engine.Renderer
{
	public unsafe class Skeleton
	{
		internal OgreInterop2.NativeSkeleton* nativeSkeletonPtr;
		OgreInterop2.SkeletonInterop* NativePointerSkeleton;
		List<Bone> bones;
		Dictionary<string, Bone> bonesDict;
		List<Bone> bonesRoots;
		List<Animation> animations;
		ReadOnlyCollection<Animation> animationsReadOnly;

		internal Skeleton( OgreInterop2.NativeSkeleton* native, OgreInterop2.SkeletonInterop* nativeSkeleton )
		{
			this.nativeSkeletonPtr = native;
			this.NativePointerSkeleton = nativeSkeleton;
		}

		public void Dispose()
		{
			if( this is SkeletonInstance )
				Log.Fatal( "SkeletonInstance: You cannot to dispose SkeletonInstance." );

			if( NativePointerSkeleton != null )
			{
				//check that world was not destroyed
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

				SkeletonManager.Instance.RemoveFromCache( this );
				OgreInterop2.NativeSkeleton.Delete( nativeSkeletonPtr );
				nativeSkeletonPtr = null;
				NativePointerSkeleton = null;
			}
			GC.SuppressFinalize( this );
		}

		public string Name
		{
			get { return OgreInterop2.NativeBridge.ReadOutString( OgreInterop2.SkeletonInterop.getName( NativePointerSkeleton ) ); }
		}

		public List<Bone> Bones
		{
			get
			{
				if( bones == null )
					GenerateBonesList();
				return bones;
			}
		}

		public Bone GetBone( string name )
		{
			if( bonesDict == null )
				GenerateBonesList();

			Bone bone;
			if( bonesDict.TryGetValue( name, out bone ) )
				return bone;
			return null;
		}

		public List<Bone> RootBones
		{
			get
			{
				if( bonesRoots == null )
					GenerateBonesList();

				return bonesRoots;
			}
		}

		public bool Save(string realFileName)
		{
IntPtr error;
			bool result = OgreInterop2.SkeletonInterop.save( NativePointerSkeleton, realFileName, out error );

			var errorStr = OgreInterop2.NativeBridge.ReadOutString( error );
			if( errorStr != null )
				Log.Warning( string.Format("Skeleton: Save: {0}", errorStr));

			return result;
		}

		public bool Reload()
		{
			//cleare bones
			bones = null;
			bonesDict = null;
			bonesRoots = null;
			//cleare animations
			animations = null;
			animationsReadOnly = null;

			bool ok;
			{
				IntPtr exceptionString;
				ok = OgreInterop2.SkeletonInterop.reload( NativePointerSkeleton, out exceptionString );
				var error = OgreInterop2.NativeBridge.ReadOutString( exceptionString );

				if( !ok )
				{
					if( error == null )
						error = "Unknown exception";
					Log.Warning( "Mesh: Unable to reload skeleton \"{0}\" ({1}).", Name, error );
				}
			}

			return ok;
		}

		Bone FindNativeBone( OgreInterop2.NativeBone* find )
		{
			foreach( Bone b in bones )
			{
				if( b.nativeBone == find )
					return b;
			}
			return null;
		}

		void GenerateBonesList()
		{
			int boneCount = OgreInterop2.SkeletonInterop.getNumBones( NativePointerSkeleton );
			bones = new List<Bone>( boneCount );
			bonesDict = new Dictionary<string, Bone>( boneCount );
			bonesRoots = new List<Bone>();

			//create bones
			for( ushort n = 0; n < boneCount; n++ )
			{
				OgreInterop2.NativeBone* nativeBone = (OgreInterop2.NativeBone*)OgreInterop2.SkeletonInterop.getBone( NativePointerSkeleton, n );
				Bone bone = new Bone( this, nativeBone );
				bones.Add( bone );
				bonesDict.Add( bone.Name, bone );
			}

			//init relations
			foreach( Bone bone in bones )
			{
				OgreInterop2.NativeBone* nativeParent = (OgreInterop2.NativeBone*)OgreInterop2.NativeBone.getParent( bone.nativeBone );
				if( nativeParent != null )
				{
					Bone parent = FindNativeBone( nativeParent );
					if( parent != null )
					{
						bone.parent = parent;
						parent.children.Add( bone );
					}

					if( bone.Parent == null )
						Log.Fatal( "Skeleton.GenerateBonesList: bone.Parent == null." );
				}
				else
				{
					if( bone.Parent != null )
						Log.Fatal( "Skeleton.GenerateBonesList: bone.Parent != null." );
				}
			}
			foreach( Bone bone in bones )
			{
				if( bone.parent == null )
					bonesRoots.Add( bone );
			}
		}

		public Bone CreateBone( Bone parent, string name )
		{
			if( bones == null )
				GenerateBonesList();

			//create native bone
			OgreInterop2.NativeBone* bone = (OgreInterop2.NativeBone*)OgreInterop2.SkeletonInterop.createBone( NativePointerSkeleton, name );
			//create managed bone
			Bone newBone = new Bone( this, bone );

			//setup parent
			if( parent != null )
			{
				OgreInterop2.NativeBone.addChild( parent.nativeBone, bone );
				newBone.parent = parent;
				parent.children.Add( newBone );
			}

			bones.Add( newBone );
			bonesDict.Add( newBone.Name, newBone );
			if( parent == null )
				bonesRoots.Add( newBone );

			return newBone;
		}

		public SkeletonAnimationBlendMode BlendMode
		{
			get { return OgreInterop2.SkeletonInterop.getBlendMode( NativePointerSkeleton ); }
			set { OgreInterop2.SkeletonInterop.setBlendMode( NativePointerSkeleton, value ); }
		}

		public void SetBindingPose()
		{
			OgreInterop2.SkeletonInterop.setBindingPose( NativePointerSkeleton );
		}

		public void Reset( bool resetManualBones )
		{
			OgreInterop2.SkeletonInterop.reset( NativePointerSkeleton, resetManualBones );
		}

		void GenerateAnimations()
		{
			if( animations != null )
				return;

			int animationsCount = OgreInterop2.SkeletonInterop.getNumAnimations( NativePointerSkeleton );
			animations = new List<Animation>( animationsCount );

			for( int n = 0; n < animationsCount; n++ )
			{
				OgreNative.Misc.AnimationNative* nativeAnimation = (OgreNative.Misc.AnimationNative*)OgreInterop2.SkeletonInterop.getAnimation( NativePointerSkeleton, n );

				Animation animation = new Animation( nativeAnimation );
				animations.Add( animation );
			}

			animationsReadOnly = new ReadOnlyCollection<Animation>( animations );
		}

		/// <summary>
		/// Returns all animations created for this skeleton.
		/// </summary>
		[Browsable( false )]
		public ICollection<Animation> Animations
		{
			get
			{
				GenerateAnimations();
				return animationsReadOnly;
			}
		}

		/// <summary>
		/// Gets an animation.
		/// </summary>
		/// <remarks>
		/// This method retrieves an animation previously created with CreateAnimation.
		/// </remarks>
		/// <param name="name">The name of the animation to retrieve.</param>
		/// <returns>null, if the animation does not exist.</returns>
		public Animation GetAnimation( string name )
		{
			foreach( Animation anim in Animations )
			{
				if( anim.Name == name )
					return anim;
			}
			return null;
		}

		/// <summary>
		/// Creates a new animation object for this skeleton.
		/// </summary>
		/// <remarks>
		/// This method creates an Animation object suitable for use in this skeleton, and 
		/// adds it to the internal list. An animation will consist of a set of key frames, 
		/// or a set of submode tracks, over a time period. 
		/// One bone can only be referenced by one track.
		/// Note that animations in a skeleton are not the same as morph animation; skeletal animation 
		/// is for altering bones which are attached to meshes (and therefore cause vertex 
		/// deformation), while vertex animation is a direct animation of the vertices
		/// of a mesh. A single mesh can have both skeletal and vertex animation.
		/// </remarks>
		/// <param name="name">The name to give the new animation. Must be unique within the skeleton.</param>
		/// <param name="length">The total length of the animation.</param>
		/// <returns></returns>
		public Animation CreateAnimation( string name, float length )
		{
			GenerateAnimations();

			if( GetAnimation( name ) != null )
				Log.Fatal( "Skeleton: CreateAnimation: Animation \"{0}\" already exists.", name );

			OgreNative.Misc.AnimationNative* nativeAnim = (OgreNative.Misc.AnimationNative*)OgreInterop2.SkeletonInterop.createAnimation( NativePointerSkeleton, name, length );
			Animation anim = new Animation( nativeAnim );
			animations.Add( anim );

			return anim;
		}

		/// <summary>
		/// Removes an Animation from this skeleton.
		/// </summary>
		/// <remarks>
		/// This method removes an Animation object previously added to this skeleton. 
		/// This method will destroy the Animation object identified.
		/// If any AnimationState objects exist for this Animation they will be destroyed.
		/// </remarks>
		/// <param name="name">The name of the animation to remove.</param>
		public void RemoveAnimation( string name )
		{
			GenerateAnimations();

			Animation anim = GetAnimation( name );
			if( anim == null )
			{
				Log.Warning( "Skeleton: RemoveAnimation: Animation \"{0}\" not exists.", name );
				return;
			}

			animations.Remove( anim );
			OgreInterop2.SkeletonInterop.removeAnimation( NativePointerSkeleton, anim.Name );
		}

		public bool MergeSkeletonAnimations( Skeleton source, out string error )
		{
			IntPtr errorString;
			bool ok = OgreInterop2.SkeletonInterop.mergeSkeletonAnimations( NativePointerSkeleton, source.NativePointerSkeleton,
				out errorString );
			error = OgreInterop2.NativeBridge.ReadOutString( errorString );
			animations = null;
			animationsReadOnly = null;
			return ok;
		}
	}
}
