/*
 * Holds the single registry that maps native emitter and affector type names to their managed
 * wrapper classes in both directions. It also runs the template operations that go through the
 * native renderer world: parsing script files, unloading, looking up and listing templates, and
 * making unused names. Init must run before any ParticleSystem builds wrappers, because creating a
 * wrapper reads these dictionaries, and Shutdown drops them. _SaveParticleSystemToLines writes a
 * system back as script text by walking the parameter dictionaries of the system, its renderer,
 * its emitters and its affectors.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Diagnostics;
using System.IO;
using Engine.FileSystem;
#endregion

namespace Engine.Renderer
{
	public sealed class ParticleSystemManager
	{
		private ParticleSystemManager() { }

		static ParticleSystemManager instance;
		internal static void Init()
		{
			// Only one instance may exist; calling Init again without Shutdown fails this
			// assertion.
			Trace.Assert( instance == null );
			instance = new ParticleSystemManager();
			instance.Init2();
		}
		internal static void Shutdown()
		{
			// Does nothing when the manager is not initialized, so Shutdown may be called more
			// than once.
			if( instance != null )
			{
				instance.Shutdown2();
				instance = null;
			}
		}

		/// <summary>
		/// Keyed by the native type string; ParticleSystem looks here to pick the wrapper class for
		/// a native emitter or affector.
		/// </summary>
		internal Dictionary<string, Type> propertyEmitterTypes;
		/// <summary>
		/// The reverse lookups give the native type name that _EditorCreateEmitter and
		/// _EditorCreateAffector pass to the native add calls.
		/// </summary>
		internal Dictionary<Type, string> propertyEmitterTypesReverse;
		internal Dictionary<string, Type> propertyAffectorTypes;
		internal Dictionary<Type, string> propertyAffectorTypesReverse;

		void Init2()
		{
			propertyEmitterTypes = new Dictionary<string, Type>();
			propertyEmitterTypesReverse = new Dictionary<Type, string>();
			propertyAffectorTypes = new Dictionary<string, Type>();
			propertyAffectorTypesReverse = new Dictionary<Type, string>();

			// Each name and each type can be registered only once, because Dictionary.Add throws
			// on a duplicate key in either direction.
			PropertyEmitterTypeReg( "Point", typeof( PointEmitter ) );
			PropertyEmitterTypeReg( "Box", typeof( BoxEmitter ) );
			PropertyEmitterTypeReg( "Cylinder", typeof( CylinderEmitter ) );
			PropertyEmitterTypeReg( "Ring", typeof( RingEmitter ) );
			PropertyEmitterTypeReg( "Ellipsoid", typeof( EllipsoidEmitter ) );
			PropertyEmitterTypeReg( "HollowEllipsoid", typeof( HollowEllipsoidEmitter ) );

			PropertyAffectorTypeReg( "LinearForce", typeof( LinearForceAffector ) );
			PropertyAffectorTypeReg( "ColourFader", typeof( ColourFaderAffector ) );
			PropertyAffectorTypeReg( "ColourFader2", typeof( ColourFaderAffector2 ) );
			PropertyAffectorTypeReg( "ColourInterpolator", typeof( ColourInterpolatorAffector ) );
			PropertyAffectorTypeReg( "Scaler", typeof( ScaleAffector ) );
			PropertyAffectorTypeReg( "Rotator", typeof( RotationAffector ) );
			PropertyAffectorTypeReg( "DirectionRandomiser", typeof( DirectionRandomiserAffector ) );
			PropertyAffectorTypeReg( "DeflectorPlane", typeof( DeflectorPlaneAffector ) );
		}

		void Shutdown2()
		{
			propertyEmitterTypes = null;
			propertyEmitterTypesReverse = null;
			propertyAffectorTypes = null;
			propertyAffectorTypesReverse = null;
		}

		void PropertyEmitterTypeReg( string nativeName, Type type )
		{
			propertyEmitterTypes.Add( nativeName, type );
			propertyEmitterTypesReverse.Add( type, nativeName );
		}

		void PropertyAffectorTypeReg( string nativeName, Type type )
		{
			propertyAffectorTypes.Add( nativeName, type );
			propertyAffectorTypesReverse.Add( type, nativeName );
		}

		/// <summary>
		/// Gets the instance of the <see cref="ParticleSystemManager"/>.
		/// </summary>
		public static ParticleSystemManager Instance
		{
			get { return instance; }
		}

		unsafe void SaveSystem( ParticleSystem particleSystem, List<string> lines )
		{
			// Writes every parameter of the system itself as a tab-indented "name value" line,
			// including parameters with empty values.
			NativeParticleSystem* system = particleSystem.nativeParticleSystem;
			NativeParamDictionary* dictionary = (NativeParamDictionary*)NativeParticleSystem.castToStringInterface( system );

			int count = NativeParamDictionary.getParameterCount( dictionary );
			for( int n = 0; n < count; n++ )
			{
				string name = NativeUtils.GetString(
					NativeParamDictionary.getParameterName( dictionary, n ) );
				string value = NativeUtils.GetString(
					NativeParamDictionary.getParameter( dictionary, name ) );
				lines.Add( string.Format( "\t{0} {1}", name, value ) );
			}
		}

		unsafe void SaveRenderer( ParticleSystemRenderer renderer, List<string> lines )
		{
			NativeParticleSystemRenderer* system = renderer.nativeParticleSystemRenderer;
			NativeParamDictionary* dictionary = (NativeParamDictionary*)NativeParticleSystemRenderer.castToStringInterface( system );

			int count = NativeParamDictionary.getParameterCount( dictionary );
			for( int n = 0; n < count; n++ )
			{
				string name = NativeUtils.GetString(
					NativeParamDictionary.getParameterName( dictionary, n ) );
				string value = NativeUtils.GetString(
					NativeParamDictionary.getParameter( dictionary, name ) );
				// Renderer parameters whose trimmed value is blank are left out.
				value = value.Trim();
				if( value != "" )
					lines.Add( string.Format( "\t{0} {1}", name, value ) );
			}
		}

		unsafe void SaveEmitter( ParticleEmitter emitter, List<string> lines )
		{
			NativeParticleEmitter* nativeEmitter = emitter.nativeParticleEmitter;

			// An emitter block is a blank line, "\temitter" followed by the native type, "\t{",
			// the non-blank parameters indented by two tabs, then "\t}".
			lines.Add( "" );
			lines.Add( string.Format( "\temitter {0}",
				NativeUtils.GetString( NativeParticleEmitter.getType( nativeEmitter ) ) ) );
			lines.Add( "\t{" );
			NativeParamDictionary* dictionary = (NativeParamDictionary*)NativeParticleEmitter.castToStringInterface( nativeEmitter );

			int count = NativeParamDictionary.getParameterCount( dictionary );
			for( int n = 0; n < count; n++ )
			{
				string name = NativeUtils.GetString(
					NativeParamDictionary.getParameterName( dictionary, n ) );
				string value = NativeUtils.GetString(
					NativeParamDictionary.getParameter( dictionary, name ) );
				value = value.Trim();
				if( value != "" )
					lines.Add( string.Format( "\t\t{0} {1}", name, value ) );
			}

			lines.Add( "\t}" );
		}

		unsafe void SaveAffector( ParticleAffector affector, List<string> lines )
		{
			NativeAffector* nativeAffector = affector.nativeParticleAffector;

			// Same block layout as SaveEmitter, headed by "affector" instead.
			lines.Add( "" );
			lines.Add( string.Format( "\taffector {0}",
				NativeUtils.GetString( NativeAffector.getType( nativeAffector ) ) ) );
			lines.Add( "\t{" );
			NativeParamDictionary* dictionary = (NativeParamDictionary*)NativeAffector.castToStringInterface( nativeAffector );

			int count = NativeParamDictionary.getParameterCount( dictionary );
			for( int n = 0; n < count; n++ )
			{
				string name = NativeUtils.GetString(
					NativeParamDictionary.getParameterName( dictionary, n ) );
				string value = NativeUtils.GetString(
					NativeParamDictionary.getParameter( dictionary, name ) );
				value = value.Trim();
				if( value != "" )
					lines.Add( string.Format( "\t\t{0} {1}", name, value ) );
			}

			lines.Add( "\t}" );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SaveParticleSystemToLines( ParticleSystem particleSystem, string name,
			List<string> lines )
		{
			// The output order is the name line, an opening brace, system parameters, renderer
			// parameters, each emitter block, each affector block, and a closing brace.
			lines.Add( name );
			lines.Add( "{" );

			SaveSystem( particleSystem, lines );
			SaveRenderer( particleSystem.Renderer, lines );

			foreach( ParticleEmitter emitter in particleSystem.Emitters )
				SaveEmitter( emitter, lines );
			foreach( ParticleAffector affector in particleSystem.Affectors )
				SaveAffector( affector, lines );

			lines.Add( "}" );
		}

		/// <summary>
		/// Unloads the specified template.
		/// </summary>
		/// <param name="templateName">Name of the template.</param>
		public unsafe void UnloadTemplate( string templateName )
		{
			IntPtr result;
			NativeParticleSystemManager.removeTemplate( RendererWorld.nativeRendererWorld,
				templateName, true, out result );

			string error = NativeUtils.GetString( result );
			// The native call reports failure through a message pointer; a non-null message means
			// the removal failed, and that is only logged as a warning.
			if( error != null )
				Log.Warning( "ParticleSystemManager: Unloading template \"{0}\" failed ({1}).",
					templateName, error );
		}

		public unsafe void ParseFile( string fileName )
		{
			try
			{
				using( VirtualFileStream stream = VirtualFile.Open( fileName ) )
				{
					// The whole file is read into memory and then pinned, so the native parser can
					// read it by pointer for the length of the call.
					int bytes = (int)stream.Length;
					byte[] data = new byte[ bytes ];
					RendererWorld.ReadToEnd( stream, data, bytes );
					fixed ( byte* pData = data )
					{
						IntPtr error;
						if( !NativeParticleSystemManager.parseScript( RendererWorld.nativeRendererWorld,
							fileName, pData, bytes, out error ) )
						{
							string message = NativeUtils.GetString( error );
							Log.Warning( "ParticleSystemManager: Parsing file failed \"{0}\" ({1}).",
								fileName, message );
						}
					}
				}
			}
			catch( Exception nativeThrowEx )
			{
				// Failures to open or read the file, and exceptions surfacing from the native
				// call, are logged and never rethrown.
				Log.Error( "Reading file failed \"{0}\" ({1}).", fileName, nativeThrowEx.Message );
			}
		}

		/// <summary>
		/// Whether templateName is exists.
		/// </summary>
		/// <param name="templateName">The template name to check last.</param>
		/// <returns><b>true</b> if <paramref name="templateName"/> exists; otherwise, <b>false</b>.</returns>
		public unsafe bool Exists( string templateName )
		{
			// True when the native manager holds a template of that name.
			return NativeParticleSystemManager.getTemplate(
				RendererWorld.nativeRendererWorld, templateName ) != null;
		}

		public Dictionary<string, Type> PropertyEmitterTypes
		{
			get { return propertyEmitterTypes; }
		}

		public Dictionary<string, Type> PropertyAffectorTypes
		{
			get { return propertyAffectorTypes; }
		}

		/// <summary>
		/// Gets the unique name of the object.
		/// </summary>
		/// <param name="prefix">The user prefix name.</param>
		/// <returns>Unique name.</returns>
		public string GetUniqueName( string prefix )
		{
			// Tries prefix0, prefix1 and so on; if "Fire0" and "Fire1" exist, "Fire2" is returned.
			int nameIndex = 0;
			for( ; ; nameIndex++ )
			{
				string name = prefix + nameIndex.ToString();
				if( !Exists( name ) )
					return name;
			}
		}

		/// <summary>
		/// Shared between the TemplateNames getter and its callback: the getter creates the list,
		/// the native enumeration fills it, and the getter then resets it to null.
		/// </summary>
		static List<string> tempList;
		unsafe static void GetTemplateNamesCallback( IntPtr nativeParticleSystemPtr )
		{
			NativeParticleSystem* particleSystem = (NativeParticleSystem*)nativeParticleSystemPtr;

			//list only manual created particle systems. skip SceneManager autocreated.
			if( NativeUtils.GetString( NativeParticleSystem.getOrigin( particleSystem ) ) != "" )
				tempList.Add( NativeMovableObject.getName(
					NativeParticleSystem.castToMovableObject( particleSystem ) ) );
		}

		public unsafe string[] TemplateNames
		{
			get
			{
				tempList = new List<string>( 128 );
				NativeParticleSystemManager.getTemplates( RendererWorld.nativeRendererWorld,
					new NativeParticleSystemManager.getTemplatesDelegete( GetTemplateNamesCallback ) );
				string[] result = tempList.ToArray();
				tempList = null;
				return result;
			}
		}

		public unsafe string GetTemplateFileName( string templateName )
		{
			NativeParticleSystem* template = (NativeParticleSystem*)
				NativeParticleSystemManager.getTemplate( RendererWorld.nativeRendererWorld, templateName );
			// An unknown template gives an empty string rather than null.
			if( template == null )
				return "";
			return NativeUtils.GetString( NativeParticleSystem.getOrigin( template ) );
		}

		public string ReadTemplateNameFromFile( string path )
		{
			// A missing file returns an empty string.
			if( !VirtualFile.Exists( path ) )
				return "";

			string result = "";
			try
			{
				using( Stream stream = VirtualFile.Open( path ) )
				{
					using( StreamReader reader = new StreamReader( stream ) )
					{
						// Reads on while the line is empty and more input remains, or while the
						// trimmed line starts with "//"; for the lines "", "// fire" and
						// "FireTemplate" this returns "FireTemplate".
						while( result == "" && !reader.EndOfStream ||
							( result.Trim().Length >= 2 && result.Trim().Substring( 0, 2 ) == "//" ) )
						{
							result = reader.ReadLine();
						}
					}
				}
			}
			catch( Exception e )
			{
				// Any error opening or reading the file is logged as a warning and gives an empty
				// result.
				Log.Warning( e.Message );
				result = "";
			}
			return result;
		}
	}
}
