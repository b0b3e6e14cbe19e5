/*
 * Wraps one native texture unit of a material pass. Every property and method forwards straight to
 * the native object, and nothing is cached on the C# side, so each getter reads the current native
 * value. The owning Pass is kept only to answer Parent and to supply its isEditor flag when a
 * texture name is set.
 */
#region Using directives
using System;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.UISystem;
#endregion

namespace Engine.Renderer
{
	public sealed class TextureUnitState
    {
		Pass parent;
		/// <summary>
		/// This class never frees the pointer, and the wrapper is usable only while that native
		/// unit exists.
		/// </summary>
		unsafe RenderSystemNative.TextureUnitState* nativeObject;

		//

		internal unsafe TextureUnitState( Pass parent, RenderSystemNative.TextureUnitState* nativeObject )
		{
			this.parent = parent;
			this.nativeObject = nativeObject;
		}

		public Pass Parent
		{
			get { return parent; }
		}

		public unsafe string TextureName
		{
			get
			{
				// The native getter returns a UTF-8 string pointer, which is converted to a new
				// managed string on every read.
				return StringUtility.Utf8PtrToString( RenderSystemNative.TextureUnitState.getTextureName( nativeObject ) );
			}
		}

		public unsafe void SetTextureName( string name, Texture.Type type )
		{
			// The last argument is true only when the current scene manager's editor state equals
			// the parent pass's isEditor flag. For example, a non-editor scene with a non-editor
			// pass gives true, and an editor scene with a non-editor pass gives false.
			RenderSystemNative.TextureUnitState.setTextureName( nativeObject, name, type, SceneManager.Instance.IsCurrentSceneManagerEditor() == Parent.isEditor );
		}

		public void SetTextureName( string name )
		{
			// Defaults to a 2D texture.
			SetTextureName( name, Texture.Type.Type2D );
		}

		public unsafe void SetCubicTextureName( string name, bool forUVW )
		{
			// Passes forUVW together with the same editor-match flag as SetTextureName.
			RenderSystemNative.TextureUnitState.setCubicTextureName( nativeObject, name, forUVW, SceneManager.Instance.IsCurrentSceneManagerEditor() == Parent.isEditor );
		}

		public unsafe int NumMipmaps
		{
			get { return RenderSystemNative.TextureUnitState.getNumMipmaps( nativeObject ); }
			set { RenderSystemNative.TextureUnitState.setNumMipmaps( nativeObject, value ); }
		}

		public unsafe bool IsAlpha
		{
			get { return RenderSystemNative.TextureUnitState.getIsAlpha( nativeObject ); }
			set { RenderSystemNative.TextureUnitState.setIsAlpha( nativeObject, value ); }
		}

		public unsafe void SetTextureAddressingMode( TextureAddressingMode mode )
		{
			RenderSystemNative.TextureUnitState.setTextureAddressingMode( nativeObject, mode );
		}

		public unsafe ColorValue TextureBorderColor
		{
			// Reads the colour by reinterpreting the returned native pointer as a ColorValue and
			// copying it, so ColorValue must match the native colour layout.
			get { return *( ColorValue* )RenderSystemNative.TextureUnitState.getTextureBorderColour( nativeObject ); }
			set { RenderSystemNative.TextureUnitState.setTextureBorderColour( nativeObject, ref value ); }
		}

		public unsafe void SetProjectiveTexturing( RenderFrustum projectionSettings )
		{
			// Turns projection on with the frustum's native object. ResetProjectiveTexturing is
			// the counterpart and passes false with a null frustum.
			RenderSystemNative.TextureUnitState.setProjectiveTexturing( nativeObject, true, projectionSettings.nativeObject );
		}

		public unsafe void ResetProjectiveTexturing()
		{
			RenderSystemNative.TextureUnitState.setProjectiveTexturing( nativeObject, false, null );
		}

		public unsafe void SetColorOperation( LayerBlendOperation operation )
		{
			RenderSystemNative.TextureUnitState.setColourOperation( nativeObject, operation );
		}

		public unsafe void SetColorOperationEx( LayerBlendOperationEx operation, LayerBlendSource source1, LayerBlendSource source2, ColorValue argument1, ColorValue argument2, float manualBlend )
		{
			RenderSystemNative.TextureUnitState.setColourOperationEx( nativeObject, operation, source1, source2, ref argument1, ref argument2, manualBlend );
		}

