/*
 * Declares an abstract cache for compiled shader programs; each internal entry point forwards its
 * call unchanged to an abstract hook that a subclass must implement. A lookup is keyed by source,
 * target, preprocessor defines and entry point, and returns the program as a pointer and a byte
 * size. Adding to the cache stores the same key together with the data.
 */
using System;
using Engine;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a class to manage shader cache.
	/// </summary>
	public abstract class ShaderCacheManager
	{
		protected abstract void OnRendererInit();
		/// <summary>
		/// This class never inspects data or dataSize, so how a cache miss is signalled is up to
		/// the implementation.
		/// </summary>
		protected abstract void OnGetCompiledShaderProgramFromCache( string source, string target, string preprocessorDefines, string entryPoint, out IntPtr data, out int dataSize );
		protected abstract void OnAddCompiledShaderProgramToCache( string source, string target, string preprocessorDefines, string entryPoint, IntPtr data, int dataSize );

		internal void RendererInit()
		{
			OnRendererInit();
		}

		internal void GetCompiledShaderProgramFromCache( string source, string target,
			string preprocessorDefines, string entryPoint, out IntPtr data, out int dataSize )
		{
			OnGetCompiledShaderProgramFromCache( source, target, preprocessorDefines, entryPoint,
				out data, out dataSize );
		}

		internal void AddCompiledShaderProgramToCache( string source, string target,
			string preprocessorDefines, string entryPoint, IntPtr data, int dataSize )
		{
			OnAddCompiledShaderProgramToCache( source, target, preprocessorDefines, entryPoint, data, dataSize );
		}
	}
}
