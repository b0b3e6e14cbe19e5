/*
 * Wraps a native GPU program pointer and exposes its source, syntax, entry point, defines,
 * targets, type and compile state as managed properties. Most getters and setters pass straight
 * through to C.Cs or C.CM calls on NativeObject. Default parameters are created lazily, and only
 * after Touch has been called. Dispose releases the parameters and then unregisters the program
 * through GpuProgramManager.Remove. That call uses Name and IsHighLevel_ to pick the native unload
 * path, and the native object is deleted after it.
 */
using System;
using System.Reflection;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a wrapper class for a vertex or fragment program. 
	/// </summary>
	public sealed class GpuProgram
	{
		/// <summary>
		/// This is null after Dispose. The property accessors do not check for null.
		/// </summary>
		internal unsafe C.Cs* NativeObject;

		/// <summary>
		/// GpuProgramManager.Remove reads this to choose which native unload and remove calls to
		/// use.
		/// </summary>
		internal bool IsHighLevel_;

		/// <summary>
		/// defaultParameters stays null until defaultParametersCreated is set by Touch and
		/// DefaultParameters is then read.
		/// </summary>
		GpuProgramParameters defaultParameters;
		bool defaultParametersCreated;

		string name;

		internal unsafe GpuProgram( C.Cs* obj, bool isHighLevel, string name )
		{
			NativeObject = obj;
			IsHighLevel_ = isHighLevel;
			this.name = name;
		}

		/// <summary>
		/// The order matters. The parameters are released first, then the manager drops the program
		/// by name from its dictionary and the native side, and only then is the native object
		/// deleted. A second call skips all of this because NativeObject is already null.
		/// </summary>
		internal unsafe void Dispose()
		{
			if( NativeObject != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()",
						MethodBase.GetCurrentMethod().Name );

				if( defaultParameters != null )
				{
					defaultParameters.Dispose();
					defaultParameters = null;
				}

				GpuProgramManager.Instance.Remove( this );

				C.Cs.Delete( NativeObject );
				NativeObject = null;
			}

			GC.SuppressFinalize( this );
		}

		public string Name
		{
			get { return name; }
		}

		public unsafe string FileName
		{
			get
			{
				unsafe
				{
					return global::NativeUtils.GetString( C.Cs.getOrigin( NativeObject ) );
				}
			}
		}

		public unsafe string Source
		{
			get
			{
				unsafe
				{
					return global::NativeUtils.GetString( C.Cs.getSource( NativeObject ) );
				}
			}
			set
			{
				unsafe
				{
					C.Cs.setSource( NativeObject, value );
				}
			}
		}

		/// <summary>
		/// Gets or sets the source file.
		/// </summary>
		/// <remarks>
		/// This value is null if the source didn't come from a file.
		/// </remarks>
		public unsafe string SourceFile
		{
			get
			{
				unsafe
				{
					return global::NativeUtils.GetString( C.Cs.getSourceFile( NativeObject ) );
				}
			}
			set
			{
				unsafe
				{
					C.Cs.setSourceFile( NativeObject, value );
				}
			}
		}

		/// <summary>
		/// Gets or sets the program's syntax code, e.g. vs_2_0, ps_1_4, arbvp1.
		/// </summary>
		public unsafe string SyntaxCode
		{
			get
			{
				unsafe
				{
					return global::NativeUtils.GetString( C.Cs.getSyntaxCode( NativeObject ) );
				}
			}
			set
			{
				unsafe
				{
					C.Cs.setSyntaxCode( NativeObject, value );
				}
			}
		}

		/// <summary>
		/// Fully compiles the GPU program.
		/// </summary>
		/// <returns>True if the compile was successful, false otherwise.</returns>
		public unsafe bool Touch()
		{
			bool r = C.Cs.touch( NativeObject );
			// The flag is set whether or not the compile succeeded, so DefaultParameters becomes
			// available even after a failed Touch.
			defaultParametersCreated = true;
			return r;
		}

		/// <summary>
		/// Gets or sets the entry program main function.
		/// </summary>
		public unsafe string EntryPoint
		{
			get
			{
				unsafe
				{
					// The entry point is kept as the named string parameter "entry_point", not as
					// a dedicated native field.
					return global::NativeUtils.GetString( C.CM.getParameter( C.Cs.castToStringInterface( NativeObject ), "entry_point" ) );
				}
			}
			set
			{
				unsafe
				{
					C.CM.setParameter( C.Cs.castToStringInterface( NativeObject ), "entry_point", value );
				}
			}
		}

		/// <summary>
		/// Gets or sets preprocessor defines use when compiling this program.
		/// </summary>
		public unsafe string PreprocessorDefines
		{
			get
			{
				unsafe
				{
					var c = C.Cs.castToStringInterface( NativeObject );
					var r = global::NativeUtils.GetString( C.CM.getParameter( c, "preprocessor_defines" ) );
					// A null or empty "preprocessor_defines" falls back to "compile_arguments", so
					// whichever name the program supports gets read.
					if( string.IsNullOrEmpty( r ) )
						r = global::NativeUtils.GetString( C.CM.getParameter( c, "compile_arguments" ) );
					return r;
				}
			}
			set
			{
				unsafe
				{
					var c = C.Cs.castToStringInterface( NativeObject );
					// setParameter returning false means the name was not accepted, so the value
					// is written under "compile_arguments" instead.
					if( !C.CM.setParameter( c, "preprocessor_defines", value ) )
						C.CM.setParameter( c, "compile_arguments", value );
				}
			}
		}

		/// <summary>
		/// Gets or sets the program compilation targets this GPU program may one day use.
		/// </summary>
		public unsafe string Target
		{
			get
			{
				unsafe
				{
					var c = C.Cs.castToStringInterface( NativeObject );
					var r = global::NativeUtils.GetString( C.CM.getParameter( c, "target" ) );
					// The same fallback applies here: an empty "target" is read from "profiles"
					// instead.
					if( string.IsNullOrEmpty( r ) )
						r = global::NativeUtils.GetString( C.CM.getParameter( c, "profiles" ) );
					return r;
				}
			}
			set
			{
				unsafe
				{
					var c = C.Cs.castToStringInterface( NativeObject );
					// When "target" is rejected, the value is stored under "profiles".
					if( !C.CM.setParameter( c, "target", value ) )
						C.CM.setParameter( c, "profiles", value );
				}
			}
		}

		/// <summary>
		/// The program has invalid target after load?
		/// </summary>
		/// <returns>True if the GPU program has compile error.</returns>
		public unsafe bool HasCompileError()
		{
			return C.Cs.hasCompileError( NativeObject );
		}

		/// <summary>
		/// Gets a shared set of program parameters used to pass data to the program.
		/// </summary>
		public unsafe GpuProgramParameters DefaultParameters
		{
			get
			{
				// The parameters are created once and then cached. Before Touch this returns null.
				if( defaultParametersCreated && defaultParameters == null )
				{
					defaultParameters = new GpuProgramParameters(
						(c.cF*)C.Cs.getDefaultParameters( NativeObject ) );

					defaultParameters.ConnectToProgram( true );
				}

				return defaultParameters;
			}
		}

		public unsafe string Language
		{
			get
			{
				unsafe
				{
					return global::NativeUtils.GetString( C.Cs.getLanguage( NativeObject ) );
				}
			}
		}

		public unsafe GpuProgramType Type
		{
			get
			{
				unsafe
				{
					return C.Cs.getType( NativeObject );
				}
			}
			set
			{
				unsafe
				{
					C.Cs.setType( NativeObject, value );
				}
			}
		}

		public unsafe bool HasLoadedFromShaderCache()
		{
			return C.Cs.hasLoadedFromShaderCache( NativeObject );
		}
	}
}
