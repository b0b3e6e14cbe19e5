/*
 * Wraps native compositors in managed Compositor objects and caches them by name, so each native
 * compositor gets only one wrapper. Create() builds the single instance. Its Init first lists
 * every native compositor and wraps each one through GetByName. It then scans the engine component
 * assemblies for CompositorInstance and CompositorParameters subclasses tagged with
 * CompositorNameAttribute. Last, it reads priorities from a config file, which needs the wrappers
 * to exist already. When no tagged subclass exists for an effect, lookups of its instance class or
 * parameters class fall back to the base class.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Engine.FileSystem;
using C = NativeInterface.C;

namespace Engine.Renderer
{
	public sealed class CompositorManager
	{
		static CompositorManager instance;
		Dictionary<string, Compositor> compositors = new Dictionary<string, Compositor>(); //Keys: Compositor names.
		internal Dictionary<string, string> virtualNameToRealName = new Dictionary<string, string>();

		//dynamic compositor types
		Dictionary<string, Type> typeByName = new Dictionary<string, Type>();
		/// <summary>
		/// Both maps are keyed by the CompositorNameAttribute value and filled once by
		/// GetCompositorTypes; a second type tagged with a name already present makes
		/// Dictionary.Add throw.
		/// </summary>
		Dictionary<string, Type> compositorParametersTypeByName = new Dictionary<string, Type>();

		internal CompositorManager() { }

		public static CompositorManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Asks the native manager to create the compositor, and returns null when no native
		/// pointer comes back. A name that is already cached makes Add throw, so the name must be
		/// new.
		/// </summary>
		public unsafe Compositor Create( string name )
		{
			C.Ogre.Compositor* ptr0 = (C.Ogre.Compositor*)C.Ogre.CompositorManager.create( RendererWorld.nativePointer, name );
			if( ptr0 == null )
				return null;

			Compositor compositor = new Compositor( ptr0, name );
			compositors.Add( name, compositor );
			return compositor;
		}

		/// <summary>
		/// Checks the managed cache first and then the native manager. A wrapper made here is
		/// cached, so later calls return the same object. Returns null when neither side knows the
		/// name.
		/// </summary>
		public unsafe Compositor GetByName( string name )
		{
			Compositor value;
			if( compositors.TryGetValue( name, out value ) )
				return value;

			//get from Ogre
			C.Ogre.Compositor* ptr0 = (C.Ogre.Compositor*)C.Ogre.CompositorManager.getByName( RendererWorld.nativePointer, name );
			if( ptr0 != null )
			{
				value = new Compositor( ptr0, name );
				compositors.Add( name, value );
				return value;
			}

			return null;
		}

		/// <summary>
		/// Must run once before Instance is used; a second call fails the assertion.
		/// </summary>
		internal static void Create()
		{
			Trace.Assert( instance == null );
			instance = new CompositorManager();
			instance.Init();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}

		internal unsafe void Init()
		{
			//Create compositors
			{
				List<string> names = new List<string>();

				// Names are only gathered during the native callback; they are wrapped after
				// getCompositors has returned.
				C.Ogre.CompositorManager.getCompositorsDelegate del =
					delegate( string compositorName )
					{
						names.Add( compositorName );
					};
				C.Ogre.CompositorManager.getCompositors( RendererWorld.nativePointer, del );

				foreach( string name in names )
					GetByName( name );
			}

			//find compositor classes
			GetCompositorTypes();

			// Runs after the wrapping above because it resolves compositors through GetByName and
			// sets Priority on them.
			LoadPriorities();
		}

		internal void ShutdownInternal()
		{
			// The body never removes an entry itself, so the loop ends only if each
			// Compositor.Shutdown call takes its entry out of the dictionary, as RemoveCompositor
			// does.
			while( compositors.Count != 0 )
			{
				Dictionary<string, Compositor>.Enumerator enumerator = compositors.GetEnumerator();
				enumerator.MoveNext();
				enumerator.Current.Value.Shutdown();
			}
		}

		/// <summary>
		/// Drops the compositor from the cache, then removes it by name from every viewport of
		/// every render target.
		/// </summary>
		internal void RemoveCompositor( Compositor compositor )
		{
			compositors.Remove( compositor.Name );

			//notify render targets: remove compositor from viewports
			foreach( RenderTarget renderTarget in RendererWorld.Instance.renderTargets.Values )
			{
				foreach( Viewport viewport in renderTarget.AllViewports )
					viewport.RemoveCompositor( compositor.Name );
			}
		}

		/// <summary>
		/// Each entry-point assembly of the engine components is loaded once, skipping duplicates.
		/// Then every type in each assembly is checked against both base classes. The method always
		/// returns true.
		/// </summary>
		bool GetCompositorTypes()
		{
			List<Assembly> loadedAssemblies = new List<Assembly>();

			//find loaded assemblies
			EngineComponentManager.ComponentInfo[] components = EngineComponentManager.Instance.GetComponentsByType( EngineComponentManager.ComponentTypeFlags.Engine, true );
			foreach( EngineComponentManager.ComponentInfo component in components )
			{
				EngineComponentManager.ComponentInfo.PathInfo[] pathes = component.GetAllEntryPointsForThisPlatform();
				foreach( EngineComponentManager.ComponentInfo.PathInfo pathInfo in pathes )
				{
					Assembly assembly = AssemblyUtils.LoadAssemblyByRealFileName( pathInfo.Path, false );
					if( !loadedAssemblies.Contains( assembly ) )
						loadedAssemblies.Add( assembly );
				}
			}

			//get CompositorInstance subclasses
			foreach( Assembly assembly in loadedAssemblies )
			{
				Type baseType = typeof( CompositorInstance );
				Type parametersBaseType = typeof( CompositorParameters );

				foreach( Type type in assembly.GetTypes() )
				{
					//CompositorInstance
					if( type != baseType && baseType.IsAssignableFrom( type ) )
					{
						//Get CompositorNameAttribute custom attribute. Required on the class.
						string compositorName = null;
						CompositorNameAttribute[] attributes = (CompositorNameAttribute[])type.GetCustomAttributes(
							typeof( CompositorNameAttribute ), true );
						if( attributes.Length != 0 )
							compositorName = attributes[ 0 ].Value;

						if( compositorName != null )
							typeByName.Add( compositorName, type );
					}

					//CompositorParameters
					if( type != parametersBaseType && parametersBaseType.IsAssignableFrom( type ) )
					{
						//Get CompositorNameAttribute custom attribute. Required on the class.
						string compositorName = null;
						CompositorNameAttribute[] attributes = (CompositorNameAttribute[])type.GetCustomAttributes(
							typeof( CompositorNameAttribute ), true );
						if( attributes.Length != 0 )
							compositorName = attributes[ 0 ].Value;

						if( compositorName != null )
							compositorParametersTypeByName.Add( compositorName, type );
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Falls back to the base CompositorInstance when no tagged subclass was registered for the
		/// name.
		/// </summary>
		internal Type GetCompositorInstanceType( string compositorName )
		{
			Type value = null;
			if( typeByName.TryGetValue( compositorName, out value ) )
				return value;
			return typeof( CompositorInstance );
		}

		public Type GetCompositorParametersType( string compositorName )
		{
			Type value = null;
			if( compositorParametersTypeByName.TryGetValue( compositorName, out value ) )
				return value;
			return typeof( CompositorParameters );
		}

		public ICollection<Compositor> Compositors
		{
			get { return compositors.Values; }
		}

		/// <summary>
		/// Each attribute of the "priorities" block names a compositor and gives it an integer
		/// priority. For example, Bloom = 5 sets that compositor's Priority to 5. A missing file, a
		/// failed load or a missing block leaves priorities unchanged. Unknown names are skipped. A
		/// value that is not an integer makes int.Parse throw.
		/// </summary>
		void LoadPriorities()
		{
			string configName = "Base\\FullScreenEffects\\CompositorTypes.config";
			if( !VirtualFile.Exists( configName ) )
				return;
			TextBlock block = TextBlockUtils.LoadFromVirtualFile( configName );
			if( block == null )
				return;

			TextBlock priorities = block.FindChild( "priorities" );
			if( priorities != null )
			{
				foreach( TextBlock.Attribute attribute in priorities.Attributes )
				{
					Compositor compositor = GetByName( attribute.Name );
					if( compositor != null )
					{
						compositor.Priority = int.Parse( attribute.Value );
					}
				}
			}
		}
	}

	/// <summary>
	/// An attribute specifies the name of compositor in CompositorInstance subclasses.
	/// </summary>
	public sealed class CompositorNameAttribute : Attribute
	{
		string value;

		public CompositorNameAttribute( string value )
		{
			this.value = value;
		}

		public string Value
		{
			get { return value; }
		}
	}
}
