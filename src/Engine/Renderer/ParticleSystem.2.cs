/*
 * Wraps a native particle system in a scene object whose properties read and write the native
 * instance directly. It keeps lazily built arrays of emitter and affector wrappers that mirror the
 * native lists by index. Each wrapper is made by looking up the native type string in
 * ParticleSystemManager and invoking the matching class's (ParticleSystem, IntPtr) constructor.
 * The editor methods change the native list and the cached array together so both keep the same
 * order, which index-based removal relies on. Dispose returns the cached arrays to their pools,
 * unregisters the native pointer and destroys the native system; after that, getters return
 * default values.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Text;
using System.ComponentModel;
using UIEditorDesign = System.Drawing.Design.UITypeEditor;
using System.Reflection;
using Engine.Utils;
using Engine.FileSystem;
using Engine.MathEx;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Class representing particle system.
	/// </summary>
	public sealed class ParticleSystem : MovableObject
	{
		/// <summary>
		/// Name of the template this system was created from; set only in the constructor.
		/// </summary>
		string templateName;

		//vars for renderer
		internal unsafe NativeParticleSystem* nativeParticleSystem;

		//cached fields
		ParticleEmitter[] emitters;
		/// <summary>
		/// Built on first use by CreateAffectors; entry n wraps native affector n, with the same
		/// lifetime as emitters.
		/// </summary>
		ParticleAffector[] affectors;
		/// <summary>
		/// Created on first read of Renderer; Dispose clears its native pointer, after which its
		/// ToString reports it as not initialized.
		/// </summary>
		ParticleSystemRenderer particleSystemRenderer;


		/// <summary>
		/// Takes an existing native system; the template name is only stored for TemplateName.
		/// </summary>
		internal unsafe ParticleSystem( NativeParticleSystem* particleSystem, string templateName )
		{
			nativeParticleSystem = particleSystem;
			this.templateName = templateName;

			base.Init(
				NativeParticleSystem.castToMovableObject( particleSystem ),
				MovableTypes.ParticleSystem );

			// Registers this wrapper under its native pointer so native attached objects can be
			// mapped back to it; Dispose removes the same key.
			SceneManager.Instance.nativeNodeAttachedObjects.Add( (IntPtr)particleSystem, this );
		}

		/// <summary>
		/// Shared pools for the cached arrays: Alloc, AddElement, RemoveElementAt,
		/// RemoteAllElements and Free take, resize or return every system's emitter arrays here.
		/// </summary>
		static ArrayAllocator<ParticleEmitter> emittersAllocCache =
									new ArrayAllocator<ParticleEmitter>( 8, false, 2 );
		static ArrayAllocator<ParticleAffector> affectorsAllocCache =
									new ArrayAllocator<ParticleAffector>( 8, false, 2 );

		/// <summary>
		/// Turns a native emitter into its managed wrapper: the native type string, such as "Box",
		/// is looked up in the manager's registry, and the registered class is built through its
		/// (ParticleSystem, IntPtr) constructor, public or not.
		/// </summary>
		unsafe ParticleEmitter CreateEmitterByType( NativeParticleEmitter* emitter )
		{
			string nativeType = NativeUtils.GetString( NativeParticleEmitter.getType( emitter ) );
			Type type;
			if( !ParticleSystemManager.Instance.propertyEmitterTypes.TryGetValue(
				nativeType, out type ) )
			{
				// An unregistered native type is logged as fatal; if logging returns, the caller
				// stores null for that emitter.
				Log.Fatal( string.Format( "Unknown emitter type \"{0}\"", nativeType ) );
				return null;
			}

			// Every registered emitter class must declare this exact signature; otherwise
			// GetConstructor returns null and the Invoke below fails.
			ConstructorInfo constructor = type.GetConstructor(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new Type[] { typeof( ParticleSystem ), typeof( IntPtr ) }, null );
			ParticleEmitter result = (ParticleEmitter)constructor.Invoke( new object[] { this, (IntPtr)emitter } );

			return result;
		}

		/// <summary>
		/// Same reflection lookup as CreateEmitterByType, but against the affector registry and
		/// constructor.
		/// </summary>
		unsafe ParticleAffector CreateAffectorByType( void* affector )
		{
			string nativeType = NativeUtils.GetString( NativeAffector.getType( affector ) );
			Type type;
			if( !ParticleSystemManager.Instance.propertyAffectorTypes.TryGetValue(
				nativeType, out type ) )
			{
				Log.Fatal( string.Format( "Unknown affector type \"{0}\"", nativeType ) );
				return null;
			}

			ConstructorInfo constructor = type.GetConstructor(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new Type[] { typeof( ParticleSystem ), typeof( IntPtr ) }, null );
			ParticleAffector result = (ParticleAffector)constructor.Invoke(
				new object[] { this, (IntPtr)affector } );

			return result;
		}

		public override unsafe void Dispose()
		{
			if( nativeParticleSystem != null )
			{
				// Disposing after the renderer world has shut down is reported as fatal before the
				// teardown continues.
				if( RendererWorld.Instance == null )
				{
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()",
						System.Reflection.MethodBase.GetCurrentMethod().Name );
				}

				//cleanup cached fields
				if( emitters != null )
				{
					//don't dispose owned objects
					emittersAllocCache.Free( emitters );
					emitters = null;
				}
				if( affectors != null )
				{
					//don't dispose owned objects
					affectorsAllocCache.Free( affectors );
					affectors = null;
				}

				// Base teardown runs while the native object still exists, before it is
				// unregistered and destroyed below.
				DestroyBase();

				// Uses the same pointer key the constructor added, so the lookup no longer finds
				// this wrapper.
				SceneManager.Instance.nativeNodeAttachedObjects.Remove( (IntPtr)nativeParticleSystem );

				NativeSceneManager.destroyParticleSystem(
					SceneManager.nativeSceneManager, nativeParticleSystem );
				nativeParticleSystem = null;

				// The renderer pointer was obtained from this native system, so it is cleared as
				// well.
				if( particleSystemRenderer != null )
					particleSystemRenderer.nativeParticleSystemRenderer = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Gets the name of the template.
		/// </summary>
		[Browsable( false )]
		public string TemplateName
		{
			get { return templateName; }
		}

		/// <summary>
		/// Gets the speed factor.
		/// </summary>
		[Browsable( false )]
		public unsafe float SpeedFactor
		{
			get { return ( nativeParticleSystem != null ) ?
				NativeParticleSystem.getSpeedFactor( nativeParticleSystem ) : 0; }
			set { NativeParticleSystem.setSpeedFactor( nativeParticleSystem, value ); }
		}

		/// <summary>
		/// Gets the number of particles.
		/// </summary>
		[Browsable( false )]
		public unsafe int ParticleCount
		{
			get
			{
				return ( nativeParticleSystem != null ) ?
					NativeParticleSystem.getNumParticles( nativeParticleSystem ) : 0;
			}
		}

		/// <summary>
		/// Enables or disables of all emitters.
		/// </summary>
		/// <param name="enable"><b>true</b> to enable the emitters; <b>false</b> to disable.</param>
		public unsafe void SetEmittersEnable( bool enable )
		{
			// Uses the cached wrappers when they have been built; otherwise it sets each native
			// emitter directly, so this call never creates wrappers.
			if( emitters != null )
			{
				foreach( ParticleEmitter emitter in emitters )
					emitter.Enable = enable;
			}
			else
			{
				int numEmitters = NativeParticleSystem.getNumEmitters( nativeParticleSystem );
				for( int n = 0; n < numEmitters; n++ )
				{
					NativeParticleEmitter* emitter = (NativeParticleEmitter*)
						NativeParticleSystem.getEmitter( nativeParticleSystem, n );
					NativeParticleEmitter.setEnabled( emitter, enable );
				}
			}
		}

		unsafe void CreateEmitters()
		{
			// Runs once; later calls reuse the cached array, which the editor methods keep in step
			// with the native list.
			if( emitters == null )
			{
				int count = NativeParticleSystem.getNumEmitters( nativeParticleSystem );
				emitters = emittersAllocCache.Alloc( count );
				for( int n = 0; n < count; n++ )
				{
					NativeParticleEmitter* list =
						(NativeParticleEmitter*)NativeParticleSystem.getEmitter( nativeParticleSystem, n );
					// Gets null here if the native type has no registered wrapper class.
					emitters[ n ] = CreateEmitterByType( list );
				}
			}
		}

		/// <summary>
		/// Gets the emitters used to create particles.
		/// </summary>
		[Browsable( false )]
		public ParticleEmitter[] Emitters
		{
			get
			{
				CreateEmitters();
				return emitters;
			}
		}

		/// <summary>
		/// Gets a opened on UI collection of emitters.
		/// </summary>
		[Editor( "Engine.Renderer.Editor.ParticleEmittersCollectionEditor, Renderer.Editor", typeof( UIEditorDesign ) )]
		[Description( "Particles are created in a particle system by emitters." )]
		[TypeConverter( typeof( CollectionTypeConverter ) )]
		[DisplayName( "Emitters" )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[Category( "General" )]
		public List<ParticleEmitter> _EmittersAsListForEditor
		{
			// Returns a copy, so editing this list does not change the system; changes go through
			// _SetEmittersForEditor instead.
			get { return new List<ParticleEmitter>( Emitters ); }
		}

		/// <summary>
		/// Sets emitters for the editor. Used by <b>EmittersCollectionConverter</b>
		/// </summary>
		/// <param name="value">The set value.</param>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _SetEmittersForEditor( ParticleEmitter[] value )
		{
			//set cached emitters
			emittersAllocCache.RemoteAllElements( ref emitters );
			// The order of value becomes the new order; each entry must be a wrapper with a live
			// native emitter, because its pointer is pushed below.
			foreach( ParticleEmitter emitter in value )
				emittersAllocCache.AddElement( ref emitters, emitter );

			//set cpp emitters by cached emitters
			NativeParticleSystem.emitters_clear( nativeParticleSystem );
			// Pushing in cached order makes native index n match emitters[n], which
			// _EditorDestroyEmitter depends on when it removes by index.
			for( int n = 0; n < emitters.Length; n++ )
				NativeParticleSystem.emitters_push_back( nativeParticleSystem,
					emitters[ n ].nativeParticleEmitter );
		}

		unsafe void CreateAffectors()
		{
			if( affectors == null )
			{
				// Built once, the same way as CreateEmitters, so the cached index matches the
				// native affector index.
				int count = NativeParticleSystem.getNumAffectors( nativeParticleSystem );
				affectors = affectorsAllocCache.Alloc( count );
				for( int n = 0; n < count; n++ )
				{
					NativeAffector* affector = (NativeAffector*)
						NativeParticleSystem.getAffector( nativeParticleSystem, n );
					affectors[ n ] = CreateAffectorByType( affector );
				}
			}
		}

		/// <summary>
		/// Gets a collection of affectors.
		/// </summary>
		[Browsable( false )]
		public ParticleAffector[] Affectors
		{
			get
			{
				CreateAffectors();
				return affectors;
			}
		}

		/// <summary>
		/// Gets a opened on UI collection of affectors.
		/// </summary>
		[DisplayName( "Affectors" )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		[TypeConverter( typeof( CollectionTypeConverter ) )]
		[Description( "Particles are modified over time in a particle system by affectors." )]
		[Editor( "Engine.Renderer.Editor.ParticleAffectorsCollectionEditor, Renderer.Editor", typeof( UIEditorDesign ) )]
		[Category( "General" )]
		public List<ParticleAffector> _AffectorsAsListForEditor
		{
			get { return new List<ParticleAffector>( Affectors ); }
		}

		/// <summary>
		/// Sets the affectors for editor. Used by <b>AffectorsCollectionConverter</b>
		/// </summary>
		/// <param name="value">The set value.</param>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _SetAffectorsForEditor( ParticleAffector[] value )
		{
			//set cached affectors
			affectorsAllocCache.RemoteAllElements( ref affectors );
			// Same order rule as _SetEmittersForEditor: the cache is rebuilt from value first,
			// then the native list is rebuilt from the cache.
			foreach( ParticleAffector affector in value )
				affectorsAllocCache.AddElement( ref affectors, affector );

			//set cpp affectors by cached affectors
			NativeParticleSystem.affectors_clear( nativeParticleSystem );
			for( int n = 0; n < affectors.Length; n++ )
				NativeParticleSystem.affectors_push_back( nativeParticleSystem, affectors[ n ].nativeParticleAffector );
		}

		/// <summary>
		/// Gets or sets the maximum number of particles this system is allowed to have active in the system at once.
		/// </summary>
		[Description( "The maximum number of particles this system is allowed to have active at once." )]
		[Category( "Quota" )]
		[DefaultValue( 100 )]
		public unsafe int Quota
		{
			get
			{
				return ( nativeParticleSystem != null ) ?
					NativeParticleSystem.getParticleQuota( nativeParticleSystem ) : 0;
			}
			set
			{
				// Capped at 300000, the same upper bound UpdateAutomaticQuota uses; the native
				// call both stores the quota and updates the system.
				if( value > 300000 )
					value = 300000;
				NativeParticleSystem.setParticleQuotaWithUpdating( nativeParticleSystem, value );
			}
		}

		/// <summary>
		/// Whether the quota is calculated automatically from the emitters.
		/// </summary>
		[DefaultValue( true )]
		[Category( "Quota" )]
		public unsafe bool AutomaticQuota
		{
			get
			{
				return ( nativeParticleSystem != null ) ?
					NativeParticleSystem.getAutomaticQuota( nativeParticleSystem ) : false;
			}
			set
			{
				// Turning it on recomputes the quota at once; turning it off keeps whatever quota
				// is current.
				NativeParticleSystem.setAutomaticQuota( nativeParticleSystem, value );

				if( value )
					UpdateAutomaticQuota();
			}
		}

		/// <summary>
		/// Updates the quota automatically from the emitters.
		/// </summary>
		/// <returns>Returns the updates, value changed.</returns>
		public unsafe bool UpdateAutomaticQuota()
		{
			// Returns false without touching the quota when automatic sizing is off.
			if( !AutomaticQuota )
				return false;

			float total = 0;
			foreach( ParticleEmitter emitter in Emitters )
			{
				float ttl;
				// An emitter with a nonzero Duration uses its longest duration as its lifetime
				// estimate; otherwise it uses the longest particle time to live.
				if( emitter.Duration != Range.Zero )
					ttl = emitter.Duration.Maximum;
				else
					ttl = emitter.TimeToLive.Maximum;

				// Sets a floor of 0.03 seconds so an emitter with a zero lifetime still adds to
				// the total.
				if( ttl < .03f )
					ttl = .03f;
				// Example: lifetime 2 at rate 50 adds 100, and lifetime 0.01 at rate 10 adds 0.03
				// × 10 = 0.3; the total of 100.3 × 1.2 = 120.36 truncates to a quota of 120.
				total += ttl * (float)emitter.EmissionRate;
			}
			total *= 1.2f; //20% room for error
			float quota = total;
			// Clamped to the range 4 to 300000, so a system with no emitters still gets a quota of
			// 4.
			MathFunctions.Clamp( ref quota, 4, 300000 );
			int newQuota = (int)quota;

			// Writes only when the truncated value differs from the current quota; the return
			// value says whether it changed.
			if( newQuota != Quota )
			{
				NativeParticleSystem.setParticleQuotaWithUpdating( nativeParticleSystem, newQuota );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets or sets the name of the material this billboard set uses.
		/// </summary>
		[Description( "The name of the material to be used for this billboard set." )]
		[DefaultValue( "White" )]
		[Editor( typeof( EditorMaterialUITypeEditor ), typeof( UIEditorDesign ) )]
		[Category( "General" )]
		public unsafe string MaterialName
		{
			get
			{
				return ( nativeParticleSystem != null ) ? NativeUtils.GetString(
					NativeParticleSystem.getMaterialName( nativeParticleSystem ) ) : "";
			}
			set { NativeParticleSystem.setMaterialName( nativeParticleSystem, value ); }
		}

		/// <summary>
		/// Gets or sets the default dimensions for particles using this billboard set.
		/// </summary>
		[Editor( typeof( Vec2ValueEditor ), typeof( UIEditorDesign ) )]
		[DefaultValue( typeof( Vec2 ), "1 1" )]
		[Category( "General" )]
		[EditorLimitsRangeAttribute( .1f, 10.0f )]
		[Description( "The default dimensions of the particles in this set." )]
		public unsafe Vec2 Size
		{
			get
			{
				// Returns Vec2.Zero once disposed; otherwise the native default dimensions.
				if( nativeParticleSystem == null )
					return Vec2.Zero;
				Vec2 size;
				NativeParticleSystem.getDefaultDimensions( nativeParticleSystem, out size );
				return size;
			}
			set { NativeParticleSystem.setDefaultDimensions( nativeParticleSystem, ref value ); }
		}

		/// <summary>
		/// Whether culling tests particles in this individually as well as in a group.
		/// </summary>
		[Description( "Whether culling tests particles in this individually as well as in a group." )]
		[Category( "Special" )]
		[DefaultValue( false )]
		public unsafe bool CullIndividually
		{
			get
			{
				return ( nativeParticleSystem != null ) ?
					NativeParticleSystem.getCullIndividually( nativeParticleSystem ) : false;
			}
			set { NativeParticleSystem.setCullIndividually( nativeParticleSystem, value ); }
		}

		/// <summary>
		/// Whether or not particles are sorted according to the camera.
		/// </summary>
		[Description( "Whether or not particles are sorted according to the camera." )]
		[Category( "Special" )]
		[DefaultValue( false )]
		public unsafe bool Sorted
		{
			get
			{
				return ( nativeParticleSystem != null ) ?
					NativeParticleSystem.getSortingEnabled( nativeParticleSystem ) : false;
			}
			set { NativeParticleSystem.setSortingEnabled( nativeParticleSystem, value ); }
		}

		/// <summary>
		/// Whether particles remain relative to the node the particle system is attached to.
		/// </summary>
		[Description( "Whether particles remain relative to the node the particle system is attached to." )]
		[Category( "Special" )]
		[DefaultValue( false )]
		public unsafe bool LocalSpace
		{
			get
			{
				return ( nativeParticleSystem != null ) ?
					NativeParticleSystem.getKeepParticlesInLocalSpace( nativeParticleSystem ) : false;
			}
			set { NativeParticleSystem.setKeepParticlesInLocalSpace( nativeParticleSystem, value ); }
		}

		/// <summary>
		/// Gets the renderer to be used to render this particle system.
		/// </summary>
		[Description( "The particle renderer to be used to render this particle system." )]
		[Category( "General" )]
		[TypeConverter( typeof( ExpandableObjectConverter ) )]
		public unsafe ParticleSystemRenderer Renderer
		{
			get
			{
				if( nativeParticleSystem == null )
					return null;

				// The wrapper is made once and then reused on later reads.
				if( particleSystemRenderer == null )
				{
					NativeParticleSystemRenderer* nativeRenderer =
						(NativeParticleSystemRenderer*)NativeParticleSystem.getRenderer( nativeParticleSystem );
					string nativeType = NativeUtils.GetString( NativeParticleSystemRenderer.getType( nativeRenderer ) );
					// Only the "billboard" type has a wrapper; any other type logs an error and
					// returns null, and the lookup is tried again on the next read.
					if( nativeType == "billboard" )
						particleSystemRenderer = new BillboardParticleRenderer( nativeRenderer );
					else
						Log.Error( "ParticleSystem.Renderer: Unknown renderer type \"{0}\".", nativeType );
				}

				return particleSystemRenderer;
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe ParticleEmitter _EditorCreateEmitter( Type emitterType )
		{
			// Builds the cached wrappers first so the array already mirrors every native emitter
			// before the new one is appended to it.
			CreateEmitters();

			// The indexer throws KeyNotFoundException when emitterType was never registered with
			// the manager.
			string nativeEmitterType = ParticleSystemManager.Instance.propertyEmitterTypesReverse[ emitterType ];

			NativeParticleEmitter* emitter = (NativeParticleEmitter*)NativeParticleSystem.addEmitter(
				nativeParticleSystem, nativeEmitterType );

			ParticleEmitter result = CreateEmitterByType( emitter );

			// Appended right after the native add so the cached array gains the new emitter along
			// with the native list.
			emittersAllocCache.AddElement( ref emitters, result );

			//default speed is 0. Initialize the direction property!
			result.Direction = new Vec3( 1, 0, 0 );
			if( result is AreaEmitter )
				( (AreaEmitter)result ).Size = new Vec3( 1, 1, 1 );

			return result;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _EditorDestroyEmitter( ParticleEmitter emitter )
		{
			// An emitter that was already destroyed has a null pointer, so a second call returns
			// here.
			if( emitter.nativeParticleEmitter == null )
				return;

			// Gets -1 when the emitter is not in this system's list; nothing is removed in that
			// case.
			int index = Array.IndexOf<ParticleEmitter>( Emitters, emitter );
			if( index == -1 )
				return;

			// Removes by index, so the native and cached orders must match for the right emitter
			// to go.
			NativeParticleSystem.removeEmitter( nativeParticleSystem, index );
			emittersAllocCache.RemoveElementAt( ref emitters, index );
			// Clearing the pointer marks the wrapper as destroyed for the check above.
			emitter.nativeParticleEmitter = null;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe ParticleAffector _EditorCreateAffector( Type affectorType )
		{
			// Builds the cached affectors before appending, for the same index reason as
			// _EditorCreateEmitter.
			CreateAffectors();

			string nativeAffectorType = ParticleSystemManager.Instance.propertyAffectorTypesReverse[ affectorType ];

			void* affector = (void*)NativeParticleSystem.addAffector(
				nativeParticleSystem, nativeAffectorType );

			ParticleAffector result = CreateAffectorByType( affector );

			affectorsAllocCache.AddElement( ref affectors, result );

			//default vector of some affectors is 0. Initialize the vector property!
			if( result is LinearForceAffector )
				( (LinearForceAffector)result ).ForceVector = new Vec3( 0, 0, -1 );
			// A new deflector plane gets an upward unit normal, like the force vector set above.
			if( result is DeflectorPlaneAffector )
				( (DeflectorPlaneAffector)result ).PlaneNormal = new Vec3( 0, 0, 1 );

			return result;
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _EditorDestroyAffector( ParticleAffector affector )
		{
			// Returns early for an affector already destroyed, as for emitters.
			if( affector.nativeParticleAffector == null )
				return;

			int index = Array.IndexOf<ParticleAffector>( Affectors, affector );
			if( index == -1 )
				return;

			// Removes by index, so this relies on the same order rule as emitter removal.
			NativeParticleSystem.removeAffector( nativeParticleSystem, index );
			affectorsAllocCache.RemoveElementAt( ref affectors, index );
			affector.nativeParticleAffector = null;
		}

		/// <summary>
		/// Whether there are emitters emitted always.
		/// </summary>
		/// <returns>Returns <b>true</b> if any emitter are emitted always.</returns>
		public bool IsAlwaysEmitted()
		{
			// True as soon as one emitter reports it; a system with no emitters gives false.
			foreach( ParticleEmitter emitter in Emitters )
				if( emitter.IsAlwaysEmitted() )
					return true;
			return false;
		}

		/// <summary>
		/// Checks to see whether this emitter will be informed even when not visible.
		/// </summary>
		[Browsable( false )]
		public unsafe bool UpdateWhenItNotInView
		{
			get
			{
				return ( nativeParticleSystem != null ) ?
					NativeParticleSystem.getUpdateWhenItNotInView( nativeParticleSystem ) : false;
			}
			set
			{
				NativeParticleSystem.setUpdateWhenItNotInView( nativeParticleSystem, value );
			}
		}
	}
}
