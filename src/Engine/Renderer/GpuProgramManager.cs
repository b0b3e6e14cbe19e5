/*
 * Keeps the single registry of GpuProgram wrappers by name and creates them on demand from the
 * native side. It also holds the set of syntaxes reported at startup and routes native
 * compiled-shader cache requests to RendererWorld.ShaderCacheManager. Init must run before any
 * other use, and Shutdown disposes every registered program. Disposing a program calls back into
 * Remove, which takes it out of the dictionary and unloads it natively.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Engine.Utils;
using Engine.FileSystem;
using System.IO;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines the manager of GPU programs.
	/// </summary>
	public sealed class GpuProgramManager
	{
		/// <summary>
		/// This is the singleton behind Instance. It is null before Init and after Shutdown.
		/// </summary>
		static GpuProgramManager __instance;

		/// <summary>
		/// The delegates are held in fields so they stay referenced for the manager's lifetime, not
		/// just during the registration call.
		/// </summary>
		unsafe C.CE.getCompiledShaderProgramFromCacheFromOgreDelegate getCompiledShaderProgramFromCacheDelegate;
		unsafe C.CE.addCompiledShaderProgramToCacheFromOgreDelegate addCompiledShaderProgramToCacheCallbackDelegate;

		/// <summary>
		/// Every wrapper created by CreateHighLevelProgram or GetByName is added here, and Remove
		/// is the only place entries leave.
		/// </summary>
		Dictionary<string, GpuProgram> byName = new Dictionary<string, GpuProgram>();

		Set<string> supportedSyntaxes;
		/// <summary>
		/// This is set after the first Programs access, so the native program lists are enumerated
		/// only once.
		/// </summary>
		bool programsAlreadyGetted;

		/// <summary>
		/// The counter persists between GetUniqueName calls, so later searches resume where the
		/// last one stopped.
		/// </summary>
		int uniqueCounter;

		internal GpuProgramManager()
		{
		}

		/// <summary>
		/// Only spaces separate syntax codes; a tab stays part of a code.
		/// </summary>
		static char[] whiteSpaceChar = new char[] { ' ' };

		internal static void Init()
		{
			Trace.Assert( __instance == null );

			__instance = new GpuProgramManager();
			// DoInit runs after __instance is assigned, because the static syntax callback writes
			// through __instance.
			__instance.DoInit();
		}

		internal static void Shutdown()
		{
			if( __instance != null )
			{
				__instance.DoShutdown();
				__instance = null;
			}
		}

		static void onAddToSupportedSyntaxesGetSupportedSyntax( string s )
		{
			__instance.supportedSyntaxes.Add( s );
		}

		private unsafe void DoInit()
		{
			getCompiledShaderProgramFromCacheDelegate = getCompiledShaderProgramFromCache;
			addCompiledShaderProgramToCacheCallbackDelegate = addCompiledShaderProgramToCache;

			C.CE.setCallbackDelegates( RendererWorld.NativeObject, getCompiledShaderProgramFromCacheDelegate, addCompiledShaderProgramToCacheCallbackDelegate );

			supportedSyntaxes = new Set<string>();
			C.Cd.getSupportedSyntax( RendererWorld.NativeObject, onAddToSupportedSyntaxesGetSupportedSyntax );
		}

		/// <summary>
		/// A fresh enumerator is taken on each pass because Dispose calls Remove, which changes
		/// byName, and enumerating a changed Dictionary throws.
		/// </summary>
		void DoShutdown()
		{
			while( byName.Count != 0 )
			{
				var e = byName.GetEnumerator();
				e.MoveNext();
				e.Current.Value.Dispose();
			}
		}

		/// <summary>
		/// With no cache manager, a zero pointer and size 0 are reported.
		/// </summary>
		private static void getCompiledShaderProgramFromCache( string VsEntry, string VsSyntax, string PsEntry, string PsSyntax, out IntPtr buffer, out int size )
		{
			if( RendererWorld.ShaderCacheManager != null )
				RendererWorld.ShaderCacheManager.GetProgramBinary( VsEntry, VsSyntax, PsEntry, PsSyntax, out buffer, out size );
			else
			{
				buffer = IntPtr.Zero;
				size = 0;
			}
		}

		private static void addCompiledShaderProgramToCache( string VsEntry, string VsSyntax, string PsEntry, string PsSyntax, IntPtr buffer, int size )
		{
			if( RendererWorld.ShaderCacheManager != null )
				RendererWorld.ShaderCacheManager.AddProgramBinary( VsEntry, VsSyntax, PsEntry, PsSyntax, buffer, size );
		}

		public static GpuProgramManager Instance
		{
			get { return __instance; }
		}

		public ICollection<string> SupportedSyntaxes
		{
			get { return supportedSyntaxes.AsReadOnly(); }
		}

		public bool IsSyntaxSupported( string syntaxCode )
		{
			return supportedSyntaxes.Contains( syntaxCode );
		}

		/// <summary>
		/// Example: "vs_3_0 vs_2_0" returns true if either code is in supportedSyntaxes.
		/// </summary>
		public bool IsOneOfSyntaxesSupported( string syntaxCodes )
		{
			string[] split = syntaxCodes.Split( whiteSpaceChar );
			foreach( var syntaxCode in split )
			{
				if( IsSyntaxSupported( syntaxCode ) )
				{
					return true;
				}
			}
			return false;
		}

		public unsafe GpuProgram CreateHighLevelProgram( string name, string language, GpuProgramType programType )
		{
			IntPtr error;
			C.Cs* obj = (C.Cs*)C.CE.createProgram( RendererWorld.NativeObject, name, language, programType, out error );

			string errorString = global::NativeUtils.GetString( error );
			// A non-null error string means failure. It is logged and null is returned, with
			// nothing added to byName.
			if( errorString != null )
			{
				Log.Error( "GpuProgramManager.CreateHighLevelProgram: Creating program \"{0}\" failed ({1}).", name, errorString );
				return null;
			}

			if( obj == null )
				return null;

			GpuProgram program = new GpuProgram( obj, true, name );
			// Dictionary.Add throws if byName already holds this name.
			byName.Add( program.Name, program );
			return program;
		}

		/// <summary>
		/// The cache is checked first. On a miss the native side is asked, and a found program is
		/// wrapped and cached, so even a lookup registers a wrapper.
		/// </summary>
		public unsafe GpuProgram GetByName( string name )
		{
			GpuProgram program;
			if( byName.TryGetValue( name, out program ) )
				return program;

			void* obj = null;
			bool HighLevel;
			IntPtr error;
			C.Cd.getByName( RendererWorld.NativeObject, name, out obj, out HighLevel, out error );
			string errorString = global::NativeUtils.GetString( error );
			if( errorString != null )
			{
				Log.Warning( "GpuProgramManager: Getting program failed \"{0}\" ({1}).", name, errorString );
				return null;
			}

			if( obj == null )
				return null;

			program = new GpuProgram( (C.Cs*)obj, HighLevel, name );
			byName.Add( name, program );
			return program;
		}

		/// <summary>
		/// Example: prefix "tmp" with counter 0 where "tmp0" exists gives counter 1. If "tmp1" is
		/// not found, it is returned, and the counter stays at 1. Each probe goes through GetByName
		/// and so registers a wrapper for every existing name it hits.
		/// </summary>
		public string GetUniqueName( string prefix )
		{
			while( true )
			{
				string name = prefix + uniqueCounter.ToString();
				if( GetByName( name ) == null )
					return name;

				uniqueCounter++;
				// The counter wraps to 0 instead of overflowing past int.MaxValue.
				if( uniqueCounter == int.MaxValue )
					uniqueCounter = 0;
			}
		}

		public void UnloadProgram( string name )
		{
			// GetByName may create a wrapper here just so Dispose can remove it from byName and
			// the native side.
			GpuProgram programce = GetByName( name );
			if( programce == null )
				return;
			programce.Dispose();
		}

		/// <summary>
		/// This function is used to read vertex programs or a fragment program.
		/// </summary>
		public string[] ReadProgramNamesFromFile( string fileName )
		{
			// Each line is split on spaces and tabs. When the first token is vertex_program or
			// fragment_program, the second token is taken as a name; for example, "vertex_program
			// Foo hlsl" yields "Foo".
			List<string> programs = new List<string>();

			if( !VirtualFile.Exists( fileName ) )
			{
				Log.Warning( "The file not exists \"{0}\".", fileName );
				return new string[ 0 ];
			}

			Stream stream = null;
			StreamReader streamReader = null;
			try
			{
				stream = VirtualFile.Open( fileName );
				streamReader = new StreamReader( stream );

				while( !streamReader.EndOfStream )
				{
					string line = streamReader.ReadLine();
					string[] splits = line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
					if( splits.Length >= 2 )
					{
						if( splits[ 0 ] == "vertex_program" || splits[ 0 ] == "fragment_program" )
						{
							programs.Add( splits[ 1 ] );
						}
					}
				}
			}
			catch( Exception e )
			{
				// Any read error discards names found so far and returns an empty array. The
				// finally block still disposes the reader and closes the stream.
				Log.Warning( "Invalid file \"{0}\" ({1}).", fileName, e.Message );
				return new string[ 0 ];
			}
			finally
			{
				if( streamReader != null )
					streamReader.Dispose();
				if( stream != null )
					stream.Close();
			}

			return programs.ToArray();
		}

		private static void onAddToProgramsGetProgramsNotEmptyNameAndNotManuallyLoaded( string name )
		{
			// GetByName is called for its side effect of registering the program in byName.
			__instance.GetByName( name );
		}

		public unsafe ICollection<GpuProgram> Programs
		{
			get
			{
				if( !programsAlreadyGetted )
				{
					// The first access asks both native lists to report names. Each name is passed
					// to GetByName, which fills byName.
					C.Cd.getProgramsNotEmptyNameAndNotManuallyLoaded( RendererWorld.NativeObject, onAddToProgramsGetProgramsNotEmptyNameAndNotManuallyLoaded );
					C.CE.getProgramsNotEmptyNameAndNotManuallyLoaded( RendererWorld.NativeObject, onAddToProgramsGetProgramsNotEmptyNameAndNotManuallyLoaded );
					programsAlreadyGetted = true;
				}
				// This is a live view of byName, so it also reflects programs created or removed
				// after the first access.
				return byName.Values;
			}
		}

		internal unsafe void Remove( GpuProgram program )
		{
			string name = program.Name;
			byName.Remove( name );

			// IsHighLevel_ selects C.CE or C.Cd for the native unload and remove, both done by
			// name.
			if( program.IsHighLevel_ )
			{
				C.CE.unload( RendererWorld.NativeObject, name );
				C.CE.remove( RendererWorld.NativeObject, name );
			}
			else
			{
				C.Cd.unload( RendererWorld.NativeObject, name );
				C.Cd.remove( RendererWorld.NativeObject, name );
			}
		}
	}
}
