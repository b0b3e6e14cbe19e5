/*
 * Keeps the managed GpuProgram wrappers for native programs, keyed by name. A wrapper is made
 * either when a new high-level program is created or the first time a native program is looked up
 * by name. Create registers shader-cache callbacks with the native side, which forward to
 * RendererWorld.ShaderCacheManager when one exists, and collects the syntax codes the renderer
 * supports. A wrapper leaves the dictionary through GpuProgram.Dispose, which calls RemoveProgram
 * to unload and remove the native program. The first read of Programs also wraps native programs
 * not yet tracked.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Engine.FileSystem;
using Engine.Utils;
using OgreInterop;
using OgreInterop2;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a manager which can load GPU programs.
	/// </summary>
	public sealed class GpuProgramManager
	{
		static GpuProgramManager instance;

		Set<string> supportedSyntaxes;
		/// <summary>
		/// Set after the first Programs read, so the native enumeration runs only once.
		/// </summary>
		bool getProgramsNotEmptyNameAndNotManuallyLoaded;


		/// <summary>
		/// Held in fields so the delegates stay referenced while native code can call them; a
		/// delegate with no managed reference could be collected by the garbage collector.
		/// </summary>
		GpuProgramManagerInterop.getCompiledShaderProgramFromCacheFromOgreDelegate
			getCompiledShaderProgramFromCacheFromOgreDelegate;
		GpuProgramManagerInterop.addCompiledShaderProgramToCacheFromOgreDelegate
			addCompiledShaderProgramToCacheFromOgreDelegate;

		/// <summary>
		/// Never reset, so each search continues from where the last one stopped.
		/// </summary>
		int uniqueNameCounter;

		Dictionary<string, GpuProgram> gpuPrograms = new Dictionary<string, GpuProgram>();

		static char[] syntaxSeparators = new char[] { ' ' };

		///////////////////////////////////////

		internal GpuProgramManager()
		{
		}

		internal static void Initialize()
		{
			Trace.Assert( instance == null );
			instance = new GpuProgramManager();
			instance.Create();
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.Destroy();
				instance = null;
			}
		}

		/// <summary>
		/// Passed to getSupportedSyntax as a callback. It reaches the set through instance, which
		/// Initialize assigns before calling Create.
		/// </summary>
		static void AddSupportedSyntax( string syntax )
		{
			instance.supportedSyntaxes.Add( syntax );
		}

		void Create()
		{
			unsafe
			{
				getCompiledShaderProgramFromCacheFromOgreDelegate = GetCompiledShaderProgramFromCache;
				addCompiledShaderProgramToCacheFromOgreDelegate = AddCompiledShaderProgramToCache;
				GpuProgramManagerInterop.setCallbackDelegates( (void*)RendererWorld.NativeRoot,
					getCompiledShaderProgramFromCacheFromOgreDelegate, addCompiledShaderProgramToCacheFromOgreDelegate );

				supportedSyntaxes = new Set<string>();
				GpuProgramManagerNative.getSupportedSyntax( (void*)RendererWorld.NativeRoot, AddSupportedSyntax );
			}
		}

		void Destroy()
		{
			//delete GPU programs
			while( gpuPrograms.Count != 0 )
			{
				// Each Dispose removes its own entry through RemoveProgram. The loop therefore
				// takes a fresh enumerator each pass and disposes the first entry, since a foreach
				// would throw once the dictionary changed.
				var enumerator = gpuPrograms.GetEnumerator();
				enumerator.MoveNext();
				enumerator.Current.Value.Dispose();
			}
		}

		static void GetCompiledShaderProgramFromCache( string programName, string language, string profile,
			string source, out IntPtr data, out int size )
		{
			if( RendererWorld.ShaderCacheManager != null )
			{
				RendererWorld.ShaderCacheManager.GetCompiledShaderProgramFromCache( programName, language, profile,
					source, out data, out size );
				return;
			}
			// With no shader cache manager, the native side gets no data and a size of zero.
			data = IntPtr.Zero;
			size = 0;
		}

		static void AddCompiledShaderProgramToCache( string programName, string language, string profile,
			string source, IntPtr data, int size )
		{
			if( RendererWorld.ShaderCacheManager != null )
			{
				RendererWorld.ShaderCacheManager.AddCompiledShaderProgramToCache( programName, language, profile,
					source, data, size );
			}
		}

		public static GpuProgramManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Gets the shader syntaxes that are supported by the renderer, e.g. "hlsl", "cg", "vs_2_0".
		/// </summary>
		public ICollection<string> SupportedSyntaxes
		{
			get { return supportedSyntaxes.AsReadOnly(); }
		}

		/// <summary>
		/// Checks whether the syntax is supported by the renderer.
		/// </summary>
		/// <param name="syntaxCode">The syntax code.</param>
		/// <returns><b>true</b> if the syntax is supported.</returns>
		public bool IsSyntaxSupported( string syntaxCode )
		{
			return supportedSyntaxes.Contains( syntaxCode );
		}

		/// <summary>
		/// Checks whether one of the space separated syntaxes is supported by the renderer.
		/// </summary>
		/// <param name="syntaxCodes">The space separated syntax codes.</param>
		/// <returns><b>true</b> if one of the syntaxes is supported.</returns>
		public bool IsOneOfSyntaxesSupported( string syntaxCodes )
		{
			string[] codes = syntaxCodes.Split( syntaxSeparators );
			foreach( string code in codes )
			{
				if( IsSyntaxSupported( code ) )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Creates a new high level program.
		/// </summary>
		/// <param name="name">Name to give this program.</param>
		/// <param name="language">The language code e.g., "cg", "hlsl", "glsl".</param>
		/// <param name="programType">The type of program to create.</param>
		/// <returns>The program or <b>null</b> if creating failed.</returns>
		public GpuProgram CreateHighLevelProgram( string name, string language, GpuProgramType programType )
		{
			unsafe
			{
				IntPtr errorPointer;
				GpuProgramPtrNative* nativeProgram = (GpuProgramPtrNative*)GpuProgramManagerInterop.createProgram(
					(void*)RendererWorld.NativeRoot, name, language, programType, out errorPointer );
				// A returned error string is logged and ends the call, even if a pointer came back
				// too.
				string error = NativeBridge.ReadOutString( errorPointer );
				if( error != null )
				{
					Log.Error( "GpuProgramManager.CreateHighLevelProgram: Creating program \"{0}\" failed ({1}).",
						name, error );
					return null;
				}
				if( nativeProgram == null )
					return null;

				GpuProgram program = new GpuProgram( nativeProgram, true, name );
				// Add throws if a wrapper with this name is already tracked.
				gpuPrograms.Add( program.Name, program );
				return program;
			}
		}

		/// <summary>
		/// Gets the program by name.
		/// </summary>
		/// <param name="name">The program name.</param>
		/// <returns>The program or <b>null</b> if not found.</returns>
		public GpuProgram GetByName( string name )
		{
			GpuProgram program;
			// A tracked wrapper is returned directly. Otherwise the native manager is asked, and a
			// program it finds is wrapped and tracked, so later lookups hit the dictionary.
			if( gpuPrograms.TryGetValue( name, out program ) )
				return program;

			unsafe
			{
				void* nativeProgram;
				bool isHighLevel;
				IntPtr errorPointer;
				GpuProgramManagerNative.getByName( (void*)RendererWorld.NativeRoot, name, out nativeProgram,
					out isHighLevel, out errorPointer );
				string error = NativeBridge.ReadOutString( errorPointer );
				if( error != null )
				{
					Log.Warning( "GpuProgramManager: Getting program failed \"{0}\" ({1}).", name, error );
					return null;
				}
				if( nativeProgram == null )
					return null;

				program = new GpuProgram( (GpuProgramPtrNative*)nativeProgram, isHighLevel, name );
				gpuPrograms.Add( name, program );
				return program;
			}
		}

		/// <summary>
		/// Gets a program name with the prefix that is not used yet.
		/// </summary>
		/// <param name="prefix">The name prefix.</param>
		/// <returns>The unique name.</returns>
		public string GetUniqueName( string prefix )
		{
			while( true )
			{
				// Example: prefix "Shader" with the counter at 3 tries "Shader3", then "Shader4",
				// and so on until GetByName returns null. The counter wraps to 0 at int.MaxValue.
				// Each probe that finds a native program also wraps and tracks it.
				string name = prefix + uniqueNameCounter.ToString();
				if( GetByName( name ) == null )
					return name;

				uniqueNameCounter++;
				if( uniqueNameCounter == int.MaxValue )
					uniqueNameCounter = 0;
			}
		}

		/// <summary>
		/// Unloads the program by name.
		/// </summary>
		/// <param name="name">The program name.</param>
		public void UnloadProgram( string name )
		{
			GpuProgram program = GetByName( name );
			if( program == null )
				return;
			program.Dispose();
		}

		/// <summary>
		/// Reads the names of the vertex and fragment programs declared in the file.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <returns>The program names.</returns>
		public string[] ReadProgramNamesFromFile( string fileName )
		{
			List<string> names = new List<string>();

			if( !VirtualFile.Exists( fileName ) )
			{
				Log.Warning( "The file not exists \"{0}\".", fileName );
				return new string[ 0 ];
			}

			Stream stream = null;
			StreamReader reader = null;
			try
			{
				stream = VirtualFile.Open( fileName );
				reader = new StreamReader( stream );
				while( !reader.EndOfStream )
				{
					string line = reader.ReadLine();
					// A line such as "vertex_program MyVP hlsl" yields "MyVP"; the program itself
					// is not loaded.
					string[] words = line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
					if( words.Length >= 2 )
					{
						if( words[ 0 ] == "vertex_program" || words[ 0 ] == "fragment_program" )
							names.Add( words[ 1 ] );
					}
				}
			}
			catch( Exception e )
			{
				Log.Warning( "Invalid file \"{0}\" ({1}).", fileName, e.Message );
				return new string[ 0 ];
			}
			finally
			{
				if( reader != null )
					reader.Dispose();
				if( stream != null )
					stream.Close();
			}

			return names.ToArray();
		}

		static void LoadProgramByName( string name )
		{
			instance.GetByName( name );
		}

		/// <summary>
		/// Gets the collection of the programs.
		/// </summary>
		public ICollection<GpuProgram> Programs
		{
			get
			{
				if( !getProgramsNotEmptyNameAndNotManuallyLoaded )
				{
					unsafe
					{
						// Both native managers are walked, and each calls LoadProgramByName for
						// every program it reports, which wraps the program through GetByName.
						GpuProgramManagerNative.getProgramsNotEmptyNameAndNotManuallyLoaded(
							(void*)RendererWorld.NativeRoot, LoadProgramByName );
						GpuProgramManagerInterop.getProgramsNotEmptyNameAndNotManuallyLoaded(
							(void*)RendererWorld.NativeRoot, LoadProgramByName );
					}
					getProgramsNotEmptyNameAndNotManuallyLoaded = true;
				}
				return gpuPrograms.Values;
			}
		}

		internal void RemoveProgram( GpuProgram program )
		{
			string name = program.Name;
			gpuPrograms.Remove( name );

			unsafe
			{
				// High-level programs are unloaded and removed through the interop manager, and
				// all others through the native manager.
				if( program.IsHighLevel )
				{
					GpuProgramManagerInterop.unload( (void*)RendererWorld.NativeRoot, name );
					GpuProgramManagerInterop.remove( (void*)RendererWorld.NativeRoot, name );
					return;
				}

				GpuProgramManagerNative.unload( (void*)RendererWorld.NativeRoot, name );
				GpuProgramManagerNative.remove( (void*)RendererWorld.NativeRoot, name );
			}
		}
	}
}
