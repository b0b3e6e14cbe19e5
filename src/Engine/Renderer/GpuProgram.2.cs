/*
 * Wraps one native GPU program handle and reads or writes its source, compile settings and state
 * through calls on that handle. Entry point, defines and target go through the native
 * string-parameter interface. Defines and target try one parameter name and fall back to a second,
 * so one property covers programs that accept either name. Touch must run before DefaultParameters
 * returns anything. Dispose releases the cached parameters, unregisters the program from
 * GpuProgramManager and deletes the handle; once the handle is null it does nothing more.
 */
#region Using directives
using Engine.Utils;
using System;
using OgreInterop;
using OgreInterop2;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a program which is run on the GPU such as a vertex or fragment program.
	/// </summary>
	public sealed class GpuProgram
	{
		/// <summary>
		/// Set to null by Dispose, and no property checks it before use, so only Dispose may be
		/// called on a disposed program.
		/// </summary>
		internal unsafe GpuProgramPtrNative* NativeHandle;

		/// <summary>
		/// Chooses which native unload and remove path GpuProgramManager.RemoveProgram takes.
		/// </summary>
		internal bool IsHighLevel;

		GpuProgramParameters defaultParameters;
		/// <summary>
		/// Set by Touch; until then DefaultParameters returns null.
		/// </summary>
		bool defaultParametersRetrieved;

		internal unsafe GpuProgram( GpuProgramPtrNative* nativeHandle, bool isHighLevel, string name )
		{
			NativeHandle = nativeHandle;
			IsHighLevel = isHighLevel;
			this.name = name;
		}

		internal void Dispose()
		{
			unsafe
			{
				if( NativeHandle != null )
				{
					// Disposing after the renderer world is gone is logged as fatal.
					if( RendererWorld.Instance == null )
						Log.Fatal( "Renderer: Dispose after Shutdown: {0}()",
							System.Reflection.MethodBase.GetCurrentMethod().Name );

					if( defaultParameters != null )
					{
						defaultParameters.Dispose();
						defaultParameters = null;
					}

					//delete the program
					GpuProgramManager.Instance.RemoveProgram( this );
					GpuProgramPtrNative.Delete( NativeHandle );
					NativeHandle = null;
				}
			}

			System.GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Gets the name of this program. 
		/// </summary>
		public string Name
		{
			get { return name; }
		}
		string name;

		/// <summary>Loaded from a named file.
		/// </summary>
		public string FileName
		{
			get
			{
				unsafe
				{
					return NativeBridge.ReadOutString( GpuProgramPtrNative.getOrigin( NativeHandle ) );
				}
			}
		}

		/// <summary>
		/// Get or set GPU program source.
		/// </summary>
		public string Source
		{
			get
			{
				unsafe
				{
					return NativeBridge.ReadOutString( GpuProgramPtrNative.getSource( NativeHandle ) );
				}
			}
			set
			{
				unsafe
				{
					GpuProgramPtrNative.setSource( NativeHandle, value );
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the file from which this program is loaded if not from embedded source.
		/// </summary>
		public string SourceFile
		{
			get
			{
				unsafe
				{
					return NativeBridge.ReadOutString( GpuProgramPtrNative.getSourceFile( NativeHandle ) );
				}
			}
			set
			{
				unsafe
				{
					GpuProgramPtrNative.setSourceFile( NativeHandle, value );
				}
			}
		}

		/// <summary>
		/// Gets or sets the syntax code, e.g. "vs_1_1", "arbvp1" to compile the program with.
		/// </summary>
		public string SyntaxCode
		{
			get
			{
				unsafe
				{
					return NativeBridge.ReadOutString( GpuProgramPtrNative.getSyntaxCode( NativeHandle ) );
				}
			}
			set
			{
				unsafe
				{
					GpuProgramPtrNative.setSyntaxCode( NativeHandle, value );
				}
			}
		}

		/// <summary>
		/// Touches the native program and enables retrieving the default parameters.
		/// </summary>
		public bool Touch()
		{
			unsafe
			{
				// The flag is set whatever touch returns.
				bool returnValue = GpuProgramPtrNative.touch( NativeHandle );
				defaultParametersRetrieved = true;
				return returnValue;
			}
		}

		/// <summary>
		/// Gets or sets the main entry point for the program.
		/// </summary>
		public string EntryPoint
		{
			get
			{
				unsafe
				{
					return NativeBridge.ReadOutString( StringInterface.getParameter(
						GpuProgramPtrNative.castToStringInterface( NativeHandle ), "entry_point" ) );
				}
			}
			set
			{
				unsafe
				{
					StringInterface.setParameter( GpuProgramPtrNative.castToStringInterface( NativeHandle ),
						"entry_point", value );
				}
			}
		}

		/// <summary>
		/// Gets or sets the preprocessor defines use to compile the program.
		/// </summary>
		public string PreprocessorDefines
		{
			get
			{
				unsafe
				{
					// If preprocessor_defines is empty or unset, compile_arguments is read
					// instead.
					var stringIinterface = (StringInterface*)GpuProgramPtrNative.castToStringInterface( NativeHandle );
					string returnValue = NativeBridge.ReadOutString( StringInterface.getParameter( stringIinterface, "preprocessor_defines" ) );
					if( string.IsNullOrEmpty( returnValue ) )
						returnValue = NativeBridge.ReadOutString( StringInterface.getParameter( stringIinterface, "compile_arguments" ) );
					return returnValue;
				}
			}
			set
			{
				unsafe
				{
					var stringIinterface = (StringInterface*)GpuProgramPtrNative.castToStringInterface( NativeHandle );
					// compile_arguments is written only when the native interface rejects
					// preprocessor_defines, which it signals by returning false.
					if( !StringInterface.setParameter( stringIinterface, "preprocessor_defines", value ) )
					{
						StringInterface.setParameter( stringIinterface, "compile_arguments", value );
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the target name to use when compiling the program. "vs_1_1" or e.g.
		/// "arbvp1" when using Cg.
		/// </summary>
		public string Target
		{
			get
			{
				unsafe
				{
					var stringIinterface = (StringInterface*)GpuProgramPtrNative.castToStringInterface( NativeHandle );
					// If target is empty or unset, profiles is read instead. The setter below
					// falls back the same way when target is rejected.
					string returnValue = NativeBridge.ReadOutString( StringInterface.getParameter( stringIinterface, "target" ) );
					if( string.IsNullOrEmpty( returnValue ) )
						returnValue = NativeBridge.ReadOutString( StringInterface.getParameter( stringIinterface, "profiles" ) );
					return returnValue;
				}
			}
			set
			{
				unsafe
				{
					var stringIinterface = (StringInterface*)GpuProgramPtrNative.castToStringInterface( NativeHandle );
					if( !StringInterface.setParameter( stringIinterface, "target", value ) )
					{
						StringInterface.setParameter( stringIinterface, "profiles", value );
					}
				}
			}
		}

		/// <summary>
		/// Returns whether the program has a compile error.
		/// </summary>
		public bool HasCompileError()
		{
			unsafe
			{
				return GpuProgramPtrNative.hasCompileError( NativeHandle );
			}
		}

		/// <summary>
		/// Returns a pointer to the default parameters which can be bound for use
		/// with this program (e.g. constants). 
		/// </summary>
		public GpuProgramParameters DefaultParameters
		{
			get
			{
				unsafe
				{
					// Built once, on the first read after Touch, and reused until Dispose frees
					// it. Ignoring missing params means setting a constant name the program lacks
					// does not raise an error.
					if( defaultParametersRetrieved && defaultParameters == null )
					{
						defaultParameters = new GpuProgramParameters(
							(GpuProgramParametersHandle*)GpuProgramPtrNative.getDefaultParameters( NativeHandle ) );
						defaultParameters.SetIgnoreMissingParams( true );
					}
					return defaultParameters;
				}
			}
		}

		/// <summary>
		/// Gets the high level source language
		/// </summary>
		/// <remarks>
		/// For example "hlsl", "glsl" or "cg" is the source was high-level. Empty if the
		/// program was low-level.
		/// </remarks>
		public string Language
		{
			get
			{
				unsafe
				{
					return NativeBridge.ReadOutString( GpuProgramPtrNative.getLanguage( NativeHandle ) );
				}
			}
		}

		/// <summary>
		/// Gets or sets the type of the program.
		/// </summary>
		public GpuProgramType Type
		{
			get
			{
				unsafe
				{
					return GpuProgramPtrNative.getType( NativeHandle );
				}
			}
			set
			{
				unsafe
				{
					GpuProgramPtrNative.setType( NativeHandle, value );
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the program has loaded from shader cache.
		/// </summary>
		public bool HasLoadedFromShaderCache()
		{
			unsafe
			{
				return GpuProgramPtrNative.hasLoadedFromShaderCache( NativeHandle );
			}
		}
	}
}
