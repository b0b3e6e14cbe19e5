using System;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Engine.MathEx;
using Engine.Utils;
using Engine.FileSystem;
using Interop;
using OgreInterop;
using OgreInterop2;

namespace Engine.Renderer
{
	#region ParticleSystem (class)

	public sealed class ParticleSystem : MovableObject
	{
		string templateName;
		internal unsafe ParticleSystemNative* nativeSystem;

		internal unsafe ParticleSystem( ParticleSystemNative* nativeSystem, string templateName )
		{
			this.nativeSystem = nativeSystem;
			this.templateName = templateName;
			Attach( ( NativeMovableObject* )ParticleSystemNative.castToMovableObject( nativeSystem ), MovableTypes.ParticleSystem );
			SceneManager.Instance.particleSystemsByHandle.Add( (IntPtr)nativeSystem, this );
		}

		/// <summary>
		/// Destroys this instance of the ParticleSystem and return it back
		/// </summary>
		public override unsafe void Dispose()
		{
			if( (IntPtr)nativeSystem != (IntPtr)0 )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

				if( array_Emitters != null )
				{
					array_Emitters_Allocator.Free( array_Emitters );
					array_Emitters = null;
				}

				if( array_Affectors != null )
				{
					array_Affectors_Allocator.Free( array_Affectors );
					array_Affectors = null;
				}

				base.Destroy();

				SceneManager.Instance.particleSystemsByHandle.Remove( (IntPtr)nativeSystem );
				SceneManagerNative.destroyParticleSystem( (void*)SceneManager.nativeSceneManager, nativeSystem );
				nativeSystem = null;
			}
			base.Dispose();
		}

		/// <summary>
		/// The name of the template used to create this instance.
		/// </summary>
		[Browsable( false )]
		public string TemplateName
		{
			get { return templateName; }
		}

		[Browsable( false )]
		public unsafe float SpeedFactor
		{
			get { return ParticleSystemNative.getSpeedFactor( nativeSystem ); }
			set { ParticleSystemNative.setSpeedFactor( nativeSystem, value ); }
		}

		[Browsable( false )]
		public unsafe int ParticleCount
		{
			get { return ParticleSystemNative.getNumParticles( nativeSystem ); }
		}

		public unsafe void SetEmittersEnable( bool enable )
		{
			if( array_Emitters != null )
			{
				foreach( ParticleEmitter emitter in array_Emitters )
					emitter.Enable = enable;
			}
			else
			{
				int numEmitters = ParticleSystemNative.getNumEmitters( nativeSystem );
				for( int n = 0; n < numEmitters; n++ )
				{
					ParticleEmitterNative* nativeEmitter = ( ParticleEmitterNative* )ParticleSystemNative.getEmitter( nativeSystem, n );
					ParticleEmitterNative.setEnabled( nativeEmitter, enable );
				}
			}
		}

		static ArrayAllocator<ParticleEmitter> array_Emitters_Allocator = new ArrayAllocator<ParticleEmitter>( 8, false, 2 );

		unsafe ParticleEmitter WrapOnlyOrCreateEmitter( ParticleEmitterNative* nativeEmitter )
		{
			Type type;
			string typeName = NativeBridge.ReadOutString( ParticleEmitterNative.getType( nativeEmitter ) );
			if( !ParticleSystemManager.Instance.emitterTypesByName.TryGetValue( typeName, out type ) )
			{
				Log.Fatal( string.Format( "Unknown emitter type \"{0}\"", typeName ) );
				return null;
			}

			ConstructorInfo constructor = type.GetConstructor(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof( ParticleSystem ), typeof( IntPtr ) }, null );
			ParticleEmitter result = ( ParticleEmitter )constructor.Invoke( new object[] { this, (IntPtr)nativeEmitter } );

