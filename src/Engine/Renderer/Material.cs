using System;
using Engine.MathEx;
using Engine.Utils;
using System.Reflection;
using System.ComponentModel;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines the surface properties of an object, including colors reflected and textures applied.
	/// </summary>
	///<remarks>
	///<para>
	///In OGRE materials are represented by a 'Material' object. This object controls the 
	///coloring, textures and behaviors (known as 'passes') of the surface of geometry 
	///to which it is applied (hereafter referred to as the 'surface'). Its colors control how 
	///much of each type of light (ambient, diffuse, specular) are reflected by that surface; 
	///its textures provide main color texture and extra levels like bump maps and gloss maps; 
	///its passes provide multitexturing, multipass rendering and 
	///render to texture capabilities. It also defines how it interacts with scene blending,
	///fog and depth buffering values.
	///</para>
	///<para>
	///You can create materials by calling the Create method on the static MaterialManager class. 
	///This ensures there is a central registry for looking-up materials 
	///by name. The MaterialManager is quite sophisticated, in that if 
	///you predefine a material in an OGRE script 
	///(loaded using MaterialManager.ParseFile - or by Ogre::ResourceManager if it's one of the standard
	///resource locations), that material just 'exists', and you can use it on any model.
	///</para>
	///<para>
	///Material names are global across the system. You can optionally define a 
	///namespace using standard dot notation for materials to avoid collision
	///with names from other sources. For example '028874.Dragon'. This is
	///recommended because it avoids accidentally overriding another material
	///of the same name. Remember that materials loaded as another name are
	///even based on filename, not the 'material' name defined in the script
	///(it is actually possible for the filename and material name to not
	///match, although not recommended).
	///</para>
	///<para>
	///There are 3 types of material in OGRE. The first (most common) is the ordinary 
	///material, which just adds texture layers, blending, colors etc to the
	///existing shaders, which you must provide as required. The second type
	///uses vertex/fragment programs to generate the shaders for you, so you
	///reduce the amount of work you have to do.
	///The third type actually generates it's own low-level programs from a
	///simpler description.
	///</para>
	///</remarks>
	public sealed class Material : IDisposable
	{
		internal unsafe OgreInterop2.MaterialPtrInterop* nativeMaterial;
		Technique[] techniques;
		bool internalCreating;
		Material[] shadowCasterMaterials;

		/// <summary>Creates the new material.</summary>
		internal unsafe Material( OgreInterop2.MaterialPtrInterop* nativePtr, bool internalCreating )
		{
			this.nativeMaterial = nativePtr;
			this.internalCreating = internalCreating;
		}

		static ArrayAllocator<Technique> techniquesAllocator = new ArrayAllocator<Technique>( 5, true, 4 );

		/// <summary>Gets the name of this material instance.</summary>
		unsafe public string Name
		{
			get { return OgreInterop2.NativeBridge.ReadOutString( OgreInterop2.MaterialPtrInterop.getName( nativeMaterial ) ); }
		}

		/// <summary>Gets the name of the script used to define this Material, if relevant - otherwise empty.</summary>
		unsafe public string FileName
		{
			get { return OgreInterop2.NativeBridge.ReadOutString( OgreInterop2.MaterialPtrInterop.getOrigin( nativeMaterial ) ); }
		}

		/// <summary>Removes the material.</summary>
		unsafe public void Dispose()
		{
			if( nativeMaterial != null )
			{
				//free the unmanaged resources
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

				//remove shadow tex caster materials
				if( shadowCasterMaterials != null )
				{
					for( int n = 0; n < 3; n++ )
						SetShadowTextureCasterMaterial( (RenderLightType)n, null );
				}

				//free unmanaged techniques
				if( techniques != null )
				{
					foreach( Technique technique in techniques )
						technique.Release();
					techniquesAllocator.Free( techniques );
					techniques = null;
				}

				MaterialManager.Instance.RemoveMaterial( this, internalCreating );
				OgreInterop2.MaterialPtrInterop.Delete( nativeMaterial );
				nativeMaterial = null;
			}

			System.GC.SuppressFinalize( this );
		}

		/// <summary>Gets if this instance is disposed.</summary>
		unsafe public bool IsDisposed()
		{
			return nativeMaterial == null;
		}

		/// <summary>Gets the techniques of the material.</summary>
		public Technique[] Techniques
		{
			get { InternalPreCreateTechniques(); return techniques; }
		}

		/// <summary>
		/// Creates a new technique and adds it to the material.
		/// </summary>
		unsafe public Technique CreateTechnique()
		{
			InternalPreCreateTechniques();

			OgreInterop2.TechniqueApi* ceTechniquePtr = (OgreInterop2.TechniqueApi*)OgreInterop2.MaterialPtrInterop.createTechnique( nativeMaterial );
			Technique newTechnique = new Technique( ceTechniquePtr );
			techniquesAllocator.AddElement( ref techniques, newTechnique );

			return newTechnique;
		}

		unsafe public void RemoveTechnique( int index )
		{
			Technique techniqueToRemove = Techniques[ index ];
			techniquesAllocator.RemoveElementAt( ref techniques, index );
			techniqueToRemove.Release();
			OgreInterop2.MaterialPtrInterop.removeTechnique( nativeMaterial, index );
		}

		unsafe public void RemoveAllTechniques()
		{
			if( Techniques.Length != 0 )
			{
				foreach( Technique technique in Techniques )
					technique.Release();
				techniquesAllocator.RemoteAllElements( ref techniques );
				OgreInterop2.MaterialPtrInterop.removeAllTechniques( nativeMaterial );
			}
		}

		///<summary>Ensures all textures in this material are loaded.</summary>
		unsafe public void Load()
		{
			OgreInterop2.MaterialPtrInterop.load( nativeMaterial );
		}

		unsafe public Technique GetBestTechnique()
		{
			OgreInterop2.TechniqueApi* ceTechniquePtr = (OgreInterop2.TechniqueApi*)OgreInterop2.MaterialPtrInterop.getBestTechnique( nativeMaterial );
			foreach( Technique tech in Techniques )
			{
				if( tech.nativeHandle == ceTechniquePtr )
					return tech;
			}
			return null;
		}

		unsafe public void Touch()
		{
			OgreInterop2.MaterialPtrInterop.touch( nativeMaterial );
		}

		unsafe public bool IsTransparent()
		{
			return OgreInterop2.MaterialPtrInterop.isTransparent( nativeMaterial );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[Browsable( false )]
		public string _OwnerHighLevelMaterialFileName
		{
			set { ownerHighLevelMaterialFileName = value; }
			get { return ownerHighLevelMaterialFileName; }
		}
		string ownerHighLevelMaterialFileName;

		/// <summary>
		/// Sets whether objects using this material should receive shadows.
		/// </summary>
		unsafe public bool ReceiveShadows
		{
			set { OgreInterop2.MaterialPtrInterop.setReceiveShadows( nativeMaterial, value ); }
			get { return OgreInterop2.MaterialPtrInterop.getReceiveShadows( nativeMaterial ); }
		}

		/// <summary>
		/// Gets the name of the material that substitutes for this material
		/// when rendered from a shadow caster
		/// </summary>
		/// <param name="lightType">The light type for which to get the shadow receive material.</param>
		/// <returns>The material name which substitutes for this one when rendering
		/// from a shadow caster.</returns>
		/// <remarks>Although all techniques of a material are required to return the same
		/// shadow caster technique in their own shadowCasterMaterial method, it is
		/// possible to have different techniques returning different materials for a 
		/// specific purpose.</remarks>
		public Material GetShadowTextureCasterMaterial( RenderLightType lightType )
		{
			if( shadowCasterMaterials != null )
				return shadowCasterMaterials[ (int)lightType ];
			else
				return null;
		}

		/// <summary>
		/// Sets the name of the material to use when rendering shadows
		/// when using ShadowTechnique.TextureModulative shadows, if this is
		/// present a different material is used to render the object
		/// to the shadow texture rather than using this material
		/// material with different fragment programs. 
		/// </summary>
		unsafe public void SetShadowTextureCasterMaterial( RenderLightType lightType, Material material )
		{
			if( shadowCasterMaterials == null )
				shadowCasterMaterials = new Material[ 3 ];
			shadowCasterMaterials[ (int)lightType ] = material;
			OgreInterop2.MaterialPtrInterop.setShadowTextureCasterMaterial( nativeMaterial, lightType, material != null ? material.nativeMaterial : null );
		}

		unsafe void InternalPreCreateTechniques()
		{
			if( techniques == null )
			{
				int count = OgreInterop2.MaterialPtrInterop.getNumTechniques( nativeMaterial );
				techniques = techniquesAllocator.Alloc( count );
				for( int n = 0; n < count; n++ )
				{
					OgreInterop2.TechniqueApi* cePtr = (OgreInterop2.TechniqueApi*)OgreInterop2.MaterialPtrInterop.getTechnique( nativeMaterial, n );
					Technique technique = new Technique( cePtr );
					techniques[ n ] = technique;
				}
			}
		}

		unsafe internal bool HasPassWithEnabledLighting()
		{
			return OgreInterop2.MaterialPtrInterop.isExistsPassWithEnabledLighting( nativeMaterial );
		}
	}
}
