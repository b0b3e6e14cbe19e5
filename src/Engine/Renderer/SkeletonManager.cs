/*
 * Keeps a single SkeletonManager, created by StaticConstructor and torn down by StaticDestructor,
 * which disposes every skeleton still registered. Each skeleton gets one managed wrapper stored
 * under its lower-cased name. Load, GetByName and Create add wrappers, and Skeleton.Dispose
 * removes them through RemoveIgnoreNull. Native lookups try the name as given first, then its
 * lower-case form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Provides methods to manage skeletons.
	/// </summary>
	public sealed class SkeletonManager
	{
		static SkeletonManager instance;

		/// <summary>
		/// Because keys are lower-cased, "Hero" and "hero" share one wrapper.
		/// </summary>
		Dictionary<string, Skeleton> loadedSkeletons = new Dictionary<string, Skeleton>();

		/*-----------------*/

		internal SkeletonManager()
		{
		}

		internal static void StaticConstructor()
		{
			// A second call without StaticDestructor in between is reported through Log.Fatal.
			if( instance != null )
				Log.Fatal( "SkeletonManager: Init: instance != null." );
			instance = new SkeletonManager();
			instance.Constructor();
		}

		internal static void StaticDestructor()
		{
			if( instance != null )
			{
				instance.Destructor();
				instance = null;
			}
		}

		void Constructor()
		{
		}

		void Destructor()
		{
			DisposeLoadedSkeletons();
		}

		public static SkeletonManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Loads the skeleton.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>Loaded skeleton, or <b>null</b> if failed, if wrong name.</returns>
		public unsafe Skeleton Load( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return null;

			// GetByName already wraps skeletons that are known natively, so the native load below
			// runs only for names found nowhere. A failed load returns null and caches nothing.
			Skeleton skeleton = GetByName( name );
			if( skeleton != null )
				return skeleton;

			string nameLower = name.ToLower();

			//add
			if( !loadedSkeletons.TryGetValue( nameLower, out skeleton ) )
			{
				C.Ch* skeletonObject = ( C.Ch* )C.Cx.load( RendererWorld.realObject, name );
				if( skeletonObject == null )
					return null;
				C.CH* realObject = ( C.CH* )C.Ch.get( skeletonObject );
				skeleton = new Skeleton( skeletonObject, realObject );
				loadedSkeletons.Add( nameLower, skeleton );
			}

			return skeleton;
		}

		public unsafe Skeleton GetByName( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return null;

			//look in loaded skeletons
			string nameLower = name.ToLower();
			Skeleton result;
			if( loadedSkeletons.TryGetValue( nameLower, out result ) )
				return result;

			// The name as given is tried before the lower-cased one. A hit is wrapped once and
			// cached, so later calls return the same object.
			C.Ch* skeleton = ( C.Ch* )C.Cx.getByName( RendererWorld.realObject, name );
			if( skeleton == null )
				skeleton = ( C.Ch* )C.Cx.getByName( RendererWorld.realObject, nameLower );
			if( skeleton == null )
				return null;

			C.CH* realObject = ( C.CH* )C.Ch.get( skeleton );
			result = new Skeleton( skeleton, realObject );
			loadedSkeletons.Add( nameLower, result );
			return result;
		}

		public string GetUniqueName( string prefix )
		{
			// Example: with prefix "Skel" and both "Skel0" and "Skel1" taken, the result is
			// "Skel2".
			int number = 0;
			while( true )
			{
				string result = prefix + number.ToString();
				if( !Exists( result ) )
					return result;
				number++;
			}
		}

		/// <summary>
		/// Releases all the loaded skeletons.
		/// </summary>
		public void DisposeLoadedSkeletons()
		{
			while( loadedSkeletons.Count != 0 )
			{
				// A new enumerator is taken each pass because Dispose changes the dictionary
				// through RemoveIgnoreNull. The loop ends only because every Dispose removes its
				// own entry.
				var item = loadedSkeletons.GetEnumerator();
				item.MoveNext();
				item.Current.Value.Dispose();
			}
		}

		public unsafe Skeleton Create( string name )
		{
			// GetByName also checks natively known names, and wraps any it finds as a side effect.
			if( GetByName( name ) != null )
				Log.Fatal( "SkeletonManager: Create: The skeleton with name \"{0}\" is already exists.", name );

			C.Ch* skeleton = ( C.Ch* )C.Cx.create( RendererWorld.realObject, name );
			if( skeleton == null )
				return null;

			C.CH* realObject = ( C.CH* )C.Ch.get( skeleton );
			Skeleton result = new Skeleton( skeleton, realObject );

			string nameLower = name.ToLower();
			loadedSkeletons.Add( nameLower, result );

			return result;
		}

		public unsafe bool SaveToFile( Skeleton skeleton, string realFileName )
		{
			IntPtr error;
			bool result = C.Cx.saveToFile( RendererWorld.realObject, skeleton.owner, realFileName, out error );
			string error2 = b.bt.getString( error );
			if( error2 != null )
				Log.Warning( string.Format( "SkeletonManager.SaveToFile: Saving file failed \"{0}\" ({1}).", realFileName, error2 ) );
			return result;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _DisposeIfLoaded( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return;

			// A skeleton known only natively is first wrapped by GetByName and then disposed.
			Skeleton skeleton = GetByName( name );
			if( skeleton != null )
				skeleton.Dispose();
		}

		internal unsafe void RemoveIgnoreNull( Skeleton skeleton )
		{
			// Keyed by the current Name lower-cased, matching how entries are added;
			// Dictionary.Remove ignores a missing key.
			loadedSkeletons.Remove( skeleton.Name.ToLower() );

			C.Cx.remove( RendererWorld.realObject, skeleton.owner );
		}

		internal unsafe bool Exists( string name )
		{
			string nameLower = name.ToLower();

			// Checked in order: wrapped skeletons first, then native resources under the name as
			// given and under its lower-cased form.
			if( loadedSkeletons.ContainsKey( nameLower ) )
				return true;

			if( C.Cx.resourceExists( RendererWorld.realObject, name ) )
				return true;

			if( C.Cx.resourceExists( RendererWorld.realObject, nameLower ) )
				return true;

			return false;
		}
	}
}