			return result;
		}

		ParticleEmitter[] array_Emitters;

		unsafe void CreateEmitterListIfEmpty()
		{
			if( array_Emitters == null )
			{
				int count = ParticleSystemNative.getNumEmitters( nativeSystem );
				array_Emitters = array_Emitters_Allocator.Alloc( count );
				for( int n = 0; n < count; n++ )
				{
					ParticleEmitterNative* nativeEmitter = ( ParticleEmitterNative* )ParticleSystemNative.getEmitter( nativeSystem, n );
					array_Emitters[ n ] = WrapOnlyOrCreateEmitter( nativeEmitter );
				}
			}
		}

		/// <summary>
		/// Emitters of this particle system.
		/// </summary>
		[Browsable( false )]
		public ParticleEmitter[] Emitters
		{
			get
			{
				CreateEmitterListIfEmpty();
				return array_Emitters;
			}
		}

		/// <summary>
		/// Wrapper property for Emitters. Is used for serialization and for the editor.
		/// </summary>
		[Editor( "Engine.Renderer.Editor.ParticleEmittersCollectionEditor, Renderer.Editor", typeof( UITypeEditor ) ),
		Category( "General" ), DisplayName( "Emitters" ),
		Description( "Particles are created in a particle system by emitters." ),
		TypeConverter( typeof( Engine.Utils.CollectionTypeConverter ) ),
		EditorBrowsable( EditorBrowsableState.Never )]
		public List<ParticleEmitter> _EmittersAsListForEditor
		{
			get { return new List<ParticleEmitter>( Emitters ); }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _SetEmittersForEditor( ParticleEmitter[] value )
		{
			//destroy all emitters
			array_Emitters_Allocator.RemoteAllElements( ref array_Emitters );

			//add new emitters
			foreach( ParticleEmitter emitter in value )
				array_Emitters_Allocator.AddElement( ref array_Emitters, emitter );

			//set emitters to the native object
			ParticleSystemNative.emitters_clear( nativeSystem );
			for( int n = 0; n < array_Emitters.Length; n++ )
				ParticleSystemNative.emitters_push_back( nativeSystem, array_Emitters[ n ].nativeEmitter );
		}

		static ArrayAllocator<ParticleAffector> array_Affectors_Allocator = new ArrayAllocator<ParticleAffector>( 8, false, 2 );

		unsafe ParticleAffector WrapOnlyNewAffector( void* nativeAffector )
		{
			Type type;
			string typeName = NativeBridge.ReadOutString( ParticleAffectorNative.getType( nativeAffector ) );
			if( !ParticleSystemManager.Instance.affectorTypesByName.TryGetValue( typeName, out type ) )
			{
				Log.Fatal( string.Format( "Unknown affector type \"{0}\"", typeName ) );
				return null;
			}

			ConstructorInfo constructor = type.GetConstructor(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof( ParticleSystem ), typeof( IntPtr ) }, null );
			ParticleAffector result = ( ParticleAffector )constructor.Invoke( new object[] { this, (IntPtr)nativeAffector } );

			return result;
		}

		ParticleAffector[] array_Affectors;

		unsafe void CreateListIfEmpty()
		{
			if( array_Affectors == null )
			{
				int count = ParticleSystemNative.getNumAffectors( nativeSystem );
				array_Affectors = array_Affectors_Allocator.Alloc( count );
				for( int n = 0; n < count; n++ )
				{
					ParticleAffectorNative* nativeAffector = ( ParticleAffectorNative* )ParticleSystemNative.getAffector( nativeSystem, n );
					array_Affectors[ n ] = WrapOnlyNewAffector( nativeAffector );
				}
			}
		}

		/// <summary>
		/// Affectors of this particle system.
		/// </summary>
		[Browsable( false )]
		public ParticleAffector[] Affectors
		{
			get
			{
				CreateListIfEmpty();
				return array_Affectors;
			}
		}

		/// <summary>
		/// Wrapper property for Affectors. Is used for serialization and for the editor.
		/// </summary>
		[Editor( "Engine.Renderer.Editor.ParticleAffectorsCollectionEditor, Renderer.Editor", typeof( UITypeEditor ) ),
		Category( "General" ), DisplayName( "Affectors" ),
		Description( "Particles are modified over time in a particle system by affectors." ),
		TypeConverter( typeof( Engine.Utils.CollectionTypeConverter ) ),
		EditorBrowsable( EditorBrowsableState.Never )]
		public List<ParticleAffector> _AffectorsAsListForEditor
		{
			get { return new List<ParticleAffector>( Affectors ); }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _SetAffectorsForEditor( ParticleAffector[] value )
		{
			//destroy all affectors
			array_Affectors_Allocator.RemoteAllElements( ref array_Affectors );

			//add new affectors
			foreach( ParticleAffector affector in value )
				array_Affectors_Allocator.AddElement( ref array_Affectors, affector );

			//set affectors to the native object
			ParticleSystemNative.affectors_clear( nativeSystem );
			for( int n = 0; n < array_Affectors.Length; n++ )
				ParticleSystemNative.affectors_push_back( nativeSystem, array_Affectors[ n ].nativeAffector );
		}

		/// <summary>
		/// The maximum number of particles this system is allowed to have active at once.
		/// </summary>
		[DefaultValue( 100 ), Category( "Quota" ),
		Description( "The maximum number of particles this system is allowed to have active at once." )]
		public unsafe int Quota
		{
			get { return ParticleSystemNative.getParticleQuota( nativeSystem ); }
			set
			{
				if( value > 300000 )
					value = 300000;
				ParticleSystemNative.setParticleQuotaWithUpdating( nativeSystem, value );
			}
		}

		/// <summary>
		/// Enables or disables automatic calculation Quota.
		/// </summary>
		[Category( "Quota" ), DefaultValue( true )]
		public unsafe bool AutomaticQuota
		{
			get { return ParticleSystemNative.getAutomaticQuota( nativeSystem ); }
			set
			{
				ParticleSystemNative.setAutomaticQuota( nativeSystem, value );

				//Update quota
				if( value )
					UpdateAutomaticQuota();
			}
		}

		/// <summary>
		/// Update automatic calculation Quota.
		/// </summary>
		/// <returns>If changed return <b>true</b>.</returns>
		public unsafe bool UpdateAutomaticQuota()
		{
			if( !AutomaticQuota )
				return false;

			float calculatedQuota = 0;

			foreach( ParticleEmitter emitter in Emitters )
			{
				float usedEmitterTime;
				if( emitter.Duration != Range.Zero )
					usedEmitterTime = emitter.Duration.Maximum;
				else
					usedEmitterTime = emitter.TimeToLive.Maximum;

				if( usedEmitterTime < 0.03f )
					usedEmitterTime = 0.03f;

				calculatedQuota += usedEmitterTime * emitter.EmissionRate;
			}

			//add 20%
			calculatedQuota *= 1.2f;

			//limit
			MathFunctions.Clamp( ref calculatedQuota, 4.0f, 300000 );

			int newQuota = (int)calculatedQuota;

			//not changed
			if( newQuota == Quota )
				return false;

			//set new value
			ParticleSystemNative.setParticleQuotaWithUpdating( nativeSystem, newQuota );
			return true;
		}

		/// <summary>
		/// The name of the material to be used for this billboard set.
		/// </summary>
		[Category( "General" ), Editor( typeof( EditorMaterialUITypeEditor ), typeof( UITypeEditor ) ),
		DefaultValue( "White" ), Description( "The name of the material to be used for this billboard set." )]
		public unsafe string MaterialName
		{
			get { return NativeBridge.ReadOutString( ParticleSystemNative.getMaterialName( nativeSystem ) ); }
			set { ParticleSystemNative.setMaterialName( nativeSystem, value ); }
		}

		/// <summary>
		/// The default dimensions of the particles in this set.
		/// </summary>
		[DefaultValue( typeof( Vec2 ), "1 1" ), EditorLimitsRange( 0.1f, 10 ), Category( "General" ),
		Editor( typeof( Vec2ValueEditor ), typeof( UITypeEditor ) ),
		Description( "The default dimensions of the particles in this set." )]
		public unsafe Vec2 Size
		{
			get
			{
				Vec2 v;
				ParticleSystemNative.getDefaultDimensions( nativeSystem, out v );
				return v;
			}
			set { ParticleSystemNative.setDefaultDimensions( nativeSystem, ref value ); }
		}

		/// <summary>
		/// Whether culling tests particles in this individually 
		/// as well as in a group.
		/// </summary>
		/// <remarks>
		/// Particle sets are typically used for localised effects, like particle 
		/// effects, and so long as they are in a fiarly small area on-screen 
		/// it is usually adequate to cull them as a whole. However, if you 
		/// like to use more spread-out particle sets, you might want to 
		/// individually cull the particles for better speed. This option controls
		/// that. Note that these tests are in addition to straight vertex program
		/// culling.
		/// </remarks>
		[Category( "Special" ), DefaultValue( false ),
		Description( "Whether culling tests particles in this individually as well as in a group." )]
		public unsafe bool CullIndividually
		{
			get { return ParticleSystemNative.getCullIndividually( nativeSystem ); }
			set { ParticleSystemNative.setCullIndividually( nativeSystem, value ); }
		}

		/// <summary>
		/// Whether or not particles are sorted according to the camera.
		/// </summary>
		[Category( "Special" ), DefaultValue( false ),
		Description( "Whether or not particles are sorted according to the camera." )]
		public unsafe bool Sorted
		{
			get { return ParticleSystemNative.getSortingEnabled( nativeSystem ); }
			set { ParticleSystemNative.setSortingEnabled( nativeSystem, value ); }
		}

		/// <summary>
		/// Whether particles remain relative to the node the particle system is attached to.
		/// </summary>
		/// <remarks>
		/// If true, particles remain relative to the particle system's parent node (and hence move when the parent node moves).
		/// If false, they are emitted into world space and move independently of the parent.
		/// </remarks>
		[Category( "Special" ), DefaultValue( false ),
		Description( "Whether particles remain relative to the node the particle system is attached to." )]
		public unsafe bool LocalSpace
		{
			get { return ParticleSystemNative.getKeepParticlesInLocalSpace( nativeSystem ); }
			set { ParticleSystemNative.setKeepParticlesInLocalSpace( nativeSystem, value ); }
		}

		ParticleSystemRenderer renderer;

		/// <summary>
		/// The particle renderer to be used to render this particle system.
		/// </summary>
		[Category( "General" ),
		Description( "The particle renderer to be used to render this particle system." ),
		TypeConverter( typeof( ExpandableObjectConverter ) )]
		public unsafe ParticleSystemRenderer Renderer
		{
			get
			{
				//wrap or create
				if( renderer == null )
				{
					NativeParticleRenderer* nativeRenderer = ( NativeParticleRenderer* )ParticleSystemNative.getRenderer( nativeSystem );
					string typeName = NativeBridge.ReadOutString( NativeParticleRenderer.getType( nativeRenderer ) );

					if( typeName == "billboard" )
						renderer = new BillboardParticleRenderer( nativeRenderer );
					else
						Log.Error( "ParticleSystem.Renderer: Unknown renderer type \"{0}\".", typeName );
				}

				//return the renderer
				return renderer;
			}
		}

		/// <summary>
		/// Creates a new particle emitter of the given type. This method is for the editor.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe ParticleEmitter _EditorCreateEmitter( Type emitterType )
		{
			//make sure we have created the emitter list
			CreateEmitterListIfEmpty();

			//get the emitter type name
			string emitterTypeName = ParticleSystemManager.Instance.emitterNamesByType[ emitterType ];

			//add the emitter
			ParticleEmitterNative* nativeEmitter = ( ParticleEmitterNative* )ParticleSystemNative.addEmitter( nativeSystem, emitterTypeName );
			ParticleEmitter emitter = WrapOnlyOrCreateEmitter( nativeEmitter );

			//add emitter to the list
			array_Emitters_Allocator.AddElement( ref array_Emitters, emitter );

			emitter.Direction = new Vec3( 1, 0, 0 );

			AreaEmitter areaEmitter = emitter as AreaEmitter;
			if( areaEmitter != null )
				areaEmitter.Size = new Vec3( 1, 1, 1 );

			return emitter;
		}

		/// <summary>
		/// Destroys the particle emitter. This method is for the editor.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _EditorDestroyEmitter( ParticleEmitter emitter )
		{
			if( (IntPtr)emitter.nativeEmitter == (IntPtr)0 )
				return;

			int index = Array.IndexOf( Emitters, emitter );
			if( index == -1 )
				return;

			ParticleSystemNative.removeEmitter( nativeSystem, index );
			array_Emitters_Allocator.RemoveElementAt( ref array_Emitters, index );

			emitter.nativeEmitter = null;
		}

		/// <summary>
		/// Creates a particle affector of the given type. This method is for the editor.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe ParticleAffector _EditorCreateAffector( Type affectorType )
		{
			//make sure we have created the affector list
			CreateListIfEmpty();

			//get the affector type name
			string affectorTypeName = ParticleSystemManager.Instance.affectorNamesByType[ affectorType ];

			//add the affector
			ParticleAffectorNative* nativeAffector = ( ParticleAffectorNative* )ParticleSystemNative.addAffector( nativeSystem, affectorTypeName );
			ParticleAffector affector = WrapOnlyNewAffector( nativeAffector );

			//add affector to the list
			array_Affectors_Allocator.AddElement( ref array_Affectors, affector );

			LinearForceAffector linearForceAffector = affector as LinearForceAffector;
			if( linearForceAffector != null )
				linearForceAffector.ForceVector = new Vec3( 0, 0, -1 );

			DeflectorPlaneAffector deflectorPlaneAffector = affector as DeflectorPlaneAffector;
			if( deflectorPlaneAffector != null )
				deflectorPlaneAffector.PlaneNormal = new Vec3( 0, 0, 1 );

			return affector;
		}

		/// <summary>
		/// Destroys the particle affector. This method is for the editor.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _EditorDestroyAffector( ParticleAffector affector )
		{
			if( (IntPtr)affector.nativeAffector == (IntPtr)0 )
				return;

			int index = Array.IndexOf( Affectors, affector );
			if( index == -1 )
				return;

			ParticleSystemNative.removeAffector( nativeSystem, index );
			array_Affectors_Allocator.RemoveElementAt( ref array_Affectors, index );

			affector.nativeAffector = null;
		}

		/// <summary>
		/// Determines that at least one emitter is emitted always.
		/// </summary>
		public bool IsAlwaysEmitted()
		{
			foreach( ParticleEmitter emitter in Emitters )
			{
				if( emitter.IsAlwaysEmitted() )
					return true;
			}
			return false;
		}

		[Browsable( false )]
		public unsafe bool UpdateWhenItNotInView
		{
			get { return ParticleSystemNative.getUpdateWhenItNotInView( nativeSystem ); }
			set { ParticleSystemNative.setUpdateWhenItNotInView( nativeSystem, value ); }
		}
	}

	#endregion
}
