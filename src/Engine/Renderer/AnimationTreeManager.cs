/*
 * Keeps one shared registry that maps block names to block classes in both directions, plus a
 * cache of animation tree templates loaded from virtual files. Init creates the instance and
 * registers the nine built-in block types, and Shutdown clears it, so Instance is null outside
 * that window. LoadTemplate reads a text block and builds a tree with no mesh object. When caching
 * is allowed, it stores that tree under its file name. LoadForMeshObject builds a fresh tree bound
 * to a mesh object from such a template, so a cached template is shared by every caller.
 */
#region Using directives
using System;
using System.Collections.Generic;
using Engine;
using Engine.MathEx;
using Engine.Utils;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Manages animation tree block types and animation tree templates.
	/// </summary>
	public sealed class AnimationTreeManager
	{
		static AnimationTreeManager instance;

		Dictionary<string, Type> nameToTypeMap = new Dictionary<string, Type>();
		Dictionary<Type, string> typeToNameMap = new Dictionary<Type, string>();

		Dictionary<string, AnimationTree> cachedTemplates = new Dictionary<string, AnimationTree>();

		////////////////////////////////////////////////////////////////////////////////////////////////////

		public AnimationTreeManager()
			: base()
		{
		}

		internal static void Init()
		{
			// Calling Init a second time is logged as fatal rather than silently replacing the
			// existing registry.
			if( instance != null )
				Log.Fatal( "AnimationTreeManager: Init: instance != null." );

			instance = new AnimationTreeManager();
			instance.RegisterDefaultBlockTypes();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.DisposeBeforeSimulationSubsystemsShutdown();

				instance = null;
			}
		}

		public static AnimationTreeManager Instance
		{
			get { return instance; }
		}

		void RegisterDefaultBlockTypes()
		{
			RegisterBlockType( "Output", typeof( AnimationTree.OutputBlock ) );
			RegisterBlockType( "Transition", typeof( AnimationTree.TransitionBlock ) );
			RegisterBlockType( "Animation", typeof( AnimationTree.AnimationSourceBlock ) );
			RegisterBlockType( "Parameter", typeof( AnimationTree.ParameterBlock ) );
			RegisterBlockType( "Direction8Sides", typeof( AnimationTree.Direction8SidesBlock ) );
			RegisterBlockType( "LookAt", typeof( AnimationTree.LookAtBlock ) );
			RegisterBlockType( "Trigger", typeof( AnimationTree.TriggerBlock ) );
			RegisterBlockType( "Sum", typeof( AnimationTree.SumBlock ) );
			RegisterBlockType( "Blend", typeof( AnimationTree.BlendBlock ) );
		}

		void DisposeBeforeSimulationSubsystemsShutdown()
		{
		}

		/// <summary>
		/// The duplicate check looks only at the name and runs before either map is changed.
		/// </summary>
		public void RegisterBlockType( string name, Type classType )
		{
			if( nameToTypeMap.ContainsKey( name ) )
				Log.Fatal( "AnimationTreeManager: RegisterBlockType: Block with name \"{0}\" is already registered.", name );

			nameToTypeMap.Add( name, classType );
			typeToNameMap.Add( classType, name );
		}

		/// <summary>
		/// An unknown name yields null instead of throwing; GetBlockName does the same for an
		/// unregistered type.
		/// </summary>
		internal Type GetBlockType( string name )
		{
			Type value;
			if( nameToTypeMap.TryGetValue( name, out value ) )
				return value;
			return null;
		}

		internal string GetBlockName( Type type )
		{
			string value;
			if( typeToNameMap.TryGetValue( type, out value ) )
				return value;
			return null;
		}

		public AnimationTree Create()
		{
			return new AnimationTree( null );
		}

		/// <summary>
		/// Loads an animation tree template.
		/// </summary>
		public AnimationTree LoadTemplate( string fileName, bool allowLoadingFromCache )
		{
			AnimationTree tree = null;
			// A cache hit returns the same tree instance on every call, so all callers share and
			// can see changes to it.
			if( allowLoadingFromCache )
			{
				if( cachedTemplates.TryGetValue( fileName, out tree ) )
					return tree;
			}

			TextBlock block = TextBlockUtils.LoadFromVirtualFile( fileName );
			// A missing file yields null, and a parse failure is logged and also yields null;
			// nothing is cached in either case.
			if( block == null )
				return null;

			tree = new AnimationTree( null );
			string error;
			if( !tree.Load( block, out error ) )
			{
				Log.Error( error );
				return null;
			}

			// Only trees that loaded successfully are cached, and only when the caller allowed it;
			// with caching off, every call rereads the file.
			if( allowLoadingFromCache )
				cachedTemplates.Add( fileName, tree );

			return tree;
		}

		public AnimationTree LoadForMeshObject( string fileName, MeshObject meshObject,
			bool allowLoadingFromCache )
		{
			AnimationTree template = LoadTemplate( fileName, allowLoadingFromCache );
			if( template == null )
				return null;

			// Each call builds a new mesh-bound tree, while the template it is built from may be
			// the shared cached one.
			AnimationTree tree = new AnimationTree( meshObject );
			tree.ApplyTemplate( template );
			return tree;
		}

		public void ClearCache()
		{
			// The dictionary is replaced rather than emptied, so trees already handed out stay
			// usable by whoever holds them.
			cachedTemplates = new Dictionary<string, AnimationTree>();
		}

	}
}
