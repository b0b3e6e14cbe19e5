#region Using directives


using Engine.MathEx;

using OgreInterop;
using OgreInterop2;
#endregion Using directives

namespace Engine.Renderer
{
	public sealed class RibbonTrail : BillboardChain
	{
		internal unsafe NativeRibbonTrail* NativeHandle;
		internal Chain[] ChainCache;

		/// <summary>
		/// Class for storing chain info.
		/// </summary>
		public class Chain
		{
			internal unsafe NativeRibbonTrail* NativeHandle;
			internal int ChainIndex;

			/// <summary>
			/// Gets a reference to the chain's parameters.
			/// </summary>
			public unsafe ColorValue InitialColor
			{
				get
				{
					ColorValue result;
					NativeRibbonTrail.getInitialColour( NativeHandle, ChainIndex, out result );
					return result;
				}
				set
				{
					NativeRibbonTrail.setInitialColour( NativeHandle, ChainIndex, ref value );
				}
			}

			/// <summary>
			/// Gets a reference to the chain's parameters.
			/// </summary>
			public unsafe float InitialWidth
			{
				get
				{
					return NativeRibbonTrail.getInitialWidth( NativeHandle, ChainIndex );
				}
				set
				{
					NativeRibbonTrail.setInitialWidth( NativeHandle, ChainIndex, value );
				}
			}

			/// <summary>
			/// Gets a reference to the chain's parameters.
			/// </summary>
			public unsafe ColorValue ChangeColor
			{
				get
				{
					ColorValue result;
					NativeRibbonTrail.getColourChange( NativeHandle, ChainIndex, out result );
					return result;
				}
				set
				{
					NativeRibbonTrail.setColourChange( NativeHandle, ChainIndex, ref value );
				}
			}

			/// <summary>
			/// Gets a reference to the chain's parameters.
			/// </summary>
			public unsafe float ChangeWidth
			{
				get
				{
					return NativeRibbonTrail.getWidthChange( NativeHandle, ChainIndex );
				}
				set
				{
					NativeRibbonTrail.setWidthChange( NativeHandle, ChainIndex, value );
				}
			}

			/// <summary>
			/// Creates and initializes a new instance of the <see cref="Chain"/> class.
			/// </summary>
			internal unsafe Chain( NativeRibbonTrail* realObject, int chainIndex )
			{
				this.NativeHandle = realObject;
				this.ChainIndex = chainIndex;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonTrail"/> class.
		/// </summary>
		internal unsafe RibbonTrail( NativeRibbonTrail* realObject )
		{
			this.NativeHandle = realObject;
			AttachNative( (BillboardChainApi*)NativeRibbonTrail.castToBillboardChain( realObject ), MovableObject.MovableTypes.RibbonTrail );
		}

		public override unsafe void Dispose()
		{
			if( NativeHandle != null )
			{
				//validate
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				Destroy();
				// Free
				SceneManagerNative.destroyRibbonTrail( SceneManager.nativeSceneManager, NativeHandle );
				NativeHandle = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Gets or sets the length of the trail.
		/// </summary>
		public unsafe float TrailLength
		{
			get
			{
				return NativeRibbonTrail.getTrailLength( NativeHandle );
			}
			set
			{
				NativeRibbonTrail.setTrailLength( NativeHandle, value );
			}
		}

		/// <summary>
		/// Sets the total number of chains to be rendered.
		/// </summary>
		/// <remarks>
		/// This method should only ever be called in the constructor,
		/// after creation and before use. Changing it at any other time
		/// will have unpredictable results.
		/// </remarks>
		public override int ChainCount
		{
			get
			{
				return base.ChainCount;
			}
			set
			{
				base.ChainCount = value;
				ChainCache = null;
			}
		}

		/// <summary>
		/// Returns the chain at the specified index for configuration.
		/// </summary>
		/// <remarks>
		/// This method allows you to specifically customise the behaviour of each chain within
		/// the billboard set. Note that it is only valid to call this method after you
		/// have actually increased the number of chains in use using the 'ChainCount' property.
		/// </remarks>
		public unsafe Chain[] Chains
		{
			get
			{
				//lazy init chains
				if( ChainCache == null )
				{
					ChainCache = new Chain[ ChainCount ];
					for( int n = 0; n < ChainCache.Length; n++ )
					{
						ChainCache[ n ] = new Chain( NativeHandle, n );
					}
				}

				return ChainCache;
			}
		}

		public unsafe void AddNode( SceneNode node )
		{
			NativeRibbonTrail.addNode( NativeHandle, node.nativeHandle );
		}

		public unsafe void RemoveNode( SceneNode node )
		{
			NativeRibbonTrail.removeNode( NativeHandle, node.nativeHandle );
		}
	}
}
