/*
 * Abstract shader-program cache: the renderer calls the internal methods, and each one forwards
 * its arguments unchanged to a protected abstract handler that a subclass implements. Entries are
 * keyed by source, target, preprocessor defines and entry point, and compiled data travels as a
 * pointer and a byte size.
 */
using System;

namespace Engine.Renderer
{
	public abstract class ShaderCacheManager
	{
		protected abstract void OnRendererInit();

		protected abstract void OnGetCompiledShaderProgramFromCache(
			string source, string target, string preprocessorDefines, string entryPoint,
			out IntPtr data, out int dataSize );

		protected abstract void OnAddCompiledShaderProgramToCache(
			string source, string target, string preprocessorDefines, string entryPoint,
			IntPtr data, int dataSize );

		internal void NotifyRendererInit()
		{
			OnRendererInit();
		}

		internal void GetCompiledProgram(
			string source, string target, string preprocessorDefines, string entryPoint,
			out IntPtr data, out int dataSize )
		{
			// What data and dataSize hold when nothing is cached is decided by the subclass.
			OnGetCompiledShaderProgramFromCache( source, target, preprocessorDefines, entryPoint, out data, out dataSize );
		}

		internal void AddCompiledProgram(
			string source, string target, string preprocessorDefines, string entryPoint,
			IntPtr data, int dataSize )
		{
			OnAddCompiledShaderProgramToCache( source, target, preprocessorDefines, entryPoint, data, dataSize );
		}
	}
}
