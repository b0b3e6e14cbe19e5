/*
 * Singleton cache of skeletons keyed by lowercase name; Initialize creates it and Shutdown
 * disposes every cached skeleton. Load returns the cached skeleton or loads it natively using the
 * caller's original casing, and Create makes a new native skeleton. Both wrap the native object in
 * a Skeleton and store it in the dictionary. A skeleton's Dispose calls back into RemoveFromCache,
 * which drops both the dictionary entry and the native manager's copy.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Manager of loaded skeletons.
	/// </summary>
	public sealed unsafe class SkeletonManager
	{
		static SkeletonManager instance;

		Dictionary<string, Skeleton> skeletons = new Dictionary<string, Skeleton>();

		internal SkeletonManager()
		{
		}

		internal static void Initialize()
		{
			// Trace.Assert reports a second Initialize that has no Shutdown before it.
			System.Diagnostics.Trace.Assert( instance == null );
			instance = new SkeletonManager();
			instance.Init2();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.Shutdown2();
				instance = null;
			}
		}

		void Init2()
		{
		}

		void Shutdown2()
		{
			DisposeLoadedSkeletons();
		}

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		public static SkeletonManager Instance
		{
			get { return instance; }
		}

		public Skeleton Load( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return null;

			string originalName = name;
			// Keys are lowercased so lookups ignore case, while the native load still receives
			// originalName.
			name = name.ToLower();
			Skeleton skeleton;
			if( !skeletons.TryGetValue( name, out skeleton ) )
			{
				OgreInterop2.NativeSkeleton* nativeClass = (OgreInterop2.NativeSkeleton*)OgreInterop.SkeletonManagerNative.load( RendererWorld.NativeRoot, originalName );
				// A failed native load returns null and caches nothing, so a later call tries
				// again.
				if( nativeClass == null )
					return null;

				var nativeSkeleton = (OgreInterop2.SkeletonInterop*)OgreInterop2.NativeSkeleton.get( nativeClass );

				skeleton = new Skeleton( nativeClass, nativeSkeleton );
				skeletons.Add( name, skeleton );
			}
			return skeleton;
		}

		/// <summary>
		/// Создает уникальное имя для скелета.
		/// </summary>
		/// <param name="prefix"></param>
		/// <returns></returns>
		public string GetUniqueName( string prefix )
		{
			//get name via prefix

			int counter = 0;
			// Tries prefix0, prefix1 and so on with no upper bound, and returns the first name for
			// which ResourceExists is false; for example, with prefix "Bone" and only Bone0
			// existing, it returns Bone1.
			while( true )
			{
				string name = prefix + counter.ToString();

				//is resource exists
				if( !ResourceExists( name ) )
					return name;
				counter++;
			}
		}

		/// <summary>
		/// Release all loaded skeletons.
		/// </summary>
		public void DisposeLoadedSkeletons()
		{
			// Each Dispose removes its own entry through RemoveFromCache, so every pass takes a
			// fresh enumerator instead of iterating a dictionary that is changing.
			while( skeletons.Count != 0 )
			{
				Dictionary<string, Skeleton>.Enumerator e = skeletons.GetEnumerator();
				e.MoveNext();
				e.Current.Value.Dispose();
			}
		}

		public Skeleton Create( string name )
		{
			OgreInterop2.NativeSkeleton* nativeClass = (OgreInterop2.NativeSkeleton*)OgreInterop.SkeletonManagerNative.create( RendererWorld.NativeRoot, name );
			if( nativeClass == null )
				return null;

			var nativeSkeleton = (OgreInterop2.SkeletonInterop*)OgreInterop2.NativeSkeleton.get( nativeClass );

			Skeleton skeleton = new Skeleton( nativeClass, nativeSkeleton );
			// Dictionary.Add throws ArgumentException if this lowercase name is already cached.
			name = name.ToLower();
			skeletons.Add( name, skeleton );
			return skeleton;
		}

		public bool SaveToFile( Skeleton skeleton, string realFileName )
		{
IntPtr error;
			bool result = OgreInterop.SkeletonManagerNative.saveToFile( RendererWorld.NativeRoot, skeleton.nativeSkeletonPtr, realFileName, out error );

			// The error text is logged when present; the returned value comes from the native save
			// either way.
			var errorStr = OgreInterop2.NativeBridge.ReadOutString( error );
			if( errorStr != null )
				Log.Warning( string.Format( "SkeletonManager.SaveToFile: Saving file failed \"{0}\" ({1}).", realFileName, errorStr ) );

			return result;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _DisposeIfLoaded( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return;

			name = name.ToLower();
			Skeleton skeleton;
			// Only a cached skeleton is disposed, and its Dispose removes the entry.
			if( skeletons.TryGetValue( name, out skeleton ) )
				skeleton.Dispose();
		}

		internal void RemoveFromCache( Skeleton skeleton )
		{
			// The entry is found from the skeleton's native name, lowercased the same way the keys
			// are.
			skeletons.Remove( skeleton.Name.ToLower() );
			OgreInterop.SkeletonManagerNative.remove( RendererWorld.NativeRoot, skeleton.nativeSkeletonPtr );
		}

		internal bool ResourceExists( string name )
		{
			name = name.ToLower();
			return OgreInterop.SkeletonManagerNative.resourceExists( RendererWorld.NativeRoot, name );
		}
	}
}
