/*
 * Keeps a managed registry of Compositor wrappers keyed by name, built lazily from the native
 * compositor manager, plus tables of custom instance and parameter types found through a config
 * file. Initialize creates the singleton, collects every native compositor name, and wraps each
 * one through GetByName before scanning the listed assemblies. Shutdown disposes the compositors
 * one at a time. Each Compositor.Dispose calls back into Unregister, which removes it from the
 * dictionary and from every viewport, and that removal is what lets DestroyAll finish.
 */
namespace Engine.Renderer;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Engine.FileSystem;
using Engine.Utils;
using OgreInterop;
using OgreNative.Misc;

/// <summary>
/// This class manages the registration and application of Compositor effects
/// to Viewports.
/// </summary>
public sealed class CompositorManager
{
	/// <summary>
	/// Both Create and GetByName insert with Add, and Create does not consult the cache first, so a
	/// name already wrapped here makes Add throw.
	/// </summary>
	Dictionary<string, Compositor> compositors = new Dictionary<string, Compositor>();

	internal Dictionary<string, string> compositorNameMap = new Dictionary<string, string>();

	/// <summary>
	/// Keyed by the CompositorNameAttribute value and filled only by LoadCustomCompositorInstances;
	/// lookups fall back to the base types when a name is absent.
	/// </summary>
	Dictionary<string, Type> customCompositorInstanceTypes = new Dictionary<string, Type>();
	Dictionary<string, Type> customCompositorParameterTypes = new Dictionary<string, Type>();

	/// <summary>
	/// Gets a singleton instance of the CompositorManager.
	/// </summary>
	public static CompositorManager Instance { get { return instance; } }

	internal CompositorManager()
	{
	}

	/// <summary>
	/// Create a new compositor instance from scratch.
	/// </summary>
	public unsafe Compositor Create( string name )
	{
		CompositorPtrNative* comp = (CompositorPtrNative*)CompositorManagerInterop.create( RendererWorld.NativeRoot, name );
		// A null native result is returned as null and nothing is registered.
		if( (IntPtr)comp == IntPtr.Zero )
			return null;

		// The Compositor constructor calls Load, so the native compositor is loaded and its
		// support flag decided before it enters the registry.
		Compositor ret = new Compositor( comp, name );
		compositors.Add( name, ret );

		return ret;
	}

	/// <summary>
	/// Get a Compositor by name.
	/// </summary>
	/// <returns></returns>
	public unsafe Compositor GetByName( string name )
	{
		Compositor value;
		// A cached wrapper is returned first, so repeated lookups reuse one object per name.
		if( compositors.TryGetValue( name, out value ) )
			return value;

		CompositorPtrNative* ptr = (CompositorPtrNative*)CompositorManagerInterop.getByName( RendererWorld.NativeRoot, name );
		if( (IntPtr)ptr != IntPtr.Zero )
		{
			value = new Compositor( ptr, name );
			compositors.Add( name, value );
			return value;
		}

		// Null means neither the cache nor the native manager knows the name.
		return null;
	}

	//.........................................................................

	static CompositorManager instance;

	internal static void Initialize()
	{
		// Reports a failed assertion if Initialize is called twice without Shutdown in between.
		Trace.Assert( instance == null );
		instance = new CompositorManager();

		instance.LoadCompositors();
	}

	internal static void Shutdown()
	{
		if( instance != null )
		{
			// This must run before instance is nulled, because each Compositor.Dispose calls
			// CompositorManager.Instance.Unregister.
			instance.DestroyAll();
			instance = null;
		}
	}

	internal unsafe void LoadCompositors()
	{
		List<string> names = new List<string>();
		// The native enumeration only fills a list through the callback; the wrappers are created
		// after it returns.
		CompositorManagerInterop.getCompositors( RendererWorld.NativeRoot,
			delegate( string compositorName )
			{
				names.Add( compositorName );
			} );

		foreach( string s in names )
		{
			GetByName( s );
		}

		LoadCustomCompositorInstances();
	}

