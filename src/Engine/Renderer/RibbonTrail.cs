/*
 * Wraps a native ribbon trail so managed code can set its trail length, attach and detach the
 * scene nodes it follows, and tune colour and width for each chain. The constructor hands the same
 * native object to the BillboardChain base through a cast pointer. Chains lazily builds one Chain
 * wrapper per chain index, and every wrapper shares the trail's native pointer. Dispose destroys
 * the native object through the scene manager.
 */
using Engine;
using Engine.MathEx;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Class representing a RibbonTrail in the scene.
	/// </summary>
	/// <remarks>
	/// A RibbonTrail is a special type of BillboardChain which is alway
	/// oriented facing the active camera, and is therefore good for creating
	/// trail effects as objects move. Just as with a BillboardChain you
	/// create a number of 'chain elements' which can move and have their
	/// properties altered individually to make a variety of trails and streaks.
	/// </remarks>
	public sealed class RibbonTrail : BillboardChain
	{
		/// <summary>
		/// Set before Init runs and cleared by Dispose, so a non-null value means the native trail
		/// still exists.
		/// </summary>
		internal unsafe Ogre.RibbonTrail* nativePointer;

		/// <summary>
		/// Cache for Chains; it stays null until the first read and is reset whenever ChainCount is
		/// assigned.
		/// </summary>
		Chain[] chains;

		internal unsafe RibbonTrail( Ogre.RibbonTrail* a )
		{
			nativePointer = a;
			// The base class works on the BillboardChain view of the same native trail, so this
			// wrapper and its base share one native object.
			Init( (Ogre.BillboardChain*)Ogre.RibbonTrail.castToBillboardChain( a ), MovableTypes.RibbonTrail );
		}

		///<summary>
		///Releases internal resources and detaches this object from the engine.
		///</summary>
		public override unsafe void Dispose()
		{
			if( nativePointer != null )
			{
				// Disposing after the renderer world is gone is reported through Log.Fatal before
				// the native trail is destroyed.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				OnDispose();

				// OnDispose runs first so it still sees a live native trail. The pointer is then
				// nulled, so a second Dispose skips this block and only reaches base.Dispose.
				Ogre.SceneManager.destroyRibbonTrail( SceneManager.ogreSceneManager, nativePointer );
				nativePointer = null;
			}

			base.Dispose();
		}

		public unsafe float TrailLength
		{
			get { return Ogre.RibbonTrail.getTrailLength( nativePointer ); }
			set { Ogre.RibbonTrail.setTrailLength( nativePointer, value ); }
		}

		public override int ChainCount
		{
			get { return base.ChainCount; }
			set
			{
				base.ChainCount = value;
				// Dropping the cache makes Chains rebuild with the new count on its next read, so
				// raising the count from 2 to 4 yields four wrappers.
				chains = null;
			}
		}

		public unsafe Chain[] Chains
		{
			get
			{
				if( chains == null )
				{
					chains = new Chain[ ChainCount ];
					for( int n = 0; n < chains.Length; n++ )
						chains[ n ] = new Chain( nativePointer, n );
				}
				return chains;
			}
		}

		public unsafe void AddNode( SceneNode node )
		{
			Ogre.RibbonTrail.addNode( nativePointer, node.nativePointer );
		}

		public unsafe void RemoveNode( SceneNode node )
		{
			Ogre.RibbonTrail.removeNode( nativePointer, node.nativePointer );
		}

		/// <summary>
		/// Internal structure for managing settings for each chain.
		/// </summary>
		public class Chain
		{
			internal unsafe Ogre.RibbonTrail* nativePointer;
			int index;

			internal unsafe Chain( Ogre.RibbonTrail* a, int i )
			{
				nativePointer = a;
				index = i;
			}

			public unsafe ColorValue InitialColor
			{
				get
				{
					ColorValue value;
					Ogre.RibbonTrail.getInitialColour( nativePointer, index, out value );
					return value;
				}
				set { Ogre.RibbonTrail.setInitialColour( nativePointer, index, ref value ); }
			}

			public unsafe float InitialWidth
			{
				get { return Ogre.RibbonTrail.getInitialWidth( nativePointer, index ); }
				set { Ogre.RibbonTrail.setInitialWidth( nativePointer, index, value ); }
			}

			public unsafe ColorValue ChangeColor
			{
				get
				{
					ColorValue value;
					Ogre.RibbonTrail.getColourChange( nativePointer, index, out value );
					return value;
				}
				set { Ogre.RibbonTrail.setColourChange( nativePointer, index, ref value ); }
			}

			public unsafe float ChangeWidth
			{
				get { return Ogre.RibbonTrail.getWidthChange( nativePointer, index ); }
				set { Ogre.RibbonTrail.setWidthChange( nativePointer, index, value ); }
			}
		}
	}
}
