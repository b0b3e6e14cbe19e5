/*
 * Compiles high-level programs from source files on demand. Each result is cached under a key
 * built from all of its compile inputs, so identical requests share one GpuProgram. A file's text
 * is read once per path and kept for later requests. During a compile, renderer log messages are
 * captured rather than shown, and the first one, cut before its stack trace, becomes the error
 * string. Initialize must run before Instance is used, and Shutdown disposes every cached program.
 */
#region Using directives
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Engine.FileSystem;
using Engine.Utils;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a manager to cache the GPU programs.
	/// </summary>
	public sealed class GpuProgramCacheManager
	{
		static GpuProgramCacheManager instance;

		/// <summary>
		/// Raw file text keyed by path, stored before replacements are applied. It is never
		/// cleared, so changes to a file after its first read are not picked up.
		/// </summary>
		Dictionary<string, string> loadedSources = new Dictionary<string, string>( 8 );
		//programs cache
		Dictionary<string, GpuProgram> programs = new Dictionary<string, GpuProgram>( 1024 );

		//temp variables
		StringBuilder tempSB = new StringBuilder();
		/// <summary>
		/// Filled by InternalLogMessage only while a compile is in progress, and emptied right
		/// after it.
		/// </summary>
		List<string> loadFromSourceMessages = new List<string>();

		///////////////////////////////////////

		internal static bool Initialize()
		{
			Trace.Assert( instance == null, "GpuProgramCacheManager: instance == null." );
			instance = new GpuProgramCacheManager();
			if( !instance.Create() )
			{
				Shutdown();
				return false;
			}
			return true;
		}

		internal static void Shutdown()
		{
			if( instance != null )
			{
				instance.Destroy();
				instance = null;
			}
		}

		public static GpuProgramCacheManager Instance
		{
			get { return instance; }
		}

		bool Create()
		{
			return true;
		}

		void Destroy()
		{
			//delete GPU programs
			foreach( var program in programs.Values )
				program.Dispose();
			programs.Clear();
		}

		/// <summary>
		/// Add the GPU program to renderer scene.
		/// </summary>
		/// <returns>The GPU program.</returns>
		public GpuProgram AddProgram( string namePrefix, GpuProgramType programType, string sourceFile,
			string entryPoint, string profiles, string compileArguments,
			List<KeyValuePair<string, string>> replaceStrings, out string errorString )
		{
			LongOperationCallbackManager.CallCallback( "GpuProgramCacheManager: AddProgram" );

			errorString = null;

			//make channel index
			tempSB.Append( sourceFile );
			tempSB.Append( entryPoint );
			tempSB.Append( profiles );
			tempSB.Append( compileArguments );

			if( replaceStrings != null )
			{
				foreach( var pair in replaceStrings )
					tempSB.AppendFormat( "REPLACE{0}{1}", pair.Key, pair.Value );
			}

			string programKey = tempSB.ToString();
			// Empties the shared builder for the next call.
			tempSB.Length = 0;

			//try get program
			GpuProgram program;
			if( !programs.TryGetValue( programKey, out program ) )
			{
				//create program
				string name = GpuProgramManager.Instance.GetUniqueName( namePrefix );
				// HLSL is chosen when the renderer supports it; otherwise Cg.
				string language = GpuProgramManager.Instance.IsSyntaxSupported( "hlsl" ) ? "hlsl" : "cg";

				program = GpuProgramManager.Instance.CreateHighLevelProgram( name, language, programType );
				if( program == null )
					return null;

				//read the file
				string source;
				if( !loadedSources.TryGetValue( sourceFile, out source ) )
				{
					try
					{
						using( Stream stream = VirtualFile.Open( sourceFile ) )
						{
							using( var reader = new StreamReader( stream ) )
							{
								source = reader.ReadToEnd();
							}
						}
					}
					catch( Exception e )
					{
						Log.Error( "{0} ({1}).", e.Message, sourceFile );
						program.Dispose();
						return null;
					}

					loadedSources.Add( sourceFile, source );
				}

				// Replacements are applied in list order to this call's copy, so the cached file
				// text stays unchanged.
				if( replaceStrings != null )
				{
					foreach( var pair in replaceStrings )
						source = source.Replace( pair.Key, pair.Value );
				}

				//set options
				program.Source = source;
				program.EntryPoint = entryPoint;
				// Split() with no arguments splits on whitespace. The first supported profile
				// becomes the target, and if none is supported, Target is left unset.
				foreach( var profile in profiles.Split() )
				{
					if( GpuProgramManager.Instance.IsSyntaxSupported( profile ) )
					{
						program.Target = profile;
						break;
					}
				}

				program.PreprocessorDefines = compileArguments;

				//try build
				Trace.Assert( loadFromSourceMessages.Count == 0 );
				// The handler is attached and messages are hidden only around Touch. Both are
				// undone below whether or not the compile fails.
				RendererWorld.Instance._InternalLogMessage += InternalLogMessage;
				RendererWorld.Instance._InvisibleInternalLogMessages = true;

				bool touchException = false;
				if( !program.Touch() )
					touchException = true;

				if( program.HasCompileError() || touchException )
				{
					//process the error string:
					//remove the stack trace

					string s = loadFromSourceMessages[ 0 ];

					// Everything from the first stack-trace marker on is dropped, so "error X3000
					// ... in D3D9HLSLProgram::loadFromSource at ..." becomes "error X3000 ...".
					int i1 = s.IndexOf( "in D3D9HLSLProgram::loadFromSource" );
					if( i1 != -1 )
						s = s.Substring( 0, i1 );

					int i2 = s.IndexOf( "in CgProgram::loadFromSource" );
					if( i2 != -1 )
						s = s.Substring( 0, i2 );

					s = s.Trim();

					errorString = s;
				}
				RendererWorld.Instance._InvisibleInternalLogMessages = false;
				RendererWorld.Instance._InternalLogMessage -= InternalLogMessage;
				loadFromSourceMessages.Clear();

				// A failed program is disposed and not cached, so a later call with the same
				// inputs compiles again.
				if( program.HasCompileError() || touchException )
				{
					program.Dispose();
					return null;
				}

				programs.Add( programKey, program );
			}

			return program;
		}

		/// <summary>
		/// Add the GPU program to renderer scene.
		/// </summary>
		/// <returns>The GPU program.</returns>
		public GpuProgram AddProgram( string namePrefix, GpuProgramType programType, string sourceFile,
			string entryPoint, string profiles, string compileArguments, out string errorString )
		{
			return AddProgram( namePrefix, programType, sourceFile,
				entryPoint, profiles, compileArguments, null, out errorString );
		}

		void InternalLogMessage( string message )
		{
			loadFromSourceMessages.Add( message );
		}
	}
}
