namespace Engine.Renderer;

using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.FileSystem;
using OgreInterop;
using OgreInterop2;

/// <summary>
/// This class defines a compositing technique to be applied to a Viewport.
/// </summary>
/// <remarks>
/// 	A compositor may have many techniques to apply to a viewport, and would select the
/// 	most appropriate technique based on system capabilities, or maybe at user request.
/// 	<p/>
/// 	A technique is a method of rendering a scene. At it's simplest, the scene is rendered normally,
/// 	to the original viewport, making this technique the equivalent of no compositing at all.
/// 	However, to take a simple example, you could create a 'Black and White' compositor, with
/// 	a technique which includes two passes:
/// 	<ol>
/// 	<li>Render the scene normally</li>
/// 	<li>Render a quad which covers the entire scene and converts it to black and white, from the first texture.</li>
/// 	</ol>
/// 	With multiple techniques, at the most simple level the best supported one would be used. However, if the
/// 	user prefers they could choose another technique, which might (for example) use a slower card feature, or
/// 	a different (e.g. more lifelike) effect. Compositor techniques are used for more than just blurring and colour
/// 	effects though, and can perform quite complex logic. They can perform their own render passes, like shadow maps,
/// 	with control over the whole render pipeline.
/// </remarks>
/// <seealso cref="Compositor"/>
public sealed class CompositionTechnique
{
	internal unsafe CompositionTechnique2* nativeTechnique;

	List<TextureDefinition> textureDefinitions;
	List<CompositionTargetPass> targetPasses;

	CompositionTargetPass outputTarget;

	//

	internal unsafe CompositionTechnique( CompositionTechnique2* technique )
	{
		nativeTechnique = technique;
	}

	internal unsafe void Dispose()
	{
		if( (IntPtr)nativeTechnique != IntPtr.Zero )
		{
			if( RendererWorld.Instance == null )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

			if( targetPasses != null )
			{
				foreach( CompositionTargetPass t in targetPasses )
					t.Dispose();
				targetPasses = null;
			}

			if( outputTarget != null )
			{
				outputTarget.Dispose();
				outputTarget = null;
			}
			nativeTechnique = null;
		}
		GC.SuppressFinalize( this );
	}

	/// <summary>
	/// Creates a new texture definition.
	/// </summary>
	/// <remarks>
	/// Textures used for render to texture are described in further detail in TextureDefinition.
	/// </remarks>
	/// <param name="name">The name of the new texture definition.</param>
	/// <returns>A pointer to a newly created texture definition.</returns>
	public unsafe TextureDefinition CreateTextureDefinition( string name )
	{
		List<TextureDefinition> l = this.TextureDefinitions;

		TextureDefinition def = new TextureDefinition( (CompositionTextureDefinitionNative*)CompositionTechnique2.createTextureDefinition( nativeTechnique, name ) );
		l.Add( def );

		return def;
	}

	/// <summary>
	/// Add a target operation to the composition technique.
	/// </summary>
	public unsafe CompositionTargetPass CreateTargetPass()
	{
		List<CompositionTargetPass> l = this.TargetPasses;

		CompositionTargetPass ret = new CompositionTargetPass( (CompositionTargetPassNative*)CompositionTechnique2.createTargetPass( nativeTechnique ) );
		l.Add( ret );

		return ret;
	}

	/// <summary>
	/// Returns the list of texture definitions for the target technique
	/// </summary>
	public unsafe List<TextureDefinition> TextureDefinitions
	{
		get
		{
			if( textureDefinitions == null )
			{
				int numTextures = CompositionTechnique2.getNumTextureDefinitions( nativeTechnique );
				textureDefinitions = new List<TextureDefinition>( numTextures );
				for( int n = 0; n < numTextures; n++ )
				{
					textureDefinitions.Add(
						new TextureDefinition( (CompositionTextureDefinitionNative*)CompositionTechnique2.getTextureDefinition( nativeTechnique, n ) ) );
				}
			}
			return textureDefinitions;
		}
	}

	/// <summary>
	/// Gets a texture definition by name.
	/// </summary>
	/// <param name="name">The name of the texture definition to retrieve.</param>
	/// <returns>
	/// The TextureDefinition requested. Will be null if no definition with the given name is found.
	/// </returns>
	public TextureDefinition GetTextureDefinition( string name )
	{
		foreach( TextureDefinition tex in TextureDefinitions )
		{
			if( tex.Name == name )
				return tex;
		}
		return null;
	}


	/// <summary>
	/// Get target passes
	/// </summary>
	public unsafe List<CompositionTargetPass> TargetPasses
	{
		get
		{
			if( targetPasses == null )
			{
				int numPasses = CompositionTechnique2.getNumTargetPasses( nativeTechnique );
				targetPasses = new List<CompositionTargetPass>( numPasses );
				for( int n = 0; n < numPasses; n++ )
				{
					targetPasses.Add(
						new CompositionTargetPass( (CompositionTargetPassNative*)CompositionTechnique2.getTargetPass( nativeTechnique, n ) ) );
				}
			}
			return targetPasses;
		}
	}

	/// <summary>
	/// Return the output target pass
	/// </summary>
	public unsafe CompositionTargetPass OutputTargetPass
	{
		get
		{
			if( outputTarget == null )
			{
				outputTarget = new CompositionTargetPass(
					(CompositionTargetPassNative*)CompositionTechnique2.getOutputTargetPass( nativeTechnique ) );
			}
			return outputTarget;
		}
	}


	public sealed class TextureDefinition
	{
		readonly unsafe CompositionTextureDefinitionNative* nativePtr;

		//

		internal unsafe TextureDefinition( CompositionTextureDefinitionNative* textureDefinition )
		{
			nativePtr = textureDefinition;
		}

		/// <summary>
		/// Gets the name of this texture.
		/// </summary>
		public unsafe string Name
		{
			get
			{
				return NativeBridge.ReadOutString( CompositionTextureDefinitionNative.getName( nativePtr ) );
			}
			set
			{
				CompositionTextureDefinitionNative.setName( nativePtr, value );
			}
		}

		/// <summary>
		/// Gets or sets the size of the texture.
		/// </summary>
		public unsafe Vec2i Size
		{
			//Gets the size of the texture.
			get
			{
				int w;
				int h;
				CompositionTextureDefinitionNative.getWidthAndHeight( nativePtr, out w, out h );
				return new Vec2i( w, h );
			}
			//Sets the size of the texture.
			set
			{
				CompositionTextureDefinitionNative.setWidthAndHeight( nativePtr, value.X, value.Y );
			}
		}

		/// <summary>
		/// Gets/Sets the list of pixel formats for the texture.
		/// </summary>
		public unsafe PixelFormat[] FormatList
		{
			get
			{
				int formatCount = CompositionTextureDefinitionNative.getFormatListCount( nativePtr );
				PixelFormat[] ret = new PixelFormat[ formatCount ];

				fixed( PixelFormat* formatList = ret )
				{
					CompositionTextureDefinitionNative.getFormatListData( nativePtr, formatList );
				}

				return ret;
			}
			set
			{
				fixed( PixelFormat* formatList = value )
				{
					CompositionTextureDefinitionNative.setFormatList( nativePtr, formatList, value.Length );
				}
			}
		}
	}
};