	internal void DestroyAll()
	{
		while( compositors.Count != 0 )
		{
			// This takes the first entry, disposes it, and breaks at once, because Dispose removes
			// the entry through Unregister and the enumerator must not be advanced after the
			// dictionary changes. With three compositors the while loop runs three times, each
			// time starting a fresh enumeration.
			foreach( Compositor c in compositors.Values )
			{
				c.Dispose();
				break;
			}
		}
	}

	internal void Unregister( Compositor compositor )
	{
		compositors.Remove( compositor.Name );

		// remove the compositor from all viewports using it
		foreach( RenderTarget i in RendererWorld.Instance.renderTargetByNativePointer.Values )
		{
			// This removes the compositor by name from each viewport of each render target the
			// renderer knows.
			foreach( Viewport j in i.viewports )
				j.RemoveCompositor( compositor.Name );
		}
	}

	bool LoadCustomCompositorInstances()
	{
		// A missing file or a block that fails to load both return true and leave the custom type
		// tables empty.
		if( !VirtualFile.Exists( "Definitions/Renderer.config" ) )
			return true;

		var block = TextBlockUtils.LoadFromVirtualFile( "Definitions/Renderer.config" );
		if( block == null )
			return true;

		//load custom compositor instance class assemblies
		{
			var assembliesBlock = block.FindChild( "compositorInstanceClassAssemblies" );
			if( assembliesBlock != null )
			{
				foreach( var globalParameterBlock in assembliesBlock.Children )
				{
					// Each child of the assemblies block names one assembly through its file
					// attribute.
					string fileName = globalParameterBlock.GetAttribute( "file" );

					Assembly assembly = AssemblyUtils.LoadAssemblyByRealFileName( fileName );
					Type globalParameterType = typeof( CompositorInstance );
					Type buttonType = typeof( CompositorParameters );

					// Each type is tested against both base classes. Only subclasses carrying a
					// CompositorNameAttribute, inherited ones included, are registered. A name
					// registered twice makes Add throw.
					foreach( Type type in assembly.GetTypes() )
					{
						//load instance class
						if( type != globalParameterType && globalParameterType.IsAssignableFrom( type ) )
						{
							//get CompositorName attribute values
							string name = null;
							var customNameAttributes = (CompositorNameAttribute[])
								type.GetCustomAttributes( typeof( CompositorNameAttribute ), true );
							if( customNameAttributes.Length != 0 )
								name = customNameAttributes[ 0 ].Value;

							if( name != null )
								customCompositorInstanceTypes.Add( name, type );
						}

						//load parameter class
						if( type != buttonType && buttonType.IsAssignableFrom( type ) )
						{
							//get CompositorName attribute values
							string name = null;
							var customNameAttributes = (CompositorNameAttribute[])
								type.GetCustomAttributes( typeof( CompositorNameAttribute ), true );
							if( customNameAttributes.Length != 0 )
								name = customNameAttributes[ 0 ].Value;

							if( name != null )
								customCompositorParameterTypes.Add( name, type );
						}
					}
				}
			}
		}

		return true;
	}

	internal Type GetInstanceType( string name )
	{
		// For example, with no custom entry for "Blur" this returns typeof(CompositorInstance).
		Type value = null;
		if( customCompositorInstanceTypes.TryGetValue( name, out value ) )
			return value;
		else
			return typeof( CompositorInstance );
	}

	public Type GetCompositorParametersType( string compositorName )
	{
		Type value = null;
		if( customCompositorParameterTypes.TryGetValue( compositorName, out value ) )
			return value;
		else
			return typeof( CompositorParameters );
	}

	/// <summary>
	/// Gets the registered compositors.
	/// </summary>
	public ICollection<Compositor> Compositors
	{
		// This is a live view of the dictionary values, so later Create or Unregister calls change
		// it, and changing it while it is being iterated throws.
		get { return compositors.Values; }
	}
};