		public unsafe void SetAlphaOperation( LayerBlendOperationEx operation, LayerBlendSource source1, LayerBlendSource source2, float argument1, float argument2, float manualBlend )
		{
			// The alpha arguments are plain floats, where the colour version takes ColorValue.
			RenderSystemNative.TextureUnitState.setAlphaOperation( nativeObject, operation, source1, source2, argument1, argument2, manualBlend );
		}

		public unsafe void SetColorOpMultipassFallback( SceneBlendFactor sourceFactor, SceneBlendFactor destFactor )
		{
			RenderSystemNative.TextureUnitState.setColourOpMultipassFallback( nativeObject, sourceFactor, destFactor );
		}

		public unsafe void SetTextureFiltering( FilterOptions minFilter, FilterOptions magFilter, FilterOptions mipFilter )
		{
			RenderSystemNative.TextureUnitState.setTextureFiltering( nativeObject, minFilter, magFilter, mipFilter );
		}

		public unsafe int TextureCoordinatesSet
		{
			get { return RenderSystemNative.TextureUnitState.getTextureCoordSet( nativeObject ); }
			set { RenderSystemNative.TextureUnitState.setTextureCoordSet( nativeObject, value ); }
		}

		public unsafe string TextureNameAlias
		{
			get
			{
				return StringUtility.Utf8PtrToString( RenderSystemNative.TextureUnitState.getTextureNameAlias( nativeObject ) );
			}
			set
			{
				RenderSystemNative.TextureUnitState.setTextureNameAlias( nativeObject, value );
			}
		}

		public unsafe void SetScrollAnimation( Vec2 speed )
		{
			RenderSystemNative.TextureUnitState.setScrollAnimation( nativeObject, ref speed );
		}

		public unsafe void SetRotateAnimation( float speed )
		{
			RenderSystemNative.TextureUnitState.setRotateAnimation( nativeObject, speed );
		}

		public unsafe Vec2 TextureScroll
		{
			get
			{
				Vec2 result;
				// Vec2 values come back through an out parameter, not through a returned pointer
				// as in TextureBorderColor.
				RenderSystemNative.TextureUnitState.getTextureScroll( nativeObject, out result );
				return result;
			}
			set { RenderSystemNative.TextureUnitState.setTextureScroll( nativeObject, ref value ); }
		}

		public unsafe Radian TextureRotate
		{
			// The native rotation arrives as a float and is wrapped in a new Radian.
			get { return new Radian( RenderSystemNative.TextureUnitState.getTextureRotate( nativeObject ) ); }
			set { RenderSystemNative.TextureUnitState.setTextureRotate( nativeObject, value ); }
		}

		public unsafe Vec2 TextureScale
		{
			get
			{
				Vec2 result;
				RenderSystemNative.TextureUnitState.getTextureScale( nativeObject, out result );
				return result;
			}
			set { RenderSystemNative.TextureUnitState.setTextureScale( nativeObject, ref value ); }
		}

		public unsafe ContentTypes ContentType
		{
			get { return RenderSystemNative.TextureUnitState.getContentType( nativeObject ); }
			set { RenderSystemNative.TextureUnitState.setContentType( nativeObject, value ); }
		}

		/// <summary>
		/// These values reach native code as their underlying numbers, Named 0 through
		/// AdditionalMRT 4, so their order must stay in step with the native side.
		/// </summary>
		public enum ContentTypes
		{
			Named,
			Shadow,
			Compositor,
			Lightmap,
			AdditionalMRT,
		}

		public unsafe bool Fetch4
		{
			get { return RenderSystemNative.TextureUnitState.getFetch4( nativeObject ); }
			set { RenderSystemNative.TextureUnitState.setFetch4( nativeObject, value ); }
		}

		public unsafe int AdditionalMRTIndex
		{
			get { return RenderSystemNative.TextureUnitState.getAdditionalMRTIndex( nativeObject ); }
			set { RenderSystemNative.TextureUnitState.setAdditionalMRTIndex( nativeObject, value ); }
		}

		public unsafe BindingTypes BindingType
		{
			get { return RenderSystemNative.TextureUnitState.getBindingType( nativeObject ); }
			set { RenderSystemNative.TextureUnitState.setBindingType( nativeObject, value ); }
		}

		/// <summary>
		/// Same rule as ContentTypes: Fragment goes to native code as 0 and Vertex as 1.
		/// </summary>
		public enum BindingTypes
		{
			Fragment,
			Vertex,
		}
	}
}
