using System;
using OgreInterop2;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Class defining the usage of a single texture unit in the rendering pipeline.
	/// </summary>
	public sealed class TextureUnitState
	{
		#region Constants

		/// <summary>
		/// Defines the type of the contents of a texture layer.
		/// </summary>
		public enum ContentTypes
		{
			/// <summary>The default, a regular layer from a texture</summary>
			Named = 0,
			/// <summary>A dynamically created shadow texture</summary>
			Shadow = 1,
			/// <summary>
			/// The output of a compositor
			/// </summary>
			Compositor = 2,
			Lightmap = 3,
			/// <summary>
			/// A texture from a MRT.
			/// </summary>
			AdditionalMRT = 4,
		};

		#endregion Constants

		Pass parent;
		unsafe TextureUnitStateApi* pointer;

		internal unsafe TextureUnitState( Pass parent, TextureUnitStateApi* pointer )
		{
			this.parent = parent;
			this.pointer = pointer;
		}

		/// <summary>
		/// Gets the Pass that owns this TextureUnitState.
		/// </summary>
		public Pass Parent
		{
			get { return parent; }
		}

		/// <summary>
		/// Gets the name of the currently set texture.
		/// </summary>
		public unsafe string TextureName
		{
			get { return NativeBridge.ReadOutString( TextureUnitStateApi.getTextureName( pointer ) ); }
		}

		/// <summary>
		/// Sets the name of the texture to use on this layer.
		/// </summary>
		/// <param name="name">The name of the texture.</param>
		/// <param name="type">The type of texture; either 1d, 2d or 3d or cube.</param>
		public unsafe void SetTextureName( string name, Texture.Type type )
		{
			TextureUnitStateApi.setTextureName( pointer, name, type, SceneManager.Instance.GetCurrentRenderPassPointer() == parent.nativePass );
		}
		public void SetTextureName( string name )
		{
			SetTextureName( name, Texture.Type.Type2D );
		}

		/// <summary>
		/// Sets the name of the cubic texture to use on this layer.
		/// </summary>
		/// <param name="name">Base name of the file, without the _fr or extension
		/// e.g. "skybox" rather than "skybox_fr.jpg".</param>
		/// <param name="forUVW">If true, this is a single 3D cubic texture (if supported).
		/// If false, this is a set of 6 2D textures making up the faces of the cube.</param>
		public unsafe void SetCubicTextureName( string name, bool forUVW )
		{
			TextureUnitStateApi.setCubicTextureName( pointer, name, forUVW, SceneManager.Instance.GetCurrentRenderPassPointer() == parent.nativePass );
		}

		/// <summary>
		/// Gets/Sets the number of mipmaps used on this texture layer.
		/// </summary>
		public unsafe int NumMipmaps
		{
			get
			{
				return TextureUnitStateApi.getNumMipmaps( pointer );
			}
			set
			{
				TextureUnitStateApi.setNumMipmaps( pointer, value );
			}
		}

		/// <summary>
		/// Gets/Sets whether or not this layer is a texture alpha modifier.
		/// </summary>
		public unsafe bool IsAlpha
		{
			get { return TextureUnitStateApi.getIsAlpha( pointer ); }
			set { TextureUnitStateApi.setIsAlpha( pointer, value ); }
		}

		/// <summary>
		/// Sets the texture addressing mode for this texture.
		/// </summary>
		public unsafe void SetTextureAddressingMode( TextureAddressingMode mode )
		{
			TextureUnitStateApi.setTextureAddressingMode( pointer, mode );
		}

		/// <summary>
		/// Gets/Sets the texture border colour to use when the texture addressing
		/// mode is set to TextureAddressingMode.Border.
		/// </summary>
		public unsafe ColorValue TextureBorderColor
		{
			get { return *(ColorValue*)TextureUnitStateApi.getTextureBorderColour( pointer ); }
			set { TextureUnitStateApi.setTextureBorderColour( pointer, ref value ); }
		}

		/// <summary>
		/// Enables projective texturing for this texture unit using the given frustum.
		/// </summary>
		/// <param name="projectionSettings">The frustum which defines the projection.</param>
		public unsafe void SetProjectiveTexturing( RenderFrustum projectionSettings )
		{
			TextureUnitStateApi.setProjectiveTexturing( pointer, true, projectionSettings.nativeFrustum );
		}

		/// <summary>
		/// Resets any projective texturing settings, and disables it.
		/// </summary>
		public unsafe void ResetProjectiveTexturing()
		{
			TextureUnitStateApi.setProjectiveTexturing( pointer, false, null );
		}

		/// <summary>
		/// Sets a colour operation for use on the color channel.
		/// </summary>
		public unsafe void SetColorOperation( LayerBlendOperation operation )
		{
			TextureUnitStateApi.setColourOperation( pointer, operation );
		}

		/// <summary>
		/// Sets a more complex colour operation on the color channel.
		/// </summary>
		/// <param name="operation">The operation to be applied.</param>
		/// <param name="source1">The source of the first colour.</param>
		/// <param name="source2">The source of the second colour.</param>
		/// <param name="argument1">The manually specified colour, which is used as a source dependent on the
		/// setting of source1.</param>
		/// <param name="argument2">The manually specified colour, which is used as a source dependent on the
		/// setting of source2.</param>
		/// <param name="manualBlend">The manual blending factor.</param>
		public unsafe void SetColorOperationEx( LayerBlendOperationEx operation, LayerBlendSource source1, LayerBlendSource source2, ColorValue argument1, ColorValue argument2, float manualBlend )
		{
			TextureUnitStateApi.setColourOperationEx( pointer, operation, source1, source2, ref argument1, ref argument2, manualBlend );
		}

		public unsafe void SetColorOpMultipassFallback( SceneBlendFactor sourceFactor, SceneBlendFactor destFactor )
		{
			TextureUnitStateApi.setColourOpMultipassFallback( pointer, sourceFactor, destFactor );
		}

		/// <summary>
		/// Sets the alpha operation of this texture unit.
		/// </summary>
		/// <param name="operation">The operation to be applied between the 2 alpha values.</param>
		/// <param name="source1">The source of the first alpha value.</param>
		/// <param name="source2">The source of the second alpha value.</param>
		/// <param name="argument1">The manually specified alpha value, which is used as a source dependent on the
		/// setting of source1.</param>
		/// <param name="argument2">The manually specified alpha value, which is used as a source dependent on the
		/// setting of source2.</param>
		/// <param name="manualBlend">The manual blending factor.</param>
		public unsafe void SetAlphaOperation( LayerBlendOperationEx operation, LayerBlendSource source1, LayerBlendSource source2, float argument1, float argument2, float manualBlend )
		{
			TextureUnitStateApi.setAlphaOperation( pointer, operation, source1, source2, argument1, argument2, manualBlend );
		}

		/// <summary>
		/// Sets the minifying, magnification and mip filters for this texture unit.
		/// </summary>
		/// <param name="minFilter">The filter used when a texture is reduced in size</param>
		/// <param name="magFilter">The filter used when a texture is magnified</param>
		/// <param name="mipFilter">The filter used between mipmap levels and at a fine scale</param>
		public unsafe void SetTextureFiltering( FilterOptions minFilter, FilterOptions magFilter, FilterOptions mipFilter )
		{
			TextureUnitStateApi.setTextureFiltering( pointer, minFilter, magFilter, mipFilter );
		}

		/// <summary>
		/// Get/Set the index of the texture coordinate set to use for this texture layer
		/// </summary>
		public unsafe int TextureCoordinatesSet
		{
			get { return TextureUnitStateApi.getTextureCoordSet( pointer ); }
			set { TextureUnitStateApi.setTextureCoordSet( pointer, value ); }
		}

		/// <summary>
		/// Gets/Sets the alias by which this texture unit may be referenced.
		/// </summary>
		public unsafe string TextureNameAlias
		{
			get { return NativeBridge.ReadOutString( TextureUnitStateApi.getTextureNameAlias( pointer ) ); }
			set { TextureUnitStateApi.setTextureNameAlias( pointer, value ); }
		}

		/// <summary>
		/// Sets a scrolling effect to a texture layer.
		/// </summary>
		/// <param name="speed">Scroll speed along the x and y axes.</param>
		public unsafe void SetScrollAnimation( Vec2 speed )
		{
			TextureUnitStateApi.setScrollAnimation( pointer, ref speed );
		}

		/// <summary>
		/// Sets a rotation effect to a texture layer.
		/// </summary>
		/// <param name="speed">Number of full counter-clockwise rotations per second.</param>
		public unsafe void SetRotateAnimation( float speed )
		{
			TextureUnitStateApi.setRotateAnimation( pointer, speed );
		}

		/// <summary>
		/// Gets/Sets the absolute 2D scroll offset of the texture.
		/// </summary>
		public unsafe Vec2 TextureScroll
		{
			get
			{
				Vec2 offset;
				TextureUnitStateApi.getTextureScroll( pointer, out offset );
				return offset;
			}
			set
			{
				TextureUnitStateApi.setTextureScroll( pointer, ref value );
			}
		}

		/// <summary>
		/// Gets/Sets an absolute rotation to texture layer
		/// </summary>
		public unsafe Radian TextureRotate
		{
			get { return new Radian( TextureUnitStateApi.getTextureRotate( pointer ) ); }
			set { TextureUnitStateApi.setTextureRotate( pointer, (float)value ); }
		}

		/// <summary>
		/// Gets/Sets the absolute 2D scale of the texture.
		/// </summary>
		public unsafe Vec2 TextureScale
		{
			get
			{
				Vec2 scale;
				TextureUnitStateApi.getTextureScale( pointer, out scale );
				return scale;
			}
			set
			{
				TextureUnitStateApi.setTextureScale( pointer, ref value );
			}
		}

		/// <summary>
		/// Gets/Sets the type of content in this texture layer.
		/// </summary>
		public unsafe ContentTypes ContentType
		{
			get { return TextureUnitStateApi.getContentType( pointer ); }
			set { TextureUnitStateApi.setContentType( pointer, value ); }
		}

		/// <summary>
		/// Gets/Sets whether to use fetch 4
		/// </summary>
		public unsafe bool Fetch4
		{
			get { return TextureUnitStateApi.getFetch4( pointer ); }
			set { TextureUnitStateApi.setFetch4( pointer, value ); }
		}

		/// <summary>
		/// Gets/Sets the additional MRT index.
		/// </summary>
		public unsafe int AdditionalMRTIndex
		{
			get { return TextureUnitStateApi.getAdditionalMRTIndex( pointer ); }
			set { TextureUnitStateApi.setAdditionalMRTIndex( pointer, value ); }
		}
	}
}
