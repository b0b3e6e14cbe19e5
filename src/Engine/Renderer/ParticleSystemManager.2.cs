/*
 * Keeps the singleton that maps native emitter and affector type names to their managed wrapper
 * classes in both directions, and runs template operations against the native template manager.
 * Initialize must be called once before Instance is used, and Shutdown drops the maps and the
 * instance. ParticleSystem looks up a name to find the class it constructs by reflection, and
 * looks up a type to find the native name when the editor adds a new emitter or affector. Saving
 * turns a system into a brace-delimited script block of "name value" lines, built from each native
 * object's string parameter interface.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using Engine.Utils;
using Engine.FileSystem;
using Interop;
using OgreInterop;
using OgreInterop2;

namespace Engine.Renderer
{
	#region ParticleSystemManager (class)

	/// <summary>
	/// Singleton instance for manage particle systems.
	/// </summary>
	public sealed class ParticleSystemManager
	{
		/// <summary>
		/// Holds null before Initialize and again after Shutdown, and Instance returns it as it is.
		/// </summary>
		static ParticleSystemManager instance;

		/// <summary>
		/// The maps come in pairs. AddEmitterType and AddAffectorType fill both maps of a pair
		/// together, so each name matches exactly one type and each type matches exactly one name.
		/// </summary>
		internal Dictionary<string, Type> emitterTypesByName;
		internal Dictionary<Type, string> emitterNamesByType;

		internal Dictionary<string, Type> affectorTypesByName;
		internal Dictionary<Type, string> affectorNamesByType;

		ParticleSystemManager()
		{
		}

		internal static void Initialize()
		{
			// Trace.Assert reports a second Initialize call made without a Shutdown in between.
			Trace.Assert( instance == null );
			instance = new ParticleSystemManager();
			instance.Init();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.ClearTypes();
				instance = null;
			}
		}

		/// <summary>
		/// Each registered string must equal the type name the native object reports, because
		/// wrapping looks up the exact string returned by getType. A native type with no entry here
		/// is logged as fatal.
		/// </summary>
		void Init()
		{
			emitterTypesByName = new Dictionary<string, Type>();
			emitterNamesByType = new Dictionary<Type, string>();
			affectorTypesByName = new Dictionary<string, Type>();
			affectorNamesByType = new Dictionary<Type, string>();

			//emitters
			AddEmitterType( "Point", typeof( PointEmitter ) );
			AddEmitterType( "Box", typeof( BoxEmitter ) );
			AddEmitterType( "Cylinder", typeof( CylinderEmitter ) );
			AddEmitterType( "Ring", typeof( RingEmitter ) );
			AddEmitterType( "Ellipsoid", typeof( EllipsoidEmitter ) );
			AddEmitterType( "HollowEllipsoid", typeof( HollowEllipsoidEmitter ) );

			//affectors
			AddAffectorType( "LinearForce", typeof( LinearForceAffector ) );
			AddAffectorType( "ColourFader", typeof( ColourFaderAffector ) );
			AddAffectorType( "ColourFader2", typeof( ColourFaderAffector2 ) );
			AddAffectorType( "ColourInterpolator", typeof( ColourInterpolatorAffector ) );
			AddAffectorType( "Scaler", typeof( ScaleAffector ) );
			AddAffectorType( "Rotator", typeof( RotationAffector ) );
			AddAffectorType( "DirectionRandomiser", typeof( DirectionRandomiserAffector ) );
			AddAffectorType( "DeflectorPlane", typeof( DeflectorPlaneAffector ) );
		}

		void ClearTypes()
		{
			emitterTypesByName = null;
			emitterNamesByType = null;
			affectorTypesByName = null;
			affectorNamesByType = null;
		}

		/// <summary>
		/// Dictionary.Add throws if the name or the type is already registered.
		/// </summary>
		void AddEmitterType( string name, Type propertyType )
		{
			emitterTypesByName.Add( name, propertyType );
			emitterNamesByType.Add( propertyType, name );
		}

		void AddAffectorType( string name, Type propertyType )
		{
			affectorTypesByName.Add( name, propertyType );
			affectorNamesByType.Add( propertyType, name );
		}

		public static ParticleSystemManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Writes every parameter of the system with a one-tab indent, including empty values.
		/// Unlike the renderer, emitter and affector savers, it does not trim or skip anything.
		/// </summary>
		unsafe void SaveParticleSystem( ParticleSystem particleSystem, List<string> lines )
		{
			ParticleSystemNative* nativeParticleSystem = particleSystem.nativeSystem;

			StringInterface* stringInterface = ( StringInterface* )ParticleSystemNative.castToStringInterface( nativeParticleSystem );
			int n = StringInterface.getParameterCount( stringInterface );
			for( int nn = 0; nn < n; nn++ )
			{
				string parameterName = NativeBridge.ReadOutString( StringInterface.getParameterName( stringInterface, nn ) );
				string parameterValue = NativeBridge.ReadOutString( StringInterface.getParameter( stringInterface, parameterName ) );
				lines.Add( string.Format( "\t{0} {1}", parameterName, parameterValue ) );
			}
		}

		unsafe void SaveParticleSystemRenderer( ParticleSystemRenderer particleSystemRenderer, List<string> lines )
		{
			NativeParticleRenderer* simpleRenderer = particleSystemRenderer.nativeRenderer;

			StringInterface* stringInterface = ( StringInterface* )
				NativeParticleRenderer.castToStringInterface( simpleRenderer );
			int n = StringInterface.getParameterCount( stringInterface );
			for( int nn = 0; nn < n; nn++ )
			{
				string parameterName = NativeBridge.ReadOutString( StringInterface.getParameterName( stringInterface, nn ) );
				string parameterValue = NativeBridge.ReadOutString( StringInterface.getParameter( stringInterface, parameterName ) );
				// Values are trimmed, and a parameter whose value is empty after trimming is not
				// written at all.
				parameterValue = parameterValue.Trim();
				if( parameterValue != "" )
					lines.Add( string.Format( "\t{0} {1}", parameterName, parameterValue ) );
			}
		}

		unsafe void SaveParticleEmitter( ParticleEmitter emitter, List<string> lines )
		{
			ParticleEmitterNative* nativeEmitter = emitter.nativeEmitter;

			// A blank line separates each emitter block. The block's parameters get two tabs of
			// indent inside a one-tab brace pair.
			lines.Add( "" );
			lines.Add( string.Format( "\temitter {0}", NativeBridge.ReadOutString( ParticleEmitterNative.getType( nativeEmitter ) ) ) );
			lines.Add( "\t{" );

			StringInterface* stringInterface = ( StringInterface* )ParticleEmitterNative.castToStringInterface( nativeEmitter );
			int n = StringInterface.getParameterCount( stringInterface );
			for( int nn = 0; nn < n; nn++ )
			{
				string parameterName = NativeBridge.ReadOutString( StringInterface.getParameterName( stringInterface, nn ) );
				string parameterValue = NativeBridge.ReadOutString( StringInterface.getParameter( stringInterface, parameterName ) );
				parameterValue = parameterValue.Trim();
				if( parameterValue != "" )
					lines.Add( string.Format( "\t\t{0} {1}", parameterName, parameterValue ) );
			}

			lines.Add( "\t}" );
		}

		unsafe void SaveParticleAffector( ParticleAffector affector, List<string> lines )
		{
			ParticleAffectorNative* nativeAffector = affector.nativeAffector;

			lines.Add( "" );
			lines.Add( string.Format( "\taffector {0}", NativeBridge.ReadOutString( ParticleAffectorNative.getType( nativeAffector ) ) ) );
			lines.Add( "\t{" );

			StringInterface* stringInterface = ( StringInterface* )ParticleAffectorNative.castToStringInterface( nativeAffector );
			int n = StringInterface.getParameterCount( stringInterface );
			for( int nn = 0; nn < n; nn++ )
			{
				string parameterName = NativeBridge.ReadOutString( StringInterface.getParameterName( stringInterface, nn ) );
				string parameterValue = NativeBridge.ReadOutString( StringInterface.getParameter( stringInterface, parameterName ) );
				parameterValue = parameterValue.Trim();
				if( parameterValue != "" )
					lines.Add( string.Format( "\t\t{0} {1}", parameterName, parameterValue ) );
			}

			lines.Add( "\t}" );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SaveParticleSystemToLines( ParticleSystem particleSystem, string name, List<string> lines )
		{
			// The output has this shape: the name, then "{", then the system and renderer
			// parameters, then one block per emitter and one per affector, then "}". Reading
			// Renderer, Emitters and Affectors here creates their wrappers on first use.
			lines.Add( name );
			lines.Add( "{" );

			SaveParticleSystem( particleSystem, lines );
			SaveParticleSystemRenderer( particleSystem.Renderer, lines );

			foreach( ParticleEmitter emitter in particleSystem.Emitters )
				SaveParticleEmitter( emitter, lines );

			foreach( ParticleAffector affector in particleSystem.Affectors )
				SaveParticleAffector( affector, lines );

			lines.Add( "}" );
		}

		/// <summary>
		/// Removing a particle system template.
		/// </summary>
		/// <param name="templateName"></param>
		public unsafe void UnloadTemplate( string templateName )
		{
			IntPtr errorMessagePointer;
			// Passing true asks the native manager to remove the template. A warning is logged
			// only when the error text read back is not null.
			NativeTemplateManager.removeTemplate( (void*)RendererWorld.NativeRoot, templateName, true, out errorMessagePointer );
			string errorMessage = NativeBridge.ReadOutString( errorMessagePointer );
			if( errorMessage != null )
				Log.Warning( "ParticleSystemManager: Unloading template \"{0}\" failed ({1}).", templateName, errorMessage );
		}

		/// <summary>
		/// Reads the file and parses information from it.
		/// </summary>
		/// <param name="fileName"></param>
		public unsafe void ParseFile( string fileName )
		{
			try
			{
				// Any exception thrown while opening or reading the file is caught below and
				// logged as an error. Parse failures reported by the native side are only logged
				// as warnings.
				using( VirtualFileStream stream = VirtualFile.Open( fileName ) )
				{
					// The whole file is read into memory first, because the native parser takes
					// one buffer together with its length.
					int length = (int)stream.Length;
					byte[] data = new byte[ length ];
					RendererWorld.ReadToEnd( stream, data, length );

					// The fixed statement pins the array so that its address stays valid while the
					// native parser reads it.
					fixed ( byte* dataPointer = data )
					{
						IntPtr errorMessagePointer;
						if( !NativeTemplateManager.parseScript( (void*)RendererWorld.NativeRoot,
							fileName, dataPointer, length, out errorMessagePointer ) )
						{
							string errorMessage = NativeBridge.ReadOutString( errorMessagePointer );
							Log.Warning( "ParticleSystemManager: Parsing file failed \"{0}\" ({1}).", fileName, errorMessage );
						}
					}
				}
			}
			catch( Exception e )
			{
				Log.Error( "Reading file failed \"{0}\" ({1}).", fileName, e.Message );
			}
		}

		/// <summary>
		/// Determines whether the particle system template with the specified name exists.
		/// </summary>
		/// <param name="templateName"></param>
		public unsafe bool Exists( string templateName )
		{
			// A template exists when the native lookup returns a non-null pointer.
			return (IntPtr)NativeTemplateManager.getTemplate( (void*)RendererWorld.NativeRoot, templateName ) != (IntPtr)0;
		}

		public Dictionary<string, Type> PropertyEmitterTypes
		{
			get { return emitterTypesByName; }
		}

		public Dictionary<string, Type> PropertyAffectorTypes
		{
			get { return affectorTypesByName; }
		}

		/// <summary>
		/// Tries prefix0, prefix1 and so on, and returns the first name that is not a template. For
		/// example, if "Fire0" exists and "Fire1" does not, the prefix "Fire" gives "Fire1".
		/// </summary>
		public string GetUniqueName( string prefix )
		{
			int index = 0;
			while( true )
			{
				string name = prefix + index.ToString();
				if( !Exists( name ) )
					return name;
				index++;
			}
		}

		/// <summary>
		/// The native manager calls this once for each template. Only templates with a non-empty
		/// origin, meaning the file they were loaded from, are added to the list under their
		/// movable object name.
		/// </summary>
		static unsafe void Callback_GetTemplates( IntPtr particleSystemPointer )
		{
			ParticleSystemNative* nativeParticleSystem = ( ParticleSystemNative* )particleSystemPointer;

			string origin = NativeBridge.ReadOutString( ParticleSystemNative.getOrigin( nativeParticleSystem ) );
			if( origin != "" )
			{
				string templateName = NativeMovableObject.GetName( ParticleSystemNative.castToMovableObject( nativeParticleSystem ) );
				tempArray.Add( templateName );
			}
		}

		/// <summary>
		/// This list is not null only while the TemplateNames getter runs, because the static
		/// callback has no other way to return its results. Overlapping calls to the getter would
		/// share the same list.
		/// </summary>
		static List<string> tempArray;

		/// <summary>
		/// Gets names of all templates of particle systems.
		/// </summary>
		public unsafe string[] TemplateNames
		{
			get
			{
				tempArray = new List<string>( 128 );
				NativeTemplateManager.getTemplates( (void*)RendererWorld.NativeRoot,
					new NativeTemplateManager.getTemplatesDelegete( Callback_GetTemplates ) );
				// The list is copied to an array and then released, so the callback has nowhere to
				// write until the next call.
				string[] r = tempArray.ToArray();
				tempArray = null;
				return r;
			}
		}

		public unsafe string GetTemplateFileName( string templateName )
		{
			// Returns an empty string for an unknown template, and otherwise the file the template
			// was loaded from.
			ParticleSystemNative* particleSystem = ( ParticleSystemNative* )NativeTemplateManager.getTemplate( (void*)RendererWorld.NativeRoot, templateName );
			if( particleSystem == null )
				return "";

			return NativeBridge.ReadOutString( ParticleSystemNative.getOrigin( particleSystem ) );
		}

		public string ReadTemplateNameFromFile( string path )
		{
			if( !VirtualFile.Exists( path ) )
				return "";

			string line = "";
			try
			{
				using( Stream stream = VirtualFile.Open( path ) )
				{
					using( StreamReader reader = new StreamReader( stream ) )
					{
						// The loop skips empty lines and lines that start with "//" after
						// trimming, and returns the first other line without trimming it. For
						// example, the lines "", "// fx" and "Fire {" give "Fire {". A line made
						// only of spaces ends the loop and is returned as it is, and reaching the
						// end of the file gives "".
						while( ( line == "" && !reader.EndOfStream ) || ( line.Trim().Length >= 2 && line.Trim().Substring( 0, 2 ) == "//" ) )
						{
							line = reader.ReadLine();
							if( line == null )
							{
								line = "";
								break;
							}
						}
					}
				}
			}
			catch( Exception e )
			{
				// A read error is logged only as a warning, and the method returns an empty string
				// instead of throwing.
				Log.Warning( e.Message );
				line = "";
			}

			return line;
		}

	}

	#endregion
}
