/*
 * Wraps a native skeleton reached through owner and realObject, and builds managed Bone and
 * Animation lists lazily on first access. CreateBone and CreateAnimation add to both the native
 * skeleton and the cached lists, so the lists must exist before the native call. Reload drops
 * every cache, so the next access rebuilds from the reloaded data. Dispose unregisters the
 * skeleton from SkeletonManager and deletes owner. SkeletonInstance reuses the list logic with a
 * null owner and may not be disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a skeleton for animation.
	/// </summary>
	public class Skeleton
	{
		/// <summary>
		/// Null for a SkeletonInstance. SkeletonManager passes it on when saving and removing.
		/// </summary>
		internal unsafe C.Ch* owner;
		unsafe C.CH* realObject;

		//

		//bone hierarchy
		List<Bone> bones;
		/// <summary>
		/// Uses the default case-sensitive comparer, so two bones with the same name make
		/// Dictionary.Add throw while the lists are built.
		/// </summary>
		Dictionary<string, Bone> boneByName;
		//additional lists: RootBones
		List<Bone> rootBones;

		//animations
		List<Animation> animations;
		/// <summary>
		/// Wraps animations rather than copying it, so animations added later show up without
		/// rebuilding the view.
		/// </summary>
		ReadOnlyCollection<Animation> animationsReadOnly;

		/*-----------------*/

		internal unsafe Skeleton( C.Ch* owner, C.CH* realObject )
		{
			this.owner = owner;
			this.realObject = realObject;
		}

		public unsafe void Dispose()
		{
			if( this is SkeletonInstance )
				Log.Fatal( "SkeletonInstance: You cannot to dispose SkeletonInstance." );

			if( realObject != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );

				// Must run before the pointers are cleared, because RemoveIgnoreNull reads Name,
				// which goes through realObject.
				SkeletonManager.Instance.RemoveIgnoreNull( this );

				C.Ch.Delete( owner );
				owner = null;
				realObject = null;
			}

			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Gets the name of the skeleton.
		/// </summary>
		public unsafe string Name
		{
			get { return b.bt.getString( C.CH.getName( realObject ) ); }
		}

		/// <summary>
		/// Gets the bones.
		/// </summary>
		public List<Bone> Bones
		{
			get
			{
				if( bones == null )
					GenerateBonesList();

				return bones;
			}
		}

		/// <summary>
		/// Gets a bone by the name.
		/// </summary>
		/// <param name="name">The name of the bone.</param>
		/// <returns>The bone.</returns>
		public Bone GetBone( string name )
		{
			if( boneByName == null )
				GenerateBonesList();

			Bone result;
			if( boneByName.TryGetValue( name, out result ) )
				return result;
			return null;
		}

		/// <summary>
		/// Gets the root bones.
		/// </summary>
		public List<Bone> RootBones
		{
			get
			{
				if( rootBones == null )
					GenerateBonesList();

				return rootBones;
			}
		}

		/// <summary>
		/// Saves to the specified file name.
		/// </summary>
		/// <param name="realFileName">The real file name. Recommended extension: .skeleton.</param>
		public unsafe bool Save( string realFileName )
		{
			unsafe
			{
				IntPtr error;
				bool result = C.CH.save( realObject, realFileName, out error );
				string error2 = b.bt.getString( error );
				// An error string is logged even when result is true; only the return value tells
				// whether the save succeeded.
				if( error2 != null )
					Log.Warning( string.Format( "Skeleton: Save: {0}", error2 ) );
				return result;
			}
		}

		/// <summary>
		/// Reloads the skeleton.
		/// </summary>
		public unsafe bool Reload()
		{
			// Bone and Animation objects handed out earlier keep referring to their old entries;
			// the next access builds new ones.
			bones = null;
			boneByName = null;
			rootBones = null;
			animations = null;
			animationsReadOnly = null;

			unsafe
			{
				IntPtr exception;
				bool result = C.CH.reload( realObject, out exception );
				string exceptionString = b.bt.getString( exception );

				if( !result )
				{
					if( exceptionString == null )
						exceptionString = "Unknown exception";

					Log.Warning( "Mesh: Unable to reload skeleton \"{0}\" ({1}).", Name, exceptionString );
				}
				return result;
			}
		}

		unsafe Bone FindBone( C.Cg* bone )
		{
			// A linear search by native pointer, valid only once bones has been filled.
			foreach( var b in bones )
			{
				if( b.realObject == bone )
					return b;
			}
			return null;
		}

		/// <summary>
		/// Works in three passes: wrap every bone by index, link each bone to its parent, then
		/// collect the bones that have no parent. Linking waits for the first pass so that FindBone
		/// can find a parent stored at a later index.
		/// </summary>
		unsafe void GenerateBonesList()
		{
			int count = C.CH.getNumBones( realObject );
			bones = new List<Bone>( count );
			boneByName = new Dictionary<string, Bone>( count );
			rootBones = new List<Bone>();

			//fill bones[] and boneByName[]
			for( ushort n = 0; n < count; n++ )
			{
				C.Cg* realBone = ( C.Cg* )C.CH.getBone( realObject, n );
				Bone newBone = new Bone( this, realBone );
				bones.Add( newBone );
				boneByName.Add( newBone.Name, newBone );
			}

			foreach( var bone in bones )
			{
				C.Cg* parent = ( C.Cg* )C.Cg.getParent( bone.realObject );
				if( parent != null )
				{
					//set bone parent
					Bone realParent = FindBone( parent );
					if( realParent != null )
					{
						bone.parent = realParent;
						//add to parent's child list
						realParent.children.Add( bone );
					}

					// A native parent that is not among the wrapped bones is reported through
					// Log.Fatal.
					if( bone.Parent == null )
						Log.Fatal( "Skeleton.GenerateBonesList: bone.Parent == null." );
				}
				else
				{
					if( bone.Parent != null )
						Log.Fatal( "Skeleton.GenerateBonesList: bone.Parent != null." );
				}
			}

			//fill RootBones
			foreach( var bone in bones )
			{
				if( bone.parent == null )
					rootBones.Add( bone );
			}
		}

		public unsafe Bone CreateBone( Bone parent, string name )
		{
			// The lists are built before the native bone exists. Building them afterwards would
			// read the new bone from the native skeleton and then add it a second time below.
			if( bones == null )
				GenerateBonesList();

			C.Cg* realBone = ( C.Cg* )C.CH.createBone( realObject, name );

			Bone newBone = new Bone( this, realBone );

			if( parent != null )
			{
				C.Cg.addChild( parent.realObject, realBone );

				newBone.parent = parent;
				parent.children.Add( newBone );
			}

			bones.Add( newBone );
			boneByName.Add( newBone.Name, newBone );

			if( parent == null )
				rootBones.Add( newBone );

			return newBone;
		}

		/// <summary>
		/// Gets or sets the blend mode used for combining animations.
		/// </summary>
		public unsafe SkeletonAnimationBlendMode BlendMode
		{
			get { return C.CH.getBlendMode( realObject ); }
			set { C.CH.setBlendMode( realObject, value ); }
		}

		public unsafe void SetBindingPose()
		{
			C.CH.setBindingPose( realObject );
		}

		/// <summary>
		/// Resets the skeleton to its binding pose.
		/// </summary>
		/// <param name="resetManualBones">If true then update all bone state manually.</param>
		public unsafe void Reset( bool resetManualBones )
		{
			C.CH.reset( realObject, resetManualBones );
		}

		unsafe void InitAnimationsList()
		{
			// Built only once; after that, CreateAnimation and RemoveAnimation edit the list in
			// place.
			if( animations != null )
				return;

			int count = C.CH.getNumAnimations( realObject );
			animations = new List<Animation>( count );

			for( int n = 0; n < count; n++ )
			{
				unsafe
				{
					Animation anim =
						new Animation( ( c.cS* )C.CH.getAnimation( realObject, n ) );
					animations.Add( anim );
				}
			}

			animationsReadOnly = new ReadOnlyCollection<Animation>( animations );
		}

		[Browsable( false )]
		public ICollection<Animation> Animations
		{
			get
			{
				InitAnimationsList();

				return animationsReadOnly;
			}
		}

		/// <summary>
		/// An exact, case-sensitive match where the first hit wins. Reading Animations builds the
		/// list if needed.
		/// </summary>
		public Animation GetAnimation( string name )
		{
			foreach( var anim in Animations )
			{
				if( anim.Name == name )
					return anim;
			}
			return null;
		}

		public unsafe Animation CreateAnimation( string name, float length )
		{
			InitAnimationsList();

			// A duplicate name is rejected before anything is created natively.
			if( GetAnimation( name ) != null )
				Log.Fatal( "Skeleton: CreateAnimation: Animation \"{0}\" already exists.", name );

			Animation anim = new Animation( ( c.cS* )C.CH.createAnimation( realObject, name, length ) );
			animations.Add( anim );
			return anim;
		}

		public unsafe void RemoveAnimation( string name )
		{
			InitAnimationsList();

			Animation anim = GetAnimation( name );
			// A missing name only logs a warning and leaves everything unchanged.
			if( anim == null )
			{
				Log.Warning( "Skeleton: RemoveAnimation: Animation \"{0}\" not exists.", name );
				return;
			}

			animations.Remove( anim );
			C.CH.removeAnimation( realObject, anim.Name );
		}

		public unsafe bool MergeSkeletonAnimations( Skeleton source, out string error )
		{
			IntPtr errorPtr;
			bool result = C.CH.mergeSkeletonAnimations( realObject, source.realObject, out errorPtr );
			// error may be null. Nothing is logged here, so the caller decides how to report it.
			error = b.bt.getString( errorPtr );
			return result;
		}

		public unsafe int GetTotalKeyFrameCount()
		{
			return C.CH.getTotalKeyFrameCount( realObject );
		}

	}

	/// <summary>
	/// Defines an instance of an animated skeleton, which is linked to a parent animated mesh instance.
	/// </summary>
	public sealed class SkeletonInstance : Skeleton
	{
		/// <summary>
		/// The base class holds a null owner and a realObject obtained from C.CI.castToSkeleton;
		/// this field keeps the instance pointer itself.
		/// </summary>
		unsafe C.CI* realInstanceObject;

		//

		internal unsafe SkeletonInstance( C.CI* realInstanceObject )
			: base( null, ( C.CH* )C.CI.castToSkeleton( realInstanceObject ) )
		{
			this.realInstanceObject = realInstanceObject;
		}
	}
}
