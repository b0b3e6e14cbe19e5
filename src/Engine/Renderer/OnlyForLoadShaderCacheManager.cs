/*
 * Picks one precompiled shader cache file from the active render system's name, its depth-texture
 * support and the GPU vendor, then serves compiled programs out of that file on request. The file
 * is opened lazily, on the first program lookup after renderer initialization. The loaded cache
 * object is kept in a field that the lookup and the two read-only properties share. Renderer
 * initialization drops that object and the loaded flag, so the next lookup resolves the file name
 * again.
 */
#region Using Directives

using System;
using MathEx = Engine.MathEx;
using Engine.FileSystem;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Shader cache manager that only loads compiled shader programs from a cache file and never adds to it.
	/// </summary>
	/// <remarks>
	/// <para>
	///		This cache manager usese the path file <b>Base\\Caches\\ShaderCache\\*.shaderCache</b> 
	///		to load shader files. 
	/// </para>
	/// </remarks>
	/// <seealso cref="Engine.Renderer.ShaderCacheManager"/>
	public class OnlyForLoadShaderCacheManager : ShaderCacheManager
	{
		/// <summary>
		/// Set once a load has been attempted, whether or not the file existed, so a missing cache
		/// file is checked for only once per renderer initialization.
		/// </summary>
		bool m_cacheCreated;
		/// <summary>
		/// Null until loaded, and stays null if the chosen file does not exist.
		/// </summary>
		_ShaderCacheFile shaderCacheFile;

		void Clear()
		{
			m_cacheCreated = false;
			shaderCacheFile = null;
		}

		/// <summary>
		/// Overriden.
		/// </summary>
		/// <seealso cref="Engine.Renderer.ShaderCacheManager.OnRendererInit"/>
		protected override void OnRendererInit()
		{
			// Resetting here makes the next lookup choose the file again for the render system now
			// in use.
			Clear();
		}

		string GetFileNameFromRenderSystem( string renderSystem, string special )
		{
			// For example, ("Direct3D9", "General") gives
			// Base\Caches\ShaderCache\Direct3D9_General.shaderCache.
			return string.Format( "Base\\Caches\\ShaderCache\\{0}_{1}.shaderCache", renderSystem, special );
		}

		/// <summary>
		/// Returns the name of the cache file to load shaders.
		/// </summary>
		/// <returns>The name of the cache file to load shaders.</returns>
		protected virtual string OnGetShaderCacheFileName()
		{
			// Stays empty when the name matches neither API, which yields the file name
			// "_General.shaderCache".
			string renderSystem = "";
			if( RenderSystem.Instance.Name.Contains( "Direct3D9" ) )
				renderSystem = "Direct3D9";
			else if( RenderSystem.Instance.Name.Contains( "OpenGL" ) )
				renderSystem = "OpenGL";

			string specialMode = "General";
			// A vendor-specific file is considered only under Direct3D9 with render-target Depth24
			// 2D textures, and only if that file exists; otherwise the General file is used.
			if( renderSystem == "Direct3D9" && TextureManager.Instance.IsFormatSupported( Texture.Type.Type2D, PixelFormat.Depth24, Texture.Usage.RenderTarget ) )
			{
				//ATI hardware shadow
				if( RenderSystem.Instance.Capabilities.Vendor == GPUVendors.ATI )
				{
					string fileName = GetFileNameFromRenderSystem( renderSystem, "ATIHardwareShadows" );
					if( VirtualFile.Exists( fileName ) )
						specialMode = "ATIHardwareShadows";
				}

				//Nvidia hardware shadow
				if( RenderSystem.Instance.Capabilities.Vendor == GPUVendors.NVidia )
				{
					string fileName = GetFileNameFromRenderSystem( renderSystem, "NVidiaHardwareShadows" );
					if( VirtualFile.Exists( fileName ) )
						specialMode = "NVidiaHardwareShadows";
				}
			}

			return GetFileNameFromRenderSystem( renderSystem, specialMode );
		}

		public string CacheFileName
		{
			get
			{
				// Reports empty until the first program lookup has loaded the file, even if the
				// file exists.
				if( shaderCacheFile != null )
					return shaderCacheFile.CacheFileName;
				return "";
			}
		}

		public int ProgramCount
		{
			get
			{
				if( shaderCacheFile != null )
					return shaderCacheFile.ProgramCount;
				return 0;
			}
		}

		/// <summary>
		/// Overriden.
		/// </summary>
		/// <seealso cref="Engine.Renderer.ShaderCacheManager.OnGetCompiledShaderProgramFromCache"/>
		protected override void OnGetCompiledShaderProgramFromCache( string source, string target, string preprocessorDefines, string entryPoint, out IntPtr data, out int dataSize )
		{
			// The first lookup after initialization resolves and loads the file.
			if( !m_cacheCreated )
			{
				string fileName = OnGetShaderCacheFileName();

				if( VirtualFile.Exists( fileName ) )
					shaderCacheFile = _ShaderCacheFile.Load( fileName, true );

				m_cacheCreated = true;
			}

			if( shaderCacheFile != null )
			{
				shaderCacheFile.GetShaderProgram( source, target, preprocessorDefines,
					entryPoint, out data, out dataSize );
			}
			else
			{
				// With no cache loaded, callers receive a zero pointer and a zero size.
				data = IntPtr.Zero;
				dataSize = 0;
			}
		}

		/// <summary>
		/// Overriden.
		/// </summary>
		/// <seealso cref="Engine.Renderer.ShaderCacheManager.OnAddCompiledShaderProgramToCache"/>
		protected override void OnAddCompiledShaderProgramToCache( string source, string target, string preprocessorDefines, string entryPoint, IntPtr data, int dataSize )
		{
			//skip
		}
	}
}
