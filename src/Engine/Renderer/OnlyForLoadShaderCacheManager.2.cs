/*
 * Serves compiled shader programs from a prebuilt cache file and never adds to it. The file is
 * chosen lazily on the first lookup from the graphics API, the shader model and, when present, a
 * vendor-specific hardware-shadow variant. OnRendererInit resets that choice so the next lookup
 * resolves and loads the file again.
 */
using System;
using Engine.FileSystem;

namespace Engine.Renderer
{
	public class OnlyForLoadShaderCacheManager : ShaderCacheManager
	{
		bool loadedShaderCacheFile;
		_ShaderCacheFile loadedShaderCacheFileObject;

		///////////////////////////////////////

		public OnlyForLoadShaderCacheManager()
		{
		}

		void Clear()
		{
			// Clearing the flag, not just the object, is what makes the next lookup re-resolve the
			// file name.
			loadedShaderCacheFile = false;
			loadedShaderCacheFileObject = null;
		}

		protected override void OnRendererInit()
		{
			Clear();
		}

		string GetShaderCacheFileNameByType( string api, string shaderModel, string hardwareShadows )
		{
			// Example: "OpenGL", "ShaderModel2", "General" gives
			// Caches\ShaderCache\OpenGL_ShaderModel2_General.shaderCache.
			return string.Format( "Caches\\ShaderCache\\{0}_{1}_{2}.shaderCache", api,
				shaderModel, hardwareShadows );
		}

		protected virtual string OnGetShaderCacheFileName()
		{
			//get API
			string api = "";
			{
				// An unrecognized render system leaves api empty, so the name starts with an
				// underscore.
				if( RenderSystem.Instance.Name.Contains( "Direct3D9" ) )
					api = "Direct3D9";
				else if( RenderSystem.Instance.Name.Contains( "OpenGL" ) )
					api = "OpenGL";
			}

			//get shader model
			string shaderModel = "";
			{
				if( RenderSystem.Instance.HasShaderModel3() )
					shaderModel = "ShaderModel3";
				else if( RenderSystem.Instance.HasShaderModel2() )
					shaderModel = "ShaderModel2";
				else
					shaderModel = "ShaderModel0";
			}

			//get hardware shadows
			string hardwareShadows = "General";

			// A vendor variant is only considered with this API, shader model 3 and Depth24
			// render-target support, and only if its file exists; otherwise "General" stays.
			if( api == "Direct3D9" && shaderModel == "ShaderModel3" &&
				TextureManager.Instance.IsFormatSupported( Texture.Type.Type2D, PixelFormat.Depth24,
				Texture.Usage.RenderTarget ) )
			{
				if( RenderSystem.Instance.Capabilities.Vendor == GPUVendors.ATI )
				{
					string fileName = GetShaderCacheFileNameByType( api, shaderModel,
						"ATIHardwareShadows" );
					if( VirtualFile.Exists( fileName ) )
						hardwareShadows = "ATIHardwareShadows";
				}
				if( RenderSystem.Instance.Capabilities.Vendor == GPUVendors.NVidia )
				{
					string fileName = GetShaderCacheFileNameByType( api, shaderModel,
						"NVidiaHardwareShadows" );
					if( VirtualFile.Exists( fileName ) )
						hardwareShadows = "NVidiaHardwareShadows";
				}
			}

			return GetShaderCacheFileNameByType( api, shaderModel, hardwareShadows );
		}

		public string CacheFileName
		{
			get
			{
				if( loadedShaderCacheFileObject != null )
					return loadedShaderCacheFileObject.CacheFileName;
				return "";
			}
		}

		public int ProgramCount
		{
			get
			{
				if( loadedShaderCacheFileObject != null )
					return loadedShaderCacheFileObject.ProgramCount;
				return 0;
			}
		}

		protected override void OnGetCompiledShaderProgramFromCache( string source, string target,
			string preprocessorDefines, string entryPoint, out IntPtr data, out int dataSize )
		{
			if( !loadedShaderCacheFile )
			{
				string fileName = OnGetShaderCacheFileName();

				if( VirtualFile.Exists( fileName ) )
					loadedShaderCacheFileObject = _ShaderCacheFile.Load( fileName, true );
				// Set even when the file is missing, so the lookup happens once per renderer init
				// and later calls return zero data and size.
				loadedShaderCacheFile = true;
			}

			if( loadedShaderCacheFileObject != null )
			{
				loadedShaderCacheFileObject.GetShaderProgram( source, target, preprocessorDefines,
					entryPoint, out data, out dataSize );
			}
			else
			{
				data = IntPtr.Zero;
				dataSize = 0;
			}
		}

		/// <summary>
		/// Left empty: newly compiled programs are not stored in the cache.
		/// </summary>
		protected override void OnAddCompiledShaderProgramToCache( string source, string target,
			string preprocessorDefines, string entryPoint, IntPtr data, int dataSize )
		{
		}
	}
}
