/*
 * Builds immediate-mode GUI geometry (quads, text, lines, triangles and filled ellipses) for
 * either a screen viewport or a 3D scene node, and submits it for drawing each frame. Each Add
 * call turns its arguments into a key. It reuses a matching item left in that kind's cache from
 * the previous frame, or else fills a renderable taken from a pool, and then appends the item to
 * drawListItems. FlushItems later moves the draw list into the caches and returns unused
 * renderables to pools keyed by shader file, texture count and buffer size. Push/Pop stacks for
 * clipping, blending, shader mode and behind-scene state must be balanced before flushing or
 * rendering. Screen items are drawn directly from the overlay queue listener, or are queued
 * through _AddToRenderQueue when they sit behind the scene or post effects apply.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

using Engine.MathEx;
using Engine.Utils;
using OgreInterop2;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Allows to use several ordered IMGUI renderings.
	/// </summary>
	[LogicSystemBrowsable( true )]
	public sealed unsafe partial class GuiRenderer : IDisposable
	{
		/// <summary>
		/// Set by the constructors: true for the viewport constructor, false for the scene node
		/// one. Screen-only edge widening, pixel snapping, queue choice and the overlay listener
		/// all depend on it through IsScreen.
		/// </summary>
		internal bool IsScreenRenderer;
		/// <summary>
		/// Viewport that screen rendering targets. RenderImplementation draws only when the scene
		/// manager's current viewport is this one, and AddText reads its pixel size for glyph
		/// snapping.
		/// </summary>
		Viewport viewportForScreenGuiRenderer;
		SceneNode sceneNodeFor3dInGameGuiRenderer;

		/// <summary>
		/// Copied into every item key, so changing it through AspectRatio makes each cached item
		/// miss on its next Add call. InverseAspectRatio is only refreshed for a nonzero ratio.
		/// </summary>
		float aspectRatio = 1;
		internal float InverseAspectRatio = 1;

		/// <summary>
		/// Default shader source for every renderable unless a custom shader mode is pushed; the
		/// file name is also part of pool group matching and of every key.
		/// </summary>
		const string guiRenderingShaderFileName = "Materials\\Common\\GuiRendering.cg_hlsl";

		Font defaultFont;
		/// <summary>
		/// Registered with the scene manager only for screen renderers; it calls
		/// RenderImplementation when the overlay queue group starts.
		/// </summary>
		GuiRendererRenderQueueListener renderQueueListener;
		bool applyPostEffectsToScreenRenderer;

		/// <summary>
		/// Native block allocated in each constructor and freed in Dispose. Every renderable built
		/// by CreateRenderableItem receives this pointer, and for the 3D case it carries the scene
		/// node's native handle.
		/// </summary>
		GuiItemRenderable.GuiRendererData* rendererData;

		/// <summary>
		/// Current values mirrored from the tops of their stacks. The Add methods read them when
		/// building keys and when preparing items for this frame.
		/// </summary>
		bool renderBehindScene;
		BlendingTypes blendingType;
		CustomShaderModeItem customShaderModeItem;

		bool disposed;

		/// <summary>
		/// Optional scaling applied to final clip-space X and Y by the vertex fill helpers; both
		/// fields are stored in every key, so toggling them invalidates cached items.
		/// </summary>
		bool outGeometryScalingEnabled;
		Vec2 outGeometryScaling;

		/// <summary>
		/// Pushing copies the new top into the matching field. Popping restores the new top, or the
		/// default when empty: false, AlphaBlend or no custom shader.
		/// </summary>
		Stack<bool> renderBehindSceneStack = new Stack<bool>();
		Stack<BlendingTypes> blendingTypes = new Stack<BlendingTypes>();
		Stack<CustomShaderModeItem> customShaderModesStack = new Stack<CustomShaderModeItem>();
		/// <summary>
		/// Entries are stored already intersected with their parent, so the top is always the
		/// effective clip rectangle.
		/// </summary>
		Stack<Rect> clipRectanglesStack = new Stack<Rect>();

		/// <summary>
		/// Scratch lists used by AddTriangles for its four clipping passes; they are cleared before
		/// and after use, so they hold no geometry between calls.
		/// </summary>
		List<TriangleVertex> triangleClipTempTriangles1 = new List<TriangleVertex>();
		List<TriangleVertex> triangleClipTempTriangles2 = new List<TriangleVertex>();

		//cached items
		Dictionary<QuadItemKey, Item> quadItems = new Dictionary<QuadItemKey, Item>( new QuadItemKeyComparer() );
		/// <summary>
		/// Together with quadItems, these caches hold the items drawn in the previous frame, keyed
		/// by everything that shapes their geometry or material. An Add call that finds an equal
		/// key removes it and reuses its filled vertex buffers instead of rebuilding them.
		/// </summary>
		Dictionary<TextItemKey, Item> textItems = new Dictionary<TextItemKey, Item>( new TextItemKeyComparer() );
		Dictionary<LineItemKey, Item> linesItems = new Dictionary<LineItemKey, Item>( new LineItemKeyComparer() );
		Dictionary<TrianglesItemKey, Item> trianglesItems = new Dictionary<TrianglesItemKey, Item>( new TrianglesItemKeyComparer() );
		/// <summary>
		/// Items submitted this frame, in call order; both render paths walk it in this order, and
		/// FlushItems empties it into the caches.
		/// </summary>
		List<Item> drawListItems = new List<Item>();

		/// <summary>
		/// Pool of released renderables grouped by shader file, texture count and vertex buffer
		/// capacity, since a renderable can only be reused by a request with the same three values.
		/// </summary>
		List<FreeRenderableItemGroup> freeRenderableItems = new List<FreeRenderableItemGroup>();

		/// <summary>
		/// When false, Add methods skip cache lookups, GetFreeRenderableItem always creates a new
		/// renderable, and ReleaseRenderableItem destroys instead of pooling.
		/// </summary>
		bool enableCache = true;

		/// <summary>
		/// State captured by PushCustomShaderMode: the shader file, extra texture bindings for
		/// units 1 and up, and GPU parameters applied in PreareItemRenderableObjectsForRender.
		/// </summary>
		class CustomShaderModeItem
		{
			public string sourceFileName;
			public CustomShaderModeTexture[] additionalTextures;
			public CustomShaderModeParameter[] parameters;
		}

		/// <summary>
		/// Named four-component value that PreareItemRenderableObjectsForRender passes to
		/// SetGpuParameter on each renderable it prepares.
		/// </summary>
		public struct CustomShaderModeParameter
		{
			string name;
			Vec4 value;

			public CustomShaderModeParameter( string name, Vec4 value )
			{
				this.name = name;
				this.value = value;
			}

			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			public Vec4 Value
			{
				get { return value; }
				set { this.value = value; }
			}
		}

		/// <summary>
		/// Extra texture bound to a unit after unit 0 by InitRenderableItem; its name and clamp
		/// flag are also compared in cache keys.
		/// </summary>
		public struct CustomShaderModeTexture
		{
			string textureName;
			bool clamp;

			public CustomShaderModeTexture( string textureName, bool clamp )
			{
				this.textureName = textureName;
				this.clamp = clamp;
			}

			public string TextureName
			{
				get { return textureName; }
				set { textureName = value; }
			}

			public bool Clamp
			{
				get { return clamp; }
				set { clamp = value; }
			}
		}

		/// <summary>
		/// Input vertex for AddTriangles. Its position is in the renderer's 0..1 space with Y
		/// pointing down, and its float color is converted to packed form when the buffer is
		/// filled.
		/// </summary>
		public struct TriangleVertex
		{
			Vec2 position;
			ColorValue color;
			Vec2 texCoord;

			public TriangleVertex( Vec2 position, ColorValue color, Vec2 texCoord )
			{
				this.position = position;
				this.color = color;
				this.texCoord = texCoord;
			}

			/// <summary>
			/// Texture coordinate is zero, for untextured triangles.
			/// </summary>
			public TriangleVertex( Vec2 position, ColorValue color )
			{
				this.position = position;
				this.color = color;
				this.texCoord = Vec2.Zero;
			}

			public Vec2 Position
			{
				get { return position; }
				set { position = value; }
			}

			public ColorValue Color
			{
				get { return color; }
				set { color = value; }
			}

			public Vec2 TexCoord
			{
				get { return texCoord; }
				set { texCoord = value; }
			}
		}

		/// <summary>
		/// AlphaBlend uses source alpha and one minus source alpha; AlphaAdd adds
		/// source-alpha-weighted color onto the destination unchanged.
		/// </summary>
		public enum BlendingTypes
		{
			AlphaBlend,
			AlphaAdd,
		}

		/// <summary>
		/// Adds an axis-aligned rectangle in 0..1 space with Left/Top at the upper-left. Nothing is
		/// added while the device is lost, when the quad misses the clip rectangle, or, with no
		/// clip, when it lies wholly off screen. Otherwise it is widened at screen edges, then
		/// taken from the cache or built as six vertices.
		/// </summary>
		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture, ColorValue color, bool clamp )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			Rect clipRectangle;
			GetClipRectangle( out clipRectangle );

			//correct rectangle for screen renderer
			if( IsScreen && !RendererWorld.Instance.renderingForScreenShot && !clipRectangle.IsCleared() )
			{
				// For on-screen rendering, a clip edge lying exactly on the screen border is
				// pushed 0.05 outward, so geometry widened past the border below is not clipped
				// back to it. Screenshot rendering keeps exact edges.
				if( clipRectangle.Left == 0 )
					clipRectangle.Left = -0.05f;
				if( clipRectangle.Right == 1 )
					clipRectangle.Right = 1.05f;
				if( clipRectangle.Top == 0 )
					clipRectangle.Top = -0.05f;
				if( clipRectangle.Bottom == 1 )
					clipRectangle.Bottom = 1.05f;
			}

			//check rectangle
			if( !clipRectangle.IsCleared() )
			{
				// With a clip rectangle the test is against it; without one, screen quads entirely
				// outside 0..1 are skipped instead.
				if( !clipRectangle.IsIntersectsRect( ref rectangle ) )
					return;
			}
			else if( IsScreen && !RendererWorld.Instance.renderingForScreenShot )
			{
				if( rectangle.Right < 0 || rectangle.Bottom < 0 || rectangle.Left > 1 || rectangle.Top > 1 )
					return;
			}

			//correct rectangle and textureCoordRectangle for screen renderer
			Rect correctedRectangle = rectangle;
			// Screen quads touching a screen edge exactly are widened to -0.02 or 1.02, and their
			// texture coordinates are extended along the same linear mapping. For a quad 0..0.5
			// with texture 0..1, texCoordMul is 2 and texCoordBase 0, so the new left edge -0.02
			// gets texture coordinate -0.04.
			Rect correctedTextureCoordRectangle = textureCoordRectangle;
			if( IsScreen && !RendererWorld.Instance.renderingForScreenShot )
			{
				Rect cRect;
				// Without a clip rectangle, the full screen 0..1 decides whether an edge may be
				// widened.
				if( clipRectangle.IsCleared() )
					cRect = new Rect( 0, 0, 1, 1 );
				else
					cRect = clipRectangle;

				// Zero-width quads are left alone, which also keeps the width division below from
				// dividing by zero.
				if( rectangle.Size.X != 0 )
				{
					// An edge is widened only when the quad touches it exactly and the clip does
					// not cut inside that edge.
					bool left = rectangle.Left == 0 && cRect.Left <= 0;
					bool right = rectangle.Right == 1 && cRect.Right >= 1;
					if( left || right )
					{
						if( left )
							correctedRectangle.Left = -0.02f;
						if( right )
							correctedRectangle.Right = 1.02f;

						if( texture != null )
						{
							float texCoordMul = ( textureCoordRectangle.Right - textureCoordRectangle.Left ) / ( rectangle.Right - rectangle.Left );
							float texCoordBase = textureCoordRectangle.Left - texCoordMul * rectangle.Left;

							if( left )
								correctedTextureCoordRectangle.Left = texCoordMul * correctedRectangle.Left + texCoordBase;
							if( right )
								correctedTextureCoordRectangle.Right = texCoordMul * correctedRectangle.Right + texCoordBase;
						}
					}
				}
				// Same widening for the top and bottom edges, guarded against zero height.
				if( rectangle.Size.Y != 0 )
				{
					bool top = rectangle.Top == 0 && cRect.Top <= 0;
					bool bottom = rectangle.Bottom == 1 && cRect.Bottom >= 1;
					if( top || bottom )
					{
						if( top )
							correctedRectangle.Top = -0.02f;
						if( bottom )
							correctedRectangle.Bottom = 1.02f;

						if( texture != null )
						{
							float texCoordMul = ( textureCoordRectangle.Bottom - textureCoordRectangle.Top ) / ( rectangle.Bottom - rectangle.Top );
							float texCoordBase = textureCoordRectangle.Top - texCoordMul * rectangle.Top;

							if( top )
								correctedTextureCoordRectangle.Top = texCoordMul * correctedRectangle.Top + texCoordBase;
							if( bottom )
								correctedTextureCoordRectangle.Bottom = texCoordMul * correctedRectangle.Bottom + texCoordBase;
						}
					}
				}
			}

			//convert color
			uint packedColor = RenderSystem.Instance.ConvertColorValue( ref color );

			//add new renderable
			string sourceFileName = guiRenderingShaderFileName;
			// Unit 0 always holds the quad's texture, and a custom shader mode adds one unit per
			// additional texture. The shader file and this count select both the pool group and
			// the material layout.
			int textureCount = 1;
			if( customShaderModeItem != null )
			{
				sourceFileName = customShaderModeItem.sourceFileName;
				if( customShaderModeItem.additionalTextures != null )
					textureCount += customShaderModeItem.additionalTextures.Length;
			}
			Item item = null;
			// The key gathers every input that changes the generated vertices or the material,
			// including the shared state compared by IsEqualGeneral. Blending and shader
			// parameters are not in it because PreareItemRenderableObjectsForRender reapplies them
			// to cached items too.
			QuadItemKey key = new QuadItemKey();
			key.rectangle = correctedRectangle;
			key.textureCoordRectangle = correctedTextureCoordRectangle;
			key.texture = texture;
			key.color = packedColor;
			key.clamp = clamp;
			key.clipRectangle = clipRectangle;
			key.sourceFileName = sourceFileName;
			key.textureCount = textureCount;
			if( customShaderModeItem != null )
				key.customShaderModeTextures = customShaderModeItem.additionalTextures;
			key.aspectRatio = aspectRatio;
			key.outGeometryScalingEnabled = outGeometryScalingEnabled;
			key.outGeometryScaling = outGeometryScaling;
			// Must run after every field is set, because the comparers return the stored hash
			// rather than computing it.
			key.CalculateHashCode();
			if( enableCache )
			{
				// A hit is taken out of the cache, so a second identical call in the same frame
				// cannot get the same item and builds its own.
				if( quadItems.TryGetValue( key, out item ) )
				{
					if( !quadItems.Remove( key ) )
						Log.Fatal( "GuiRenderer: AddQuad: Internal error." );
				}
			}
			// Two triangles of three vertices each.
			int vertexCount = 6;
			if( item == null )
			{
				//create renderable
				RenderableItem renderableItem = GetFreeRenderableItem( sourceFileName, textureCount, vertexCount );
				InitRenderableItem( renderableItem, RenderOperationType.TriangleList, texture, clamp );

				//setup
				Rect cr = correctedRectangle;

				//clip rectangle
				Rect outRect = new Rect();

				// When the clip rectangle cuts the quad, the geometry is intersected with it and
				// the texture coordinates are cut by the same fractions. For a quad spanning X
				// 0.2..0.6 clipped to 0.3..0.6, t1.X is 0.25 and t2.X is 1, so texture X 0..1
				// becomes 0.25..1.
				Rect cr2 = cr;
				if( !clipRectangle.IsCleared() && !clipRectangle.IsContainsRect( cr2 ) )
				{
					Vec2 topLeft = cr2.LeftTop;
					Vec2 rectSize = cr2.Size;
					cr2 = cr2.Intersect( clipRectangle );

					// A zero-size rectangle would divide by zero here; untextured quads leave
					// outRect empty, since the fill helper writes zero texture coordinates when
					// texture is null.
					if( texture != null && rectSize != new Vec2( 0, 0 ) )
					{
						Vec2 rectSizeInv = new Vec2( 1, 1 ) / rectSize;
						Vec2 t1 = ( cr2.LeftTop - topLeft ) * rectSizeInv;
						Vec2 t2 = ( cr2.RightBottom - topLeft ) * rectSizeInv;

						outRect.Left = correctedTextureCoordRectangle.Left + t1.X * correctedTextureCoordRectangle.Size.X;
						outRect.Right = correctedTextureCoordRectangle.Left + t2.X * correctedTextureCoordRectangle.Size.X;
						outRect.Top = correctedTextureCoordRectangle.Top + t1.Y * correctedTextureCoordRectangle.Size.Y;
						outRect.Bottom = correctedTextureCoordRectangle.Top + t2.Y * correctedTextureCoordRectangle.Size.Y;
					}
				}
				else
				{
					if( texture != null )
						outRect = correctedTextureCoordRectangle;
				}

				//setup vertices
				Rect outRectOffseted = new Rect( cr2.Minimum.X * 2 - 1, ( cr2.Minimum.Y * 2 - 1 ) * -1, cr2.Maximum.X * 2 - 1, ( cr2.Maximum.Y * 2 - 1 ) * -1 );

				// The rectangle just built maps 0..1 with Y down to clip space with Y up, using
				// x*2-1 and -(y*2-1); (0.25, 0.25) becomes (-0.5, 0.5).
				VertexData vertexDataInstance = renderableItem.vertexData;

				// The buffer is locked with Discard and all six vertices are rewritten before
				// unlocking; VertexCount is set afterwards.
				IntPtr ptr = vertexDataInstance.VertexBufferBinding.GetBuffer( 0 ).Lock( HardwareBuffer.LockOptions.Discard, 0, vertexCount * (int)sizeof( BufferVertex ) );
				{
					BufferVertex* v = (BufferVertex*)ptr;
					SetupQuadVertexBufferFillData( v, ref outRectOffseted, ref outRect, texture, packedColor );
				}
				vertexDataInstance.VertexBufferBinding.GetBuffer( 0 ).Unlock();
				vertexDataInstance.VertexCount = vertexCount;

				//create item
				item = new Item();
				item.itemKey = key;
				{
					item.renderableItems = new RenderableItem[] { renderableItem };
				}
			}

			// Blending, shader parameters and the behind-scene flag are refreshed for new and
			// cached items alike before the item joins this frame's draw order.
			PreareItemRenderableObjectsForRender( item );
			drawListItems.Add( item );
		}

		/// <summary>
		/// Same as the full overload with clamped texture addressing.
		/// </summary>
		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture, ColorValue color )
		{
			AddQuad( rectangle, textureCoordRectangle, texture, color, true );
		}

		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture )
		{
			AddQuad( rectangle, textureCoordRectangle, texture, new ColorValue( 1, 1, 1, 1 ), true );
		}

		/// <summary>
		/// Untextured filled rectangle: the null texture makes InitRenderableItem bind the white
		/// texture to unit 0 with wrap addressing.
		/// </summary>
		public void AddQuad( Rect rectangle, ColorValue color )
		{
			AddQuad( rectangle, new Rect( 0, 0, 0, 0 ), null, color, false );
		}

		/// <summary>
		/// Copies vertexCount prepared vertices from a CPU buffer into the renderable's vertex
		/// buffer. The count may be below the buffer's capacity, and VertexCount is set to the
		/// copied count.
		/// </summary>
		void UpdateQuadVertexBufferData( RenderableItem renderableItem, BufferVertex* v, int vertexCount )
		{
			VertexData vertexDataInstance = renderableItem.vertexData;
			IntPtr ptr = vertexDataInstance.VertexBufferBinding.GetBuffer( 0 ).Lock( HardwareBuffer.LockOptions.Discard, 0, vertexCount * (int)sizeof( BufferVertex ) );
			NativeUtils.CopyMemory( ptr, (IntPtr)v, vertexCount * (int)sizeof( BufferVertex ) );
			vertexDataInstance.VertexBufferBinding.GetBuffer( 0 ).Unlock();
			vertexDataInstance.VertexCount = vertexCount;
		}

		/// <summary>
		/// One plus the number of newline characters: "a\nb" gives 2, and a trailing newline adds
		/// an empty line.
		/// </summary>
		static int CalculateLineCount( string text )
		{
			int result = 1;

			foreach( char c in text )
			{
				if( c == '\n' )
					result++;
			}

			return result;
		}

		/// <summary>
		/// Adds text anchored at position, shifted horizontally by the whole text's measured length
		/// and vertically by font height times line count. A missing or disposed font falls back to
		/// the default font. Nothing is added when neither font is usable, the text is null or
		/// empty, or the device is lost. Glyphs are grouped into renderables per font texture.
		/// </summary>
		public void AddText( Font font, string text, Vec2 position, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, ColorValue color )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return;
			if( string.IsNullOrEmpty( text ) )
				return;

			//viewport size in pixels for screen renderer
			Vec2 viewportSize = Vec2.Zero;
			// Pixel size is only read for the screen renderer. Otherwise viewportSize stays zero
			// and its inverse stays (1, 1), and the snapping below only runs for screen renderers.
			if( viewportForScreenGuiRenderer != null )
				viewportSize = viewportForScreenGuiRenderer.DimensionsInPixels.Size.ToVec2();
			Vec2 viewportSizeInv = new Vec2( 1, 1 );
			if( viewportSize.X != 0 && viewportSize.Y != 0 )
				viewportSizeInv = new Vec2( 1, 1 ) / viewportSize;

			Rect clipRectangle;
			GetClipRectangle( out clipRectangle );

			//correct rectangle for screen renderer
			if( IsScreen && !RendererWorld.Instance.renderingForScreenShot && !clipRectangle.IsCleared() )
			{
				if( clipRectangle.Left == 0 )
					clipRectangle.Left = -0.05f;
				if( clipRectangle.Right == 1 )
					clipRectangle.Right = 1.05f;
				if( clipRectangle.Top == 0 )
					clipRectangle.Top = -0.05f;
				if( clipRectangle.Bottom == 1 )
					clipRectangle.Bottom = 1.05f;
			}

			Font actualFont = font;
			if( actualFont == null || actualFont.IsDisposed() )
				actualFont = defaultFont;
			if( actualFont == null || actualFont.IsDisposed() )
				return;

			//alignment
			Vec2 startPosition = position;
			if( horizontalAlign == HorizontalAlign.Center )
				startPosition.X -= actualFont.GetTextLength( this, text ) * .5f;
			else if( horizontalAlign == HorizontalAlign.Right )
				startPosition.X -= actualFont.GetTextLength( this, text );
			// Center shifts up by half the block height: for font height 0.025 and two lines, by
			// 0.025.
			if( verticalAlign == VerticalAlign.Center )
				startPosition.Y -= actualFont.Height * .5f * CalculateLineCount( text );
			else if( verticalAlign == VerticalAlign.Bottom )
				startPosition.Y -= actualFont.Height * CalculateLineCount( text );

			//convert color
			uint packedColor = RenderSystem.Instance.ConvertColorValue( ref color );

			string sourceFileName = guiRenderingShaderFileName;
			int textureCount = 1;
			if( customShaderModeItem != null )
			{
				sourceFileName = customShaderModeItem.sourceFileName;
				if( customShaderModeItem.additionalTextures != null )
					textureCount += customShaderModeItem.additionalTextures.Length;
			}
			Item item = null;
			// The key stores the resolved font and the already aligned start position, so
			// differently aligned calls match only when the resulting placement is identical.
			TextItemKey key = new TextItemKey();
			key.font = actualFont;
			key.text = text;
			key.startPosition = startPosition;
			key.color = packedColor;
			key.clipRectangle = clipRectangle;
			key.sourceFileName = sourceFileName;
			key.textureCount = textureCount;
			if( customShaderModeItem != null )
				key.customShaderModeTextures = customShaderModeItem.additionalTextures;
			key.aspectRatio = aspectRatio;
			key.outGeometryScalingEnabled = outGeometryScalingEnabled;
			key.outGeometryScaling = outGeometryScaling;
			key.CalculateHashCode();
			if( enableCache )
			{
				if( textItems.TryGetValue( key, out item ) )
				{
					if( !textItems.Remove( key ) )
						Log.Fatal( "GuiRenderer: AddText: Internal error." );
				}
			}
			if( item == null )
			{
				//one run of renderables for each font texture, up to 50 characters in a renderable
				const int bufferVertexCount = 300;
				List<RenderableItem> renderableItems = new List<RenderableItem>();

				Texture[] textures = actualFont.GetTextures( this );
				if( textures == null )
					return;

				// Only font textures actually referenced by initialized characters of the text get
				// a pass; a single-texture font skips the scan.
				bool[] usedTextures = new bool[ textures.Length ];
				if( textures.Length == 1 )
					usedTextures[ 0 ] = true;
				else
				{
					foreach( char c in text )
					{
						if( actualFont.IsCharacterInitialized( c ) )
							usedTextures[ actualFont.GetTextureIndex( this, c ) ] = true;
					}
				}

				// One stack buffer serves all passes; CreateTextRenderableItem copies its contents
				// into a vertex buffer before they are overwritten.
				BufferVertex* buffer = stackalloc BufferVertex[ bufferVertexCount ];

				// Each pass lays out the whole string from the start position but emits only
				// glyphs on texture n, so glyphs on different textures land where a single pass
				// would put them.
				for( int n = 0; n < usedTextures.Length; n++ )
				{
					Texture texture = textures[ n ];
					if( !usedTextures[ n ] || texture == null )
						continue;

					Vec2 pos = startPosition;
					int vertexCount = 0;

					foreach( char c in text )
					{
						// A newline returns to the start X and moves down one font height; other
						// characters below space are skipped without advancing.
						if( c == '\n' )
						{
							pos.X = startPosition.X;
							pos.Y += actualFont.Height;
							continue;
						}
						if( c < ' ' )
							continue;

						float charWidth;
						int textureIndex;
						Vec2 charOffset;
						Vec2 charSize;
						Rect texCoord;
						actualFont.GetCharacterInfo( this, c, out charWidth, out textureIndex, out charOffset, out charSize, out texCoord );

						Rect charRect = new Rect( pos + charOffset, pos + charOffset + charSize );

						// Glyphs outside a set clip rectangle are not emitted, but they still
						// advance the pen position below.
						if( textureIndex == n && ( clipRectangle.IsCleared() || clipRectangle.IsIntersectsRect( ref charRect ) ) )
						{
							// When the next glyph would overflow the 300-vertex buffer, the filled
							// part becomes its own renderable and filling restarts at the buffer
							// start.
							if( vertexCount + 6 > bufferVertexCount )
							{
								renderableItems.Add( CreateTextRenderableItem( sourceFileName, textureCount, bufferVertexCount, texture, buffer, vertexCount ) );
								vertexCount = 0;
							}

							//clip rectangle
							Rect outRect = charRect;
							Rect outTexCoord = texCoord;
							// Partly clipped glyphs are cut like quads: texture coordinates shrink
							// by the fraction of the glyph rectangle that remains.
							if( !clipRectangle.IsCleared() && !clipRectangle.IsContainsRect( charRect ) )
							{
								Vec2 topLeft = charRect.LeftTop;
								Vec2 rectSize = charRect.Size;
								outRect = charRect.Intersect( clipRectangle );

								if( rectSize != new Vec2( 0, 0 ) )
								{
									Vec2 rectSizeInv = new Vec2( 1, 1 ) / rectSize;
									Vec2 t1 = ( outRect.LeftTop - topLeft ) * rectSizeInv;
									Vec2 t2 = ( outRect.RightBottom - topLeft ) * rectSizeInv;

									outTexCoord.Left = texCoord.Left + t1.X * texCoord.Size.X;
									outTexCoord.Right = texCoord.Left + t2.X * texCoord.Size.X;
									outTexCoord.Top = texCoord.Top + t1.Y * texCoord.Size.Y;
									outTexCoord.Bottom = texCoord.Top + t2.Y * texCoord.Size.Y;
								}
							}

							//align true type characters to pixels
							if( IsScreen && !RendererWorld.Instance.renderingForScreenShot && !outGeometryScalingEnabled &&
								actualFont.Definition.Type == FontDefinition.Types.TrueType )
							{
								// TrueType glyph corners are snapped to whole pixels. Each
								// coordinate is scaled to pixels, then rounded up by adding .9999
								// and truncating, so 100.3 becomes 101. Direct3D then gets a
								// half-pixel shift to 100.5. Snapping is skipped for screenshots
								// and when output scaling is on.
								Vec2 lt = outRect.LeftTop * viewportSize;
								Vec2 rb = outRect.RightBottom * viewportSize;
								lt = new Vec2( (float)(int)( lt.X + .9999f ), (float)(int)( lt.Y + .9999f ) );
								rb = new Vec2( (float)(int)( rb.X + .9999f ), (float)(int)( rb.Y + .9999f ) );
								if( RenderSystem.Instance.IsDirect3D() )
								{
									lt -= new Vec2( .5f, .5f );
									rb -= new Vec2( .5f, .5f );
								}
								outRect = new Rect( lt * viewportSizeInv, rb * viewportSizeInv );
							}

							// Same 0..1 to clip-space mapping as quads, written into the buffer at
							// the current glyph slot.
							Rect outRectOffseted = new Rect( outRect.Minimum.X * 2 - 1, ( outRect.Minimum.Y * 2 - 1 ) * -1, outRect.Maximum.X * 2 - 1, ( outRect.Maximum.Y * 2 - 1 ) * -1 );
							SetupQuadVertexBufferFillData( buffer + vertexCount, ref outRectOffseted, ref outTexCoord, texture, packedColor );
							vertexCount += 6;
						}

						// The pen advances by the character width, which is measured separately
						// from the glyph offset and size used for the quad.
						pos.X += actualFont.GetCharacterWidth( this, c );
					}

					// Vertices left over from this texture's pass form its last renderable.
					if( vertexCount != 0 )
						renderableItems.Add( CreateTextRenderableItem( sourceFileName, textureCount, bufferVertexCount, texture, buffer, vertexCount ) );
				}

				//create item
				item = new Item();
				item.itemKey = key;
				// The item may hold no renderables when no glyph was emitted; it is still added to
				// the draw list and cached.
				item.renderableItems = renderableItems.ToArray();
			}

			PreareItemRenderableObjectsForRender( item );
			drawListItems.Add( item );
		}

		/// <summary>
		/// Takes a pooled renderable sized for the full 300-vertex capacity rather than the used
		/// count, so all text renderables of one shader setup share a pool group. Font textures
		/// always use clamp addressing.
		/// </summary>
		RenderableItem CreateTextRenderableItem( string sourceFileName, int textureCount, int bufferVertexCount, Texture texture, BufferVertex* vertices, int vertexCount )
		{
			RenderableItem renderableItem = GetFreeRenderableItem( sourceFileName, textureCount, bufferVertexCount );
			InitRenderableItem( renderableItem, RenderOperationType.TriangleList, texture, true );
			UpdateQuadVertexBufferData( renderableItem, vertices, vertexCount );
			return renderableItem;
		}

		/// <summary>
		/// Uses the default font, since the null font falls back in the full overload.
		/// </summary>
		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, ColorValue color )
		{
			AddText( null, text, position, horizontalAlign, verticalAlign, color );
		}

		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign )
		{
			AddText( null, text, position, horizontalAlign, verticalAlign, new ColorValue( 1, 1, 1 ) );
		}

		public void AddText( string text, Vec2 position )
		{
			AddText( null, text, position, HorizontalAlign.Left, VerticalAlign.Top, new ColorValue( 1, 1, 1 ) );
		}

		/// <summary>
		/// Draws each string as its own single-line text, stacking lines by font height plus
		/// textVerticalIndention and aligning the block vertically. For three lines of height 0.025
		/// with indention 0.005, the block is 0.085 high, so Center moves the first line up by
		/// 0.0425.
		/// </summary>
		public void AddTextLines( Font font, IList<string> lines, Vec2 pos, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, float textVerticalIndention, ColorValue color )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			if( lines.Count == 0 )
				return;

			Font actualFont = font;
			if( actualFont == null || actualFont.IsDisposed() )
				actualFont = defaultFont;
			if( actualFont == null || actualFont.IsDisposed() )
				return;

			float posY = pos.Y;
			if( verticalAlign == VerticalAlign.Center )
			{
				float height = actualFont.Height * lines.Count + textVerticalIndention * ( lines.Count - 1 );
				posY -= height / 2;
			}
			else if( verticalAlign == VerticalAlign.Bottom )
			{
				float height = actualFont.Height * lines.Count + textVerticalIndention * ( lines.Count - 1 );
				posY -= height;
			}

			float verticalInterval = actualFont.Height + textVerticalIndention;

			float posToDraw = posY;
			foreach( string line in lines )
			{
				AddText( actualFont, line, new Vec2( pos.X, posToDraw ), horizontalAlign, VerticalAlign.Top, color );
				posToDraw += verticalInterval;
			}
		}

		public void AddTextLines( IList<string> lines, Vec2 pos, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, float textVerticalIndention, ColorValue color )
		{
			AddTextLines( null, lines, pos, horizontalAlign, verticalAlign, textVerticalIndention, color );
		}

		/// <summary>
		/// One wrapped output line. alignByWidth is true only for lines broken by width, so lines
		/// ending at a newline and the final line are never stretched.
		/// </summary>
		struct LineItem
		{
			public string text;
			public bool alignByWidth;

			public LineItem( string text, bool alignByWidth )
			{
				this.text = text;
				this.alignByWidth = alignByWidth;
			}
		}

		/// <summary>
		/// Wraps text inside rect and returns the number of lines drawn. Finished words collect in
		/// wordsBuilder while the current word grows in currentWordBuilder. When the next character
		/// would reach the rect width, the collected words become a line and the current word
		/// carries over. Wrapping stops once accumulated line height reaches the rect height.
		/// </summary>
		public int AddTextWordWrap( Font font, string text, Rect rect, HorizontalAlign horizontalAlign, bool alignByWidth, VerticalAlign verticalAlign, float textVerticalIndention, ColorValue color )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return 0;

			if( string.IsNullOrEmpty( text ) )
				return 0;

			Font actualFont = font;
			if( actualFont == null || actualFont.IsDisposed() )
				actualFont = defaultFont;
			if( actualFont == null || actualFont.IsDisposed() )
				return 0;

			Vec2 rectSize = rect.GetSize();

			List<LineItem> lines = new List<LineItem>();
			float lineHeight = 0;
			int lineCount = 0;

			StringBuilder currentWordBuilder = new StringBuilder( text.Length );
			float currentWordWidth = 0;
			StringBuilder wordsBuilder = new StringBuilder( text.Length );
			float wordsWidth = 0;

			// Space width is measured once and added for each separating space in the width sum.
			float spaceSymbolWidth = actualFont.GetCharacterWidth( this, ' ' );

			foreach( char c in text )
			{
				// A space moves the current word, with a leading space, into the line's words;
				// repeated spaces add width without a word.
				if( c == ' ' )
				{
					if( currentWordBuilder.Length != 0 )
					{
						wordsBuilder.Append( ' ' );
						wordsBuilder.Append( currentWordBuilder );
						wordsWidth += spaceSymbolWidth + currentWordWidth;
						currentWordBuilder.Length = 0;
						currentWordWidth = 0;
					}
					else
					{
						wordsBuilder.Append( ' ' );
						wordsWidth += spaceSymbolWidth;
					}

					continue;
				}

				// A newline closes the current line without justification, and stops wrapping when
				// the rect height is reached.
				if( c == '\n' )
				{
					wordsBuilder.Append( ' ' );
					wordsBuilder.Append( currentWordBuilder );
					wordsWidth += currentWordWidth;
					lineCount++;
					lines.Add( new LineItem( wordsBuilder.ToString().Trim(), false ) );
					lineHeight += actualFont.Height + textVerticalIndention;
					if( lineHeight >= rectSize.Y )
						break;
					wordsBuilder.Length = 0;
					wordsWidth = 0;
					currentWordBuilder.Length = 0;
					currentWordWidth = 0;
					continue;
				}

				float characterWidth = actualFont.GetCharacterWidth( this, c );
				// The test uses >=, so a line that would exactly fill the rect width also wraps.
				if( wordsWidth + currentWordWidth + characterWidth >= rectSize.X )
				{
					// With no finished word on the line yet, the partial current word itself
					// becomes the line, which cuts a word wider than the rect.
					if( wordsBuilder.Length == 0 )
					{
						wordsBuilder.Length = 0;
						wordsBuilder.Append( currentWordBuilder.ToString() );
						wordsWidth = currentWordWidth;
						currentWordBuilder.Length = 0;
						currentWordWidth = 0;
					}

					lineCount++;
					lines.Add( new LineItem( wordsBuilder.ToString().Trim(), alignByWidth ) );
					lineHeight += actualFont.Height + textVerticalIndention;
					if( lineHeight >= rectSize.Y )
						break;
					wordsBuilder.Length = 0;
					wordsWidth = 0;
				}
				// The character that triggered the wrap continues the current word on the new
				// line.
				currentWordBuilder.Append( c );
				currentWordWidth += characterWidth;
			}

			// Text still pending after the loop forms the last line only if height remains; Trim
			// drops the joining space when either part is empty.
			string resultLastString = string.Format( "{0} {1}", wordsBuilder, currentWordBuilder ).Trim();
			if( resultLastString.Length != 0 )
			{
				if( lineHeight < rectSize.Y )
					lines.Add( new LineItem( resultLastString, false ) );
				lineCount++;
			}

			if( lines.Count == 0 )
				return 0;

			// Vertical alignment uses the height of the lines actually produced, which may be
			// fewer than the whole text would need.
			float posToDrawY = 0;
			switch( verticalAlign )
			{
			case VerticalAlign.Top:
				{
					posToDrawY = rect.Top;
					break;
				}
			case VerticalAlign.Center:
				{
					float height = actualFont.Height * lines.Count + textVerticalIndention * ( lines.Count - 1 );
					posToDrawY = rect.Top + ( rect.GetSize().Y - height ) / 2;
					break;
				}
			case VerticalAlign.Bottom:
				{
					float height = actualFont.Height * lines.Count + textVerticalIndention * ( lines.Count - 1 );
					posToDrawY = rect.Bottom - height;
					break;
				}
			}

			float verticalInterval = actualFont.Height + textVerticalIndention;

			//write
			float posyToDraw = posToDrawY;
			foreach( LineItem line in lines )
			{
				// Justified lines spread words so the first starts at rect.Left and the last ends
				// at the right edge. For width 1.0 and three words of 0.2, the interval is (1.0 -
				// 0.6) / 2 = 0.2. A single word gets no interval and stays at the left.
				if( line.alignByWidth )
				{
					string[] words = line.text.Split( ' ' );
					float[] wordsMeasurements = new float[ words.Length ];
					float totalWordsMeasurement = 0;
					for( int n = 0; n < wordsMeasurements.Length; n++ )
					{
						float length = actualFont.GetTextLength( this, words[ n ] );
						wordsMeasurements[ n ] = length;
						totalWordsMeasurement += length;
					}

					float interval = 0;
					if( words.Length > 1 )
						interval = ( rectSize.X - totalWordsMeasurement ) / ( words.Length - 1 );

					float posxToDraw = rect.Left;
					for( int n = 0; n < words.Length; n++ )
					{
						AddText( actualFont, words[ n ], new Vec2( posxToDraw, posyToDraw ), HorizontalAlign.Left, VerticalAlign.Top, color );
						posxToDraw += wordsMeasurements[ n ] + interval;
					}
				}
				else
				{
					// Unjustified lines are positioned here by their measured length and drawn
					// left-aligned from that X, so AddText applies no further horizontal shift.
					float posxToDraw = 0;
					switch( horizontalAlign )
					{
					case HorizontalAlign.Left:
						{
							posxToDraw = rect.Left;
							break;
						}
					case HorizontalAlign.Center:
						{
							posxToDraw = rect.Left + ( rect.GetSize().X - actualFont.GetTextLength( this, line.text ) ) / 2;
							break;
						}
					case HorizontalAlign.Right:
						{
							posxToDraw = rect.Right - actualFont.GetTextLength( this, line.text );
							break;
						}
					}
					AddText( actualFont, line.text, new Vec2( posxToDraw, posyToDraw ), HorizontalAlign.Left, VerticalAlign.Top, color );
				}

				posyToDraw += verticalInterval;
			}

			return lines.Count;
		}

		public int AddTextWordWrap( string text, Rect rect, HorizontalAlign horizontalAlign, bool alignByWidth, VerticalAlign verticalAlign, float textVerticalIndention, ColorValue color )
		{
			return AddTextWordWrap( null, text, rect, horizontalAlign, alignByWidth, verticalAlign, textVerticalIndention, color );
		}

		/// <summary>
		/// Adds a single line-list segment between two 0..1 points, clipped to the current clip
		/// rectangle.
		/// </summary>
		public void AddLine( Vec2 start, Vec2 end, ColorValue color )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			Rect clipRectangle;
			GetClipRectangle( out clipRectangle );

			//correct rectangle for screen renderer
			if( IsScreen && !RendererWorld.Instance.renderingForScreenShot && !clipRectangle.IsCleared() )
			{
				if( clipRectangle.Left == 0 )
					clipRectangle.Left = -0.05f;
				if( clipRectangle.Right == 1 )
					clipRectangle.Right = 1.05f;
				if( clipRectangle.Top == 0 )
					clipRectangle.Top = -0.05f;
				if( clipRectangle.Bottom == 1 )
					clipRectangle.Bottom = 1.05f;
			}

			Vec2 s = start;
			Vec2 e = end;

			//check line
			if( !clipRectangle.IsCleared() )
			{
				Vec2 start2;
				Vec2 end2;
				// The result is used as the number of crossings with the clip border. Zero with an
				// outside start drops the line, and two replaces both ends. One replaces whichever
				// endpoint lies outside with the single crossing.
				int res = MathUtils.IntersectRectangleLine( clipRectangle, s, e, out start2, out end2 );
				if( res == 0 && !clipRectangle.IsContainsPoint( s ) )
					return;
				if( res == 2 )
				{
					s = start2;
					e = end2;
				}
				if( res == 1 )
				{
					if( !clipRectangle.IsContainsPoint( s ) )
						s = start2;
					if( !clipRectangle.IsContainsPoint( e ) )
						e = start2;
				}
			}

			//convert color
			uint packedColor = RenderSystem.Instance.ConvertColorValue( ref color );

			//add new renderable
			string sourceFileName = guiRenderingShaderFileName;
			int textureCount = 1;
			if( customShaderModeItem != null )
			{
				sourceFileName = customShaderModeItem.sourceFileName;
				if( customShaderModeItem.additionalTextures != null )
					textureCount += customShaderModeItem.additionalTextures.Length;
			}
			Item item = null;
			// The key stores the endpoints after clipping, so lines that clip to the same segment
			// share a cached item.
			LineItemKey key = new LineItemKey();
			key.correctedStart = s;
			key.correctedEnd = e;
			key.color = packedColor;
			key.clipRectangle = clipRectangle;
			key.sourceFileName = sourceFileName;
			key.textureCount = textureCount;
			if( customShaderModeItem != null )
				key.customShaderModeTextures = customShaderModeItem.additionalTextures;
			key.aspectRatio = aspectRatio;
			key.outGeometryScalingEnabled = outGeometryScalingEnabled;
			key.outGeometryScaling = outGeometryScaling;
			key.CalculateHashCode();
			if( enableCache )
			{
				if( linesItems.TryGetValue( key, out item ) )
				{
					if( !linesItems.Remove( key ) )
						Log.Fatal( "GuiRenderer: AddLine: Internal error." );
				}
			}
			// Two vertices for one LineList segment.
			int vertexCount = 2;
			if( item == null )
			{
				//create renderable
				RenderableItem renderableItem = GetFreeRenderableItem( sourceFileName, textureCount, vertexCount );

				InitRenderableItem( renderableItem, RenderOperationType.LineList, null, false );

				//setup
				Vec2 start2 = new Vec2( s.X * 2 - 1, -( s.Y * 2 - 1 ) );
				// Both endpoints use the same mapping as quads: (0.25, 0.75) becomes (-0.5, -0.5).
				Vec2 end2 = new Vec2( e.X * 2 - 1, -( e.Y * 2 - 1 ) );

				//setup vertices
				VertexData vertexData = renderableItem.vertexData;
				IntPtr ptr = vertexData.VertexBufferBinding.GetBuffer( 0 ).Lock( HardwareBuffer.LockOptions.Discard, 0, vertexCount * (int)sizeof( BufferVertex ) );
				{
					BufferVertex* v = (BufferVertex*)ptr;
					SetupLineVertexBufferFillData( v, ref start2, ref end2, packedColor );
				}
				vertexData.VertexBufferBinding.GetBuffer( 0 ).Unlock();
				vertexData.VertexCount = vertexCount;

				//create item
				item = new Item();
				item.itemKey = key;
				{
					item.renderableItems = new RenderableItem[] { renderableItem };
				}
			}

			PreareItemRenderableObjectsForRender( item );
			drawListItems.Add( item );
		}

		/// <summary>
		/// Outlines a rectangle with four lines starting at the top-left corner; each side is
		/// clipped and cached as a separate line item.
		/// </summary>
		public void AddRectangle( Rect rectangle, ColorValue color )
		{
			AddLine( rectangle.LeftTop, rectangle.RightTop, color );
			AddLine( rectangle.RightTop, rectangle.RightBottom, color );
			AddLine( rectangle.RightBottom, rectangle.LeftBottom, color );
			AddLine( rectangle.LeftBottom, rectangle.LeftTop, color );
		}

		/// <summary>
		/// Builds or reuses one renderable for vertices already clipped by AddTriangles; their
		/// count is taken as a multiple of three.
		/// </summary>
		void AddTriangles2( IList<TriangleVertex> vertices, Texture texture, bool clamp )
		{
			if( vertices.Count == 0 )
				return;

			string sourceFileName = guiRenderingShaderFileName;
			int textureCount = 1;
			if( customShaderModeItem != null )
			{
				sourceFileName = customShaderModeItem.sourceFileName;
				if( customShaderModeItem.additionalTextures != null )
					textureCount += customShaderModeItem.additionalTextures.Length;
			}
			Item item = null;
			TrianglesItemKey key = new TrianglesItemKey();
			// The vertices are copied into the key, so later changes to the caller's list cannot
			// alter a stored key.
			key.vertices = new TriangleVertex[ vertices.Count ];
			for( int n = 0; n < vertices.Count; n++ )
				key.vertices[ n ] = vertices[ n ];
			key.texture = texture;
			key.clamp = clamp;
			// Rect.Zero replaces the clip rectangle in the key, since clipping is already baked
			// into the vertices being compared.
			key.clipRectangle = Rect.Zero;
			key.sourceFileName = sourceFileName;
			key.textureCount = textureCount;
			if( customShaderModeItem != null )
				key.customShaderModeTextures = customShaderModeItem.additionalTextures;
			key.aspectRatio = aspectRatio;
			key.outGeometryScalingEnabled = outGeometryScalingEnabled;
			key.outGeometryScaling = outGeometryScaling;
			key.CalculateHashCode();
			if( enableCache )
			{
				if( trianglesItems.TryGetValue( key, out item ) )
				{
					if( !trianglesItems.Remove( key ) )
						Log.Fatal( "GuiRenderer: AddTriangles: Internal error." );
				}
			}
			// The buffer is sized to the exact vertex count, so each distinct triangle count uses
			// its own pool group.
			int vertexCount = vertices.Count;
			if( item == null )
			{
				//create renderable
				RenderableItem renderableItem = GetFreeRenderableItem( sourceFileName, textureCount, vertexCount );

				InitRenderableItem( renderableItem, RenderOperationType.TriangleList, texture, clamp );

				//setup vertices
				VertexData vertexData = renderableItem.vertexData;
				IntPtr ptr = vertexData.VertexBufferBinding.GetBuffer( 0 ).Lock( HardwareBuffer.LockOptions.Discard, 0, vertexCount * (int)sizeof( BufferVertex ) );
				{
					BufferVertex* v = (BufferVertex*)ptr;

					int triangleCount = vertices.Count / 3;

					for( int n = 0; n < triangleCount; n++ )
					{
						TriangleVertex v1 = vertices[ n * 3 + 0 ];
						TriangleVertex v2 = vertices[ n * 3 + 1 ];
						TriangleVertex v3 = vertices[ n * 3 + 2 ];

						//correction coordinates
						{
							// Each position is mapped from 0..1 with Y down to clip space with Y
							// up, as for quads.
							Vec2 val = v1.Position;
							v1.Position = new Vec2( val.X * 2 - 1, ( v1.Position.Y * 2 - 1 ) * -1 );
						}
						{
							Vec2 val = v2.Position;
							v2.Position = new Vec2( val.X * 2 - 1, ( v2.Position.Y * 2 - 1 ) * -1 );
						}
						{
							Vec2 val = v3.Position;
							v3.Position = new Vec2( val.X * 2 - 1, ( v3.Position.Y * 2 - 1 ) * -1 );
						}

						// Each vertex's float color is converted to the packed format inside the
						// fill helper.
						SetupTriangleVertexBufferFillData( v, ref v1 );
						v++;
						SetupTriangleVertexBufferFillData( v, ref v2 );
						v++;
						SetupTriangleVertexBufferFillData( v, ref v3 );
						v++;
					}
				}
				vertexData.VertexBufferBinding.GetBuffer( 0 ).Unlock();
				vertexData.VertexCount = vertexCount;

				//create item
				item = new Item();
				item.itemKey = key;
				{
					item.renderableItems = new RenderableItem[] { renderableItem };
				}
			}

			PreareItemRenderableObjectsForRender( item );
			drawListItems.Add( item );
		}

		/// <summary>
		/// Untextured triangles; the list length must be a multiple of three.
		/// </summary>
		public void AddTriangles( IList<TriangleVertex> vertices )
		{
			AddTriangles( vertices, null, false );
		}

		/// <summary>
		/// Fills an ellipse inscribed in rectangle as a fan of triangles around its center, with
		/// texture coordinates mapped linearly from rectangle to textureCoordRectangle. Fewer than
		/// three segments is a fatal error.
		/// </summary>
		public void AddFillEllipse( Rect rectangle, int segments, ColorValue color, Texture texture, Rect textureCoordRectangle, bool textureClamp )
		{
			if( segments < 3 )
				Log.Fatal( "GuiRenderer: AddFillEllipse: segments < 3." );

			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			Vec2 rectSize = rectangle.GetSize();
			Vec2 texSize = textureCoordRectangle.GetSize();

			Vec2 middlePoint = rectangle.GetCenter();
			Vec2 middleTex = Vec2.Zero;
			if( rectSize.X != 0 )
				middleTex.X = textureCoordRectangle.Left + texSize.X * ( ( middlePoint.X - rectangle.Left ) / rectSize.X );
			if( rectSize.Y != 0 )
				middleTex.Y = textureCoordRectangle.Top + texSize.Y * ( ( middlePoint.Y - rectangle.Top ) / rectSize.Y );

			Vec2 axesRadius = rectangle.GetSize() * .5f;
			float angleFlow = MathFunctions.PI * 2.0f / segments;

			// Room for segments+1 triangles. The loop's first pass only records the starting
			// point, so slot 0 keeps default vertices, three identical points forming a zero-area
			// triangle. With 4 segments, angleFlow is pi/2 and 15 vertices are built.
			int vertexCount = ( segments + 1 ) * 3;
			TriangleVertex[] vertices = new TriangleVertex[ vertexCount ];

			//segments
			float angle = 0;
			Vec2 previosPoint = Vec2.Zero;
			Vec2 previosTex = Vec2.Zero;
			for( int n = 0; n < segments + 1; n++ )
			{
				// The angle is advanced before use, so the first point is at angleFlow and the
				// last at (segments+1)*angleFlow; the triangles from n=1 to segments cover one
				// full turn.
				angle += angleFlow;

				Vec2 point = middlePoint + new Vec2( MathFunctions.Cos( angle ), MathFunctions.Sin( angle ) ) * axesRadius;

				//calculate tex
				Vec2 tex = Vec2.Zero;
				if( texture != null )
				{
					if( rectSize.X != 0 )
						tex.X = textureCoordRectangle.Left + texSize.X * ( ( point.X - rectangle.Left ) / rectSize.X );
					if( rectSize.Y != 0 )
						tex.Y = textureCoordRectangle.Top + texSize.Y * ( ( point.Y - rectangle.Top ) / rectSize.Y );
				}

				//add segment
				if( n != 0 )
				{
					vertices[ n * 3 + 0 ] = new TriangleVertex( middlePoint, color, middleTex );
					vertices[ n * 3 + 1 ] = new TriangleVertex( previosPoint, color, previosTex );
					vertices[ n * 3 + 2 ] = new TriangleVertex( point, color, tex );
				}

				previosPoint = point;
				previosTex = tex;
			}

			//render
			AddTriangles( vertices, texture, textureClamp );
		}

		public void AddFillEllipse( Rect rectangle, int segments, ColorValue color )
		{
			AddFillEllipse( rectangle, segments, color, null, Rect.Zero, false );
		}

		/// <summary>
		/// Tests a point against one clip edge: 0 left, 1 top, 2 right, 3 bottom. Points lying on
		/// the edge count as inside.
		/// </summary>
		static bool IsInside( Vec2 point, ref Rect clipRectangle, int side )
		{
			switch( side )
			{
			case 0: return point.X >= clipRectangle.Left;
			case 1: return point.Y >= clipRectangle.Top;
			case 2: return point.X <= clipRectangle.Right;
			case 3: return point.Y <= clipRectangle.Bottom;
			}
			return false;
		}

		/// <summary>
		/// Returns where segment a-b crosses the chosen clip edge, as a fraction from a to b. The
		/// edge is modeled as a line from -1000 to 1000, so it spans any 0..1 geometry.
		/// </summary>
		static float GetIntersectionFactor( Vec2 a, Vec2 b, ref Rect clipRectangle, int side )
		{
			float factor = 0;
			MathUtils.IntersectLineLine( a, b, new Vec2( clipRectangle.Left, -1000 ), new Vec2( clipRectangle.Left, 1000 ), ref factor );

			switch( side )
			{
			case 0:
				MathUtils.IntersectLineLine( a, b, new Vec2( clipRectangle.Left, -1000 ), new Vec2( clipRectangle.Left, 1000 ), ref factor );
				break;
			case 1:
				MathUtils.IntersectLineLine( a, b, new Vec2( -1000, clipRectangle.Top ), new Vec2( 1000, clipRectangle.Top ), ref factor );
				break;
			case 2:
				MathUtils.IntersectLineLine( a, b, new Vec2( clipRectangle.Right, -1000 ), new Vec2( clipRectangle.Right, 1000 ), ref factor );
				break;
			case 3:
				MathUtils.IntersectLineLine( a, b, new Vec2( -1000, clipRectangle.Bottom ), new Vec2( 1000, clipRectangle.Bottom ), ref factor );
				break;
			}

			return factor;
		}

		/// <summary>
		/// Interpolates position, color and texture coordinate linearly at factor; 0.5 gives the
		/// midpoint of all three.
		/// </summary>
		static TriangleVertex GetVertexIntersection( ref TriangleVertex a, ref TriangleVertex b, float factor )
		{
			return new TriangleVertex()
			{
				Position = a.Position + ( b.Position - a.Position ) * factor,
				Color = a.Color + ( b.Color - a.Color ) * factor,
				TexCoord = a.TexCoord + ( b.TexCoord - a.TexCoord ) * factor
			};
		}

		/// <summary>
		/// Clips each triangle in src against one clip edge and appends the results to dest. A
		/// triangle fully inside is copied. With two vertices inside, the kept quadrilateral is
		/// written as two triangles; with one inside, as a smaller triangle. Triangles with no
		/// vertex inside are dropped.
		/// </summary>
		static void AddTriangleClipper( IList<TriangleVertex> src, ref Rect clipRect, int side, List<TriangleVertex> dest )
		{
			int triangleCount = src.Count / 3;
			for( int n = 0; n < triangleCount; n++ )
			{
				TriangleVertex v1 = src[ n * 3 + 0 ];
				TriangleVertex v2 = src[ n * 3 + 1 ];
				TriangleVertex v3 = src[ n * 3 + 2 ];

				Vec2 v1p = v1.Position;
				Vec2 v2p = v2.Position;
				Vec2 v3p = v3.Position;

				bool v1p_Inside = IsInside( v1p, ref clipRect, side );
				bool v2p_Inside = IsInside( v2p, ref clipRect, side );
				bool v3p_Inside = IsInside( v3p, ref clipRect, side );

				if( v1p_Inside && v2p_Inside && v3p_Inside )
				{
					dest.Add( v1 );
					dest.Add( v2 );
					dest.Add( v3 );
					continue;
				}

				// The branches below handle each mix of inside and outside vertices; every
				// newVertex lies on the clip edge.
				if( v1p_Inside || v2p_Inside || v3p_Inside )
				{
					if( v1p_Inside && v2p_Inside && !v3p_Inside )
					{
						float factor1 = GetIntersectionFactor( v1p, v3p, ref clipRect, side );
						TriangleVertex newVertex1 = GetVertexIntersection( ref v1, ref v3, factor1 );
						float factor2 = GetIntersectionFactor( v2p, v3p, ref clipRect, side );
						TriangleVertex newVertex2 = GetVertexIntersection( ref v2, ref v3, factor2 );

						dest.Add( v1 );
						dest.Add( v2 );
						dest.Add( newVertex2 );
						dest.Add( newVertex2 );
						dest.Add( newVertex1 );
						dest.Add( v1 );
						continue;
					}
					if( !v1p_Inside && !v2p_Inside && v3p_Inside )
					{
						float factor1 = GetIntersectionFactor( v1p, v3p, ref clipRect, side );
						TriangleVertex newVertex1 = GetVertexIntersection( ref v1, ref v3, factor1 );
						float factor2 = GetIntersectionFactor( v2p, v3p, ref clipRect, side );
						TriangleVertex newVertex2 = GetVertexIntersection( ref v2, ref v3, factor2 );
						dest.Add( v3 );
						dest.Add( newVertex1 );
						dest.Add( newVertex2 );
						continue;
					}
					if( v1p_Inside && v3p_Inside && !v2p_Inside )
					{
						float factor1 = GetIntersectionFactor( v1p, v2p, ref clipRect, side );
						TriangleVertex newVertex1 = GetVertexIntersection( ref v1, ref v2, factor1 );
						float factor2 = GetIntersectionFactor( v2p, v3p, ref clipRect, side );
						TriangleVertex newVertex2 = GetVertexIntersection( ref v2, ref v3, factor2 );

						dest.Add( v1 );
						dest.Add( newVertex1 );
						dest.Add( newVertex2 );
						dest.Add( newVertex2 );
						dest.Add( v3 );
						dest.Add( v1 );
						continue;
					}
					if( !v1p_Inside && !v3p_Inside && v2p_Inside )
					{
						float factor1 = GetIntersectionFactor( v1p, v2p, ref clipRect, side );
						TriangleVertex newVertex1 = GetVertexIntersection( ref v1, ref v2, factor1 );
						float factor2 = GetIntersectionFactor( v2p, v3p, ref clipRect, side );
						TriangleVertex newVertex2 = GetVertexIntersection( ref v2, ref v3, factor2 );
						dest.Add( v2 );
						dest.Add( newVertex2 );
						dest.Add( newVertex1 );
						continue;
					}
					if( v2p_Inside && v3p_Inside && !v1p_Inside )
					{
						float factor1 = GetIntersectionFactor( v1p, v2p, ref clipRect, side );
						TriangleVertex newVertex1 = GetVertexIntersection( ref v1, ref v2, factor1 );
						float factor2 = GetIntersectionFactor( v1p, v3p, ref clipRect, side );
						TriangleVertex newVertex2 = GetVertexIntersection( ref v1, ref v3, factor2 );

						dest.Add( v2 );
						dest.Add( v3 );
						dest.Add( newVertex2 );
						dest.Add( newVertex2 );
						dest.Add( newVertex1 );
						dest.Add( v2 );
						continue;
					}
					if( !v2p_Inside && !v3p_Inside )
					{
						if( v1p_Inside )
						{
							float factor1 = GetIntersectionFactor( v1p, v2p, ref clipRect, side );
							TriangleVertex newVertex1 = GetVertexIntersection( ref v1, ref v2, factor1 );
							float factor2 = GetIntersectionFactor( v1p, v3p, ref clipRect, side );
							TriangleVertex newVertex2 = GetVertexIntersection( ref v1, ref v3, factor2 );

							dest.Add( v1 );
							dest.Add( newVertex1 );
							dest.Add( newVertex2 );
						}
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Adds textured or colored triangles; a vertex count that is not a multiple of three is
		/// fatal. If every vertex lies inside the widened clip rectangle the list goes through
		/// unchanged. Otherwise it is clipped against left, top, right and bottom in turn,
		/// alternating between the two scratch lists, and the final list is submitted.
		/// </summary>
		public void AddTriangles( IList<TriangleVertex> vertices, Texture texture, bool clamp )
		{
			if( vertices.Count == 0 )
				return;
			if( vertices.Count % 3 != 0 )
				Log.Fatal( "GuiRenderer.AddTriangles: Invalid vertex count." );

			if( RenderSystem.Instance.IsDeviceLost() )
				return;

			Rect clipRectangle;
			GetClipRectangle( out clipRectangle );

			//correct rectangle for screen renderer
			if( IsScreen && !RendererWorld.Instance.renderingForScreenShot && !clipRectangle.IsCleared() )
			{
				if( clipRectangle.Left == 0 )
					clipRectangle.Left = -0.05f;
				if( clipRectangle.Right == 1 )
					clipRectangle.Right = 1.05f;
				if( clipRectangle.Top == 0 )
					clipRectangle.Top = -0.05f;
				if( clipRectangle.Bottom == 1 )
					clipRectangle.Bottom = 1.05f;
			}

			// A cleared clip rectangle skips clipping altogether.
			if( !clipRectangle.IsCleared() )
			{
				bool needClip = true;
				{
					bool completelyInside = true;
					for( int n = 0; n < vertices.Count; n++ )
					{
						if( !clipRectangle.IsContainsPoint( vertices[ n ].Position ) )
						{
							completelyInside = false;
							break;
						}
					}

					needClip = !completelyInside;
				}

				if( needClip )
				{
					triangleClipTempTriangles1.Clear();
					AddTriangleClipper( vertices, ref clipRectangle, 0, triangleClipTempTriangles1 );

					triangleClipTempTriangles2.Clear();
					AddTriangleClipper( triangleClipTempTriangles1, ref clipRectangle, 1, triangleClipTempTriangles2 );

					triangleClipTempTriangles1.Clear();
					AddTriangleClipper( triangleClipTempTriangles2, ref clipRectangle, 2, triangleClipTempTriangles1 );

					triangleClipTempTriangles2.Clear();
					AddTriangleClipper( triangleClipTempTriangles1, ref clipRectangle, 3, triangleClipTempTriangles2 );

					AddTriangles2( triangleClipTempTriangles2, texture, clamp );

					triangleClipTempTriangles1.Clear();
					triangleClipTempTriangles2.Clear();
					return;
				}
			}

			AddTriangles2( vertices, texture, clamp );
		}

		/// <summary>
		/// Used by AddText, AddTextLines and AddTextWordWrap when no usable font is passed.
		/// </summary>
		public Font DefaultFont
		{
			get { return defaultFont; }
			set { defaultFont = value; }
		}

		public bool IsScreen
		{
			get { return IsScreenRenderer; }
		}

		public Viewport ViewportForScreenGuiRenderer
		{
			get { return viewportForScreenGuiRenderer; }
		}

		public SceneNode SceneNodeFor3dInGameGuiRenderer
		{
			get { return sceneNodeFor3dInGameGuiRenderer; }
		}

		/// <summary>
		/// Gets or sets aspect ratio.
		/// </summary>
		public float AspectRatio
		{
			get { return aspectRatio; }
			set
			{
				aspectRatio = value;
				// A zero ratio leaves InverseAspectRatio at its previous value.
				if( aspectRatio != 0 )
					InverseAspectRatio = 1 / aspectRatio;
			}
		}

		/// <summary>
		/// Screen renderers only. When set, _AddToRenderQueue queues every screen item through the
		/// scene, and RenderImplementation draws only the watermark itself.
		/// </summary>
		public bool ApplyPostEffectsToScreenRenderer
		{
			get { return applyPostEffectsToScreenRenderer; }
			set
			{
				if( !IsScreenRenderer )
					Log.Fatal( "GuiRenderer: set ApplyPostEffectsToScreenRenderer: Working only for screen gui." );
				applyPostEffectsToScreenRenderer = value;
			}
		}

		/// <summary>
		/// Constructs a GuiRenderer to use a Viewport as standard renderer
		/// </summary>
		public GuiRenderer( Viewport viewportForScreenGuiRenderer )
		{
			// Screen renderer; registers itself with the renderer world and stores a null scene
			// node pointer in its native data.
			IsScreenRenderer = true;
			this.viewportForScreenGuiRenderer = viewportForScreenGuiRenderer;
			Construct();

			RendererWorld.Instance.guiRenderers.Add( this );

			rendererData = (GuiItemRenderable.GuiRendererData*)(void*)NativeUtils.Alloc(
				NativeMemoryAllocationType.Normal, sizeof( GuiItemRenderable.GuiRendererData ) );
			rendererData->sceneNodefor3dInGameGui = null;
		}

		/// <summary>
		/// Constructs a GuiRenderer that renders into a scene node.
		/// </summary>
		public GuiRenderer( SceneNode sceneNodeFor3dInGameGuiRenderer )
		{
			// 3D renderer; its native data carries the scene node's native handle, which every
			// renderable it creates receives.
			IsScreenRenderer = false;
			this.sceneNodeFor3dInGameGuiRenderer = sceneNodeFor3dInGameGuiRenderer;
			Construct();

			RendererWorld.Instance.guiRenderers.Add( this );

			rendererData = (GuiItemRenderable.GuiRendererData*)(void*)NativeUtils.Alloc(
				NativeMemoryAllocationType.Normal, sizeof( GuiItemRenderable.GuiRendererData ) );
			rendererData->sceneNodefor3dInGameGui = sceneNodeFor3dInGameGuiRenderer.nativeHandle;
		}

		///<summary>
		///Activates another Viewport as standard renderer after construction.
		/// </summary>
		public void ChangeViewport( Viewport newViewport )
		{
			// Only screen renderers may switch viewport. The new viewport applies to later glyph
			// snapping and to the viewport check in RenderImplementation.
			if( !IsScreenRenderer )
				Log.Fatal( "GuiRenderer: ChangeViewport: Unable to change viewport for 3D gui." );
			viewportForScreenGuiRenderer = newViewport;
		}

		/// <summary>
		/// Shared constructor setup. It loads the default font at size 0.025 and retries with the
		/// English variant if that fails. It registers the overlay listener for screen renderers
		/// and subscribes to device events so device loss or restore flushes everything.
		/// </summary>
		void Construct()
		{
			defaultFont = FontManager.Instance.LoadFont( "Default", 0.025f );
			if( defaultFont == null )
				defaultFont = FontManager.Instance.LoadFont( "Default", "English", 0.025f );

			if( IsScreen )
			{
				renderQueueListener = new GuiRendererRenderQueueListener( this );
				SceneManager.Instance.AddRenderQueueListener( renderQueueListener );
			}

			RenderSystem.Instance.RenderSystemEvent += RenderSystem_RenderSystemEvent;
		}

		/// <summary>
		/// Undoes the subscriptions made in Construct.
		/// </summary>
		void Dispose2()
		{
			RenderSystem.Instance.RenderSystemEvent -= RenderSystem_RenderSystemEvent;

			if( renderQueueListener != null )
			{
				SceneManager.Instance.RemoveRenderQueueListener( renderQueueListener );
				renderQueueListener.Dispose();
				renderQueueListener = null;
			}
		}

		/// <summary>
		/// On the first call, releases every item, pooled renderable and the native data, removes
		/// the renderer from the world's list and unhooks events; disposing after the renderer
		/// world is gone is fatal. Later calls only suppress finalization again.
		/// </summary>
		public void Dispose()
		{
			if( !disposed )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );

				FlushAll();

				if( rendererData != null )
				{
					NativeUtils.Free( (IntPtr)rendererData );
					rendererData = null;
				}

				RendererWorld.Instance.guiRenderers.Remove( this );

				Dispose2();

				disposed = true;
			}

			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Queues the items that go through the scene: every item of a 3D renderer, and for screen
		/// renderers the behind-scene items, or all items when post effects apply. Each renderable
		/// gets a distance offset 0.01 below the previous one, so the third gets -0.02.
		/// </summary>
		public void _AddToRenderQueue( Camera camera, RenderQueueGroups renderQueueGroupForNonScreenRendering )
		{
			RendererWorld.Instance.sceneManager.UpdateParticleSystemBounds();
			CheckStacksAreEmpty();
			RendererWorld.Instance.perFrameStatistics.CountGuiRenderer();

			float distanceOffset = 0;
			foreach( Item item in drawListItems )
			{
				if( !IsScreen || applyPostEffectsToScreenRenderer || item.renderBehindScene )
				{
					foreach( RenderableItem renderableItem in item.renderableItems )
					{
						GuiItemRenderable* renderable = renderableItem.renderable;
						GuiItemRenderable.SetDistanceSquaredOffset( renderable, distanceOffset );
						GuiItemRenderable.SetLightListNeedUpdate( renderable );
						RendererWorld.Instance.sceneManager.GetCurrentRenderPassPointer();

						InternalRenderQueueGroupID queueGroup;
						// Screen items go to Queue1 when behind the scene and to the overlay group
						// otherwise; 3D items use the caller's group.
						if( IsScreen )
						{
							if( item.renderBehindScene )
								queueGroup = InternalRenderQueueGroupID.Queue1;
							else
								queueGroup = InternalRenderQueueGroupID.Overlay;
						}
						else
							queueGroup = (InternalRenderQueueGroupID)renderQueueGroupForNonScreenRendering;

						GuiItemRenderable.addToCurrentRenderQueue( renderable, queueGroup );
						RendererWorld.Instance.perFrameStatistics.CountGuiBatch();
						distanceOffset -= 0.01f;
					}
				}
			}
		}

		/// <summary>
		/// Not stack-based: the value stays set until changed and is read by the vertex fill
		/// helpers and stored in keys.
		/// </summary>
		public bool _OutGeometryScalingEnabled
		{
			get { return outGeometryScalingEnabled; }
			set { outGeometryScalingEnabled = value; }
		}

		public Vec2 _OutGeometryScaling
		{
			get { return outGeometryScaling; }
			set { outGeometryScaling = value; }
		}

		/// <summary>
		/// Pushes a shader mode for later Add calls, copying the lists into arrays. Push and Pop
		/// both do nothing without shader model 2, so a matched pair stays balanced there too.
		/// </summary>
		public void PushCustomShaderMode( string sourceFileName, IList<CustomShaderModeTexture> additionalTextures, IList<CustomShaderModeParameter> parameters )
		{
			if( !RenderSystem.Instance.HasShaderModel2() )
				return;

			CustomShaderModeItem item = new CustomShaderModeItem();
			item.sourceFileName = sourceFileName;

			if( additionalTextures != null )
			{
				item.additionalTextures = new CustomShaderModeTexture[ additionalTextures.Count ];
				for( int n = 0; n < item.additionalTextures.Length; n++ )
					item.additionalTextures[ n ] = additionalTextures[ n ];
			}

			if( parameters != null )
			{
				item.parameters = new CustomShaderModeParameter[ parameters.Count ];
				for( int n = 0; n < item.parameters.Length; n++ )
					item.parameters[ n ] = parameters[ n ];
			}

			customShaderModesStack.Push( item );
			customShaderModeItem = item;
		}

		/// <summary>
		/// The previous mode becomes current, or none when the stack empties; popping an empty
		/// stack is fatal.
		/// </summary>
		public void PopCustomShaderMode()
		{
			if( !RenderSystem.Instance.HasShaderModel2() )
				return;

			if( customShaderModesStack.Count == 0 )
				Log.Fatal( "GuiRenderer: PopCustomShaderMode: customShaderModesStack.Count == 0." );
			customShaderModesStack.Pop();
			if( customShaderModesStack.Count != 0 )
				customShaderModeItem = customShaderModesStack.Peek();
			else
				customShaderModeItem = null;
		}

		/// <summary>
		/// Creates a renderable from three parts. A vertex buffer of bufferVertexCount entries has
		/// position, packed color and texture coordinate at offsets 0, 12 and 16, matching
		/// BufferVertex. A uniquely named material is configured for this shader file and texture
		/// count, and a native renderable ties both to rendererData. Returns null if the buffer
		/// cannot be created.
		/// </summary>
		RenderableItem CreateRenderableItem( string sourceFileName, int textureCount, int bufferVertexCount )
		{
			RenderableItem item = new RenderableItem();

			//create vertex data
			item.vertexData = new VertexData();

			VertexDeclaration declaration = item.vertexData.VertexDeclaration;
			declaration.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position );
			declaration.AddElement( 0, 12, VertexElementType.Color, VertexElementSemantic.Diffuse );
			declaration.AddElement( 0, 16, VertexElementType.Float2, VertexElementSemantic.TextureCoordinates );

			HardwareVertexBuffer buffer = HardwareBufferManager.Instance.CreateVertexBuffer(
				declaration.GetVertexSizeInBytes( 0 ), bufferVertexCount, HardwareBuffer.Usage.DynamicWriteOnly );
			if( buffer == null )
			{
				item.vertexData.Dispose();
				return null;
			}
			item.vertexData.VertexBufferBinding.SetBinding( 0, buffer, true );

			//create material
			string uniqueName = HighLevelMaterialManager.Instance.GetUniqueMaterialName( "__GuiRenderer" );
			_GuiRendererMaterial material = (_GuiRendererMaterial)HighLevelMaterialManager.Instance.CreateMaterial( uniqueName, "_GuiRendererMaterial" );
			material.Configure( IsScreenRenderer, sourceFileName, textureCount );
			material.PostCreate();
			item.material = material;

			//create renderable
			item.renderable = (GuiItemRenderable*)GuiItemRenderable.New( (void*)RendererWorld.NativeRoot, rendererData,
				sizeof( GuiItemRenderable.GuiRendererData ), (void*)item.vertexData.nativeHandle,
				(void*)item.material.BaseMaterial.nativeMaterial );

			return item;
		}

		/// <summary>
		/// Frees the native renderable, vertex data and material, nulling each field so a repeated
		/// call does nothing.
		/// </summary>
		void DestroyRenderableItem( RenderableItem item )
		{
			if( item.renderable != null )
			{
				GuiItemRenderable.Delete( item.renderable );
				item.renderable = null;
			}

			if( item.vertexData != null )
			{
				item.vertexData.Dispose();
				item.vertexData = null;
			}

			if( item.material != null )
			{
				item.material.Dispose();
				item.material = null;
			}
		}

		/// <summary>
		/// The blending type applies to items added while it is on top; it is reapplied to cached
		/// items too, so keys do not include it.
		/// </summary>
		public void PushSpecialBlendingType( BlendingTypes blendingType )
		{
			blendingTypes.Push( blendingType );
			this.blendingType = blendingType;
		}

		public void PopSpecialBlendingType()
		{
			if( blendingTypes.Count == 0 )
				Log.Fatal( "GuiRenderer: PopSpecialBlendingType: blendingTypes.Count == 0." );
			blendingTypes.Pop();
			if( blendingTypes.Count != 0 )
				this.blendingType = blendingTypes.Peek();
			else
				this.blendingType = BlendingTypes.AlphaBlend;
		}

		/// <summary>
		/// Items added while this is true are queued into Queue1 for screen renderers instead of
		/// being drawn at the overlay stage.
		/// </summary>
		public void PushRenderBehindScene( bool renderBehindScene )
		{
			renderBehindSceneStack.Push( renderBehindScene );
			this.renderBehindScene = renderBehindScene;
		}

		public void PopRenderBehindScene()
		{
			if( renderBehindSceneStack.Count == 0 )
				Log.Fatal( "GuiRenderer: PopRenderBehindScene: renderBehindSceneStack.Count == 0." );
			renderBehindSceneStack.Pop();
			if( renderBehindSceneStack.Count != 0 )
				this.renderBehindScene = renderBehindSceneStack.Peek();
			else
				this.renderBehindScene = false;
		}

		/// <summary>
		/// Every push must be matched by a pop before flushing or rendering, or a fatal error is
		/// logged.
		/// </summary>
		void CheckStacksAreEmpty()
		{
			if( renderBehindSceneStack.Count != 0 )
				Log.Fatal( "GuiRenderer: Not all \"render behind scene\" values are removed from stack." );
			if( blendingTypes.Count != 0 )
				Log.Fatal( "GuiRenderer: Not all blending type values are removed from stack." );
			if( customShaderModesStack.Count != 0 )
				Log.Fatal( "GuiRenderer: Not all custom shader mode values are removed from stack." );
			if( clipRectanglesStack.Count != 0 )
				Log.Fatal( "GuiRenderer: Not all clip rectangle values are removed from stack." );
		}

		/// <summary>
		/// Rect.Cleared when nothing is pushed, which the Add methods treat as no clipping.
		/// </summary>
		void GetClipRectangle( out Rect result )
		{
			if( clipRectanglesStack.Count != 0 )
				result = clipRectanglesStack.Peek();
			else
				result = Rect.Cleared;
		}

		/// <summary>
		/// Pushes the intersection with the current clip, so nested clips can only shrink. A
		/// cleared rectangle pushes the current clip again, keeping pushes and pops paired. For a
		/// current X range 0..0.5 and a pushed 0.25..1, the new clip is 0.25..0.5.
		/// </summary>
		public void PushClipRectangle( Rect clipRectangle )
		{
			Rect clip;
			GetClipRectangle( out clip );

			Rect result;
			if( !clipRectangle.IsCleared() )
			{
				if( !clip.IsCleared() )
					result = clip.Intersect( clipRectangle );
				else
					result = clipRectangle;
			}
			else
				result = clip;

			clipRectanglesStack.Push( result );
		}

		public void PopClipRectangle()
		{
			if( clipRectanglesStack.Count == 0 )
				Log.Fatal( "GuiRenderer: PopClipRectangle: clipRectanglesStack.Count == 0." );
			clipRectanglesStack.Pop();
		}

		/// <summary>
		/// Sets the primitive type and binds textures on the first pass. Unit 0 gets the given
		/// texture, or the white texture when it is null, with the given addressing. Units 1 and up
		/// take customShaderModeItem's additional textures in order, so the material's texture
		/// count must match the current shader mode.
		/// </summary>
		void InitRenderableItem( RenderableItem item, RenderOperationType primitiveType, Texture texture, bool clamp )
		{
			Pass pass = item.material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];

			GuiItemRenderable.SetRenderOperationType( item.renderable, primitiveType );

			//textures
			for( int n = 0; n < pass.TextureUnitStates.Length; n++ )
			{
				TextureUnitState textureUnitState = pass.TextureUnitStates[ n ];
				string textureName;
				bool textureClamp;

				if( n == 0 )
				{
					textureName = texture != null ? texture.Name : null;
					textureClamp = clamp;
				}
				else
				{
					CustomShaderModeTexture cTex = customShaderModeItem.additionalTextures[ n - 1 ];
					textureName = cTex.TextureName;
					textureClamp = cTex.Clamp;
				}

				if( !string.IsNullOrEmpty( textureName ) )
					textureUnitState.SetTextureName( textureName );
				else
					textureUnitState.SetTextureName( "Materials\\Common\\White.jpg" );

				textureUnitState.SetTextureAddressingMode( textureClamp ? TextureAddressingMode.Clamp : TextureAddressingMode.Wrap );
			}
		}

		/// <summary>
		/// Applies per-call state to every renderable of an item: blend factors from blendingType
		/// and the current shader mode's GPU parameters. It then records the current behind-scene
		/// flag on the item.
		/// </summary>
		void PreareItemRenderableObjectsForRender( Item item )
		{
			foreach( RenderableItem renderableItem in item.renderableItems )
			{
				Pass pass = renderableItem.material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];

				//blending type
				switch( blendingType )
				{
				case BlendingTypes.AlphaBlend:
					pass.SourceBlendFactor = SceneBlendFactor.SourceAlpha;
					pass.DestBlendFactor = SceneBlendFactor.OneMinusSourceAlpha;
					break;
				case BlendingTypes.AlphaAdd:
					pass.SourceBlendFactor = SceneBlendFactor.SourceAlpha;
					pass.DestBlendFactor = SceneBlendFactor.One;
					break;
				}

				//custom shader mode
				if( customShaderModeItem != null )
				{
					if( customShaderModeItem.parameters != null )
					{
						foreach( CustomShaderModeParameter cParameter in customShaderModeItem.parameters )
						{
							renderableItem.material.SetGpuParameter( cParameter.Name, cParameter.Value );
						}
					}
				}
			}

			item.renderBehindScene = renderBehindScene;
		}

		/// <summary>
		/// Clears every texture unit's name before a renderable enters the pool; InitRenderableItem
		/// sets them again on reuse.
		/// </summary>
		void PreareItemRenderableObjectsForPushToPool( RenderableItem renderableItem )
		{
			Pass pass = renderableItem.material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];

			foreach( TextureUnitState textureUnitState in pass.TextureUnitStates )
				textureUnitState.SetTextureName( "" );
		}

		/// <summary>
		/// CPU-side vertex matching the declaration in CreateRenderableItem: 12 bytes position, 4
		/// bytes packed color, 8 bytes texture coordinate.
		/// </summary>
		struct BufferVertex
		{
			public Vec3 position;
			public uint color;
			public Vec2 texCoord;
		}

		/// <summary>
		/// Writes six vertices as triangles 0-1-2 and 3-4-5, where 3 copies 2 and 5 copies 0, so
		/// only 0, 1, 2 and 4 are written field by field. Vertex 0 pairs position Minimum with
		/// texture Left/Top, and vertex 2 pairs Maximum with Right/Bottom. Output scaling then
		/// multiplies X and Y.
		/// </summary>
		void SetupQuadVertexBufferFillData( BufferVertex* v, ref Rect position, ref Rect texCoord,
			Texture texture, uint color )
		{
			v[ 0 ].color = color;
			v[ 1 ].color = color;
			v[ 2 ].color = color;
			v[ 4 ].color = color;

			if( texture != null )
			{
				v[ 0 ].texCoord = new Vec2( texCoord.Left, texCoord.Top );
				v[ 1 ].texCoord = new Vec2( texCoord.Left, texCoord.Bottom );
				v[ 2 ].texCoord = new Vec2( texCoord.Right, texCoord.Bottom );
				v[ 4 ].texCoord = new Vec2( texCoord.Right, texCoord.Top );
			}
			else
			{
				v[ 0 ].texCoord = Vec2.Zero;
				v[ 1 ].texCoord = Vec2.Zero;
				v[ 2 ].texCoord = Vec2.Zero;
				v[ 4 ].texCoord = Vec2.Zero;
			}

			v[ 0 ].position = new Vec3( position.Minimum.X, position.Minimum.Y, 0 );
			v[ 1 ].position = new Vec3( position.Minimum.X, position.Maximum.Y, 0 );
			v[ 2 ].position = new Vec3( position.Maximum.X, position.Maximum.Y, 0 );
			v[ 3 ] = v[ 2 ];
			v[ 4 ].position = new Vec3( position.Maximum.X, position.Minimum.Y, 0 );
			v[ 5 ] = v[ 0 ];

			if( outGeometryScalingEnabled )
			{
				for( int n = 0; n < 6; n++ )
				{
					BufferVertex* v2 = v + n;
					v2->position = v2->position * new Vec3( outGeometryScaling.X, outGeometryScaling.Y, 0 );
				}
			}
		}

		/// <summary>
		/// Two line vertices with zero texture coordinates, scaled like quads when output scaling
		/// is on.
		/// </summary>
		void SetupLineVertexBufferFillData( BufferVertex* v, ref Vec2 start, ref Vec2 end, uint color )
		{
			v[ 0 ].color = color;
			v[ 1 ].color = color;

			v[ 0 ].texCoord = Vec2.Zero;
			v[ 1 ].texCoord = Vec2.Zero;

			v[ 0 ].position = new Vec3( start.X, start.Y, 0 );
			v[ 1 ].position = new Vec3( end.X, end.Y, 0 );

			if( outGeometryScalingEnabled )
			{
				for( int n = 0; n < 2; n++ )
				{
					BufferVertex* v2 = v + n;
					v2->position = v2->position * new Vec3( outGeometryScaling.X, outGeometryScaling.Y, 0 );
				}
			}
		}

		/// <summary>
		/// Copies one clip-space vertex, converting its float color to the render system's packed
		/// format.
		/// </summary>
		void SetupTriangleVertexBufferFillData( BufferVertex* v, ref TriangleVertex vertex )
		{
			v->position = new Vec3( vertex.Position.X, vertex.Position.Y, 0 );
			v->texCoord = vertex.TexCoord;
			v->color = RenderSystem.Instance.ConvertColorValue( vertex.Color );

			if( outGeometryScalingEnabled )
				v->position = v->position * new Vec3( outGeometryScaling.X, outGeometryScaling.Y, 0 );
		}

		/// <summary>
		/// Device loss or restore drops all cached and pooled renderables through FlushAll; later
		/// Add calls build new ones.
		/// </summary>
		void RenderSystem_RenderSystemEvent( RenderSystemEvents type )
		{
			if( type == RenderSystemEvents.DeviceLost || type == RenderSystemEvents.DeviceRestored )
				FlushAll();
		}

		/// <summary>
		/// Drops cached quads, text and triangles that use texture, returning their renderables to
		/// the pool. A Dictionary cannot be modified while enumerated, so each loop removes one
		/// match and restarts, ending after a pass finds none. Lines and items in the current draw
		/// list are not touched.
		/// </summary>
		internal void RemoveItemsWithTexture( Texture texture )
		{
			//quads

			while( true )
			{
				bool needBreak = true;

				foreach( KeyValuePair<QuadItemKey, Item> pair in quadItems )
				{
					QuadItemKey key = pair.Key;
					Item item = pair.Value;

					if( key.texture == texture )
					{
						FreeCache2( item );
						quadItems.Remove( key );
						needBreak = false;
						break;
					}
				}

				if( needBreak )
					break;
			}

			//text

			while( true )
			{
				bool needBreak = true;

				foreach( KeyValuePair<TextItemKey, Item> pair in textItems )
				{
					TextItemKey key = pair.Key;
					Item item = pair.Value;

					if( key.font != null && key.font.IsUseTexture( texture ) )
					{
						FreeCache2( item );
						textItems.Remove( key );
						needBreak = false;
						break;
					}
				}

				if( needBreak )
					break;
			}

			//triangles

			while( true )
			{
				bool needBreak = true;

				foreach( KeyValuePair<TrianglesItemKey, Item> pair in trianglesItems )
				{
					TrianglesItemKey key = pair.Key;
					Item item = pair.Value;

					if( key.texture == texture )
					{
						FreeCache2( item );
						trianglesItems.Remove( key );
						needBreak = false;
						break;
					}
				}

				if( needBreak )
					break;
			}
		}

		/// <summary>
		/// A drawn unit: the key it was built from, its renderables in draw order, and the
		/// behind-scene flag recorded when it was last added.
		/// </summary>
		class Item
		{
			public ItemKey itemKey;

			public RenderableItem[] renderableItems;

			public bool renderBehindScene;
		}

		/// <summary>
		/// The hash covers rectangle, texture and texture rectangle only. IsEqual also compares
		/// color, clamp and the shared state, so keys that differ only there share a hash but never
		/// match.
		/// </summary>
		class QuadItemKey : ItemKey
		{
			public Rect rectangle;
			public Rect textureCoordRectangle;
			public Texture texture;
			public uint color;
			public bool clamp;

			public bool IsEqual( QuadItemKey obj )
			{
				if( rectangle != obj.rectangle )
					return false;
				if( textureCoordRectangle != obj.textureCoordRectangle )
					return false;
				if( texture != obj.texture )
					return false;
				if( color != obj.color )
					return false;
				if( clamp != obj.clamp )
					return false;

				if( !IsEqualGeneral( obj ) )
					return false;

				return true;
			}

			public override void CalculateHashCode()
			{
				hashCode = rectangle.GetHashCode();
				if( texture != null )
					hashCode ^= texture.GetHashCode();
				hashCode ^= textureCoordRectangle.GetHashCode();
			}
		}

		class QuadItemKeyComparer : IEqualityComparer<QuadItemKey>
		{
			public bool Equals( QuadItemKey x, QuadItemKey y )
			{
				return x.IsEqual( y );
			}

			public int GetHashCode( QuadItemKey obj )
			{
				return obj.hashCode;
			}
		}

		/// <summary>
		/// The hash comes from text and start position; font, color and shared state are checked
		/// only in IsEqual.
		/// </summary>
		class TextItemKey : ItemKey
		{
			public Font font;
			public string text;
			public Vec2 startPosition;
			public uint color;

			public bool IsEqual( TextItemKey obj )
			{
				if( font != obj.font )
					return false;
				if( text != obj.text )
					return false;
				if( startPosition != obj.startPosition )
					return false;
				if( color != obj.color )
					return false;

				if( !IsEqualGeneral( obj ) )
					return false;

				return true;
			}

			public override void CalculateHashCode()
			{
				hashCode = text.GetHashCode() ^ startPosition.GetHashCode();
			}
		}

		class TextItemKeyComparer : IEqualityComparer<TextItemKey>
		{
			public bool Equals( TextItemKey x, TextItemKey y )
			{
				return x.IsEqual( y );
			}

			public int GetHashCode( TextItemKey obj )
			{
				return obj.hashCode;
			}
		}

		/// <summary>
		/// The hash comes from both clipped endpoints; color and shared state are checked only in
		/// IsEqual.
		/// </summary>
		class LineItemKey : ItemKey
		{
			public Vec2 correctedStart;
			public Vec2 correctedEnd;
			public uint color;

			public bool IsEqual( LineItemKey obj )
			{
				if( correctedStart != obj.correctedStart )
					return false;
				if( correctedEnd != obj.correctedEnd )
					return false;
				if( color != obj.color )
					return false;

				if( !IsEqualGeneral( obj ) )
					return false;

				return true;
			}

			public override void CalculateHashCode()
			{
				hashCode = correctedStart.GetHashCode() ^ correctedEnd.GetHashCode();
			}
		}

		class LineItemKeyComparer : IEqualityComparer<LineItemKey>
		{
			public bool Equals( LineItemKey x, LineItemKey y )
			{
				return x.IsEqual( y );
			}

			public int GetHashCode( LineItemKey obj )
			{
				return obj.hashCode;
			}
		}

		/// <summary>
		/// Equality compares every vertex field in order. The hash uses only the first vertex
		/// position, which exists because AddTriangles2 returns on an empty list.
		/// </summary>
		class TrianglesItemKey : ItemKey
		{
			public TriangleVertex[] vertices;
			public Texture texture;
			public bool clamp;

			public bool IsEqual( TrianglesItemKey obj )
			{
				if( vertices.Length != obj.vertices.Length )
					return false;
				for( int n = 0; n < vertices.Length; n++ )
				{
					if( vertices[ n ].Position != obj.vertices[ n ].Position )
						return false;
					if( vertices[ n ].Color != obj.vertices[ n ].Color )
						return false;
					if( vertices[ n ].TexCoord != obj.vertices[ n ].TexCoord )
						return false;
				}

				if( texture != obj.texture )
					return false;
				if( clamp != obj.clamp )
					return false;

				if( !IsEqualGeneral( obj ) )
					return false;

				return true;
			}

			public override void CalculateHashCode()
			{
				hashCode = vertices[ 0 ].Position.GetHashCode();
			}
		}

		class TrianglesItemKeyComparer : IEqualityComparer<TrianglesItemKey>
		{
			public bool Equals( TrianglesItemKey x, TrianglesItemKey y )
			{
				return x.IsEqual( y );
			}

			public int GetHashCode( TrianglesItemKey obj )
			{
				return obj.hashCode;
			}
		}

		/// <summary>
		/// State shared by all key kinds and compared in IsEqualGeneral: clip rectangle, shader
		/// file and texture count, additional textures by name and clamp, aspect ratio and output
		/// scaling. Subclasses fill hashCode in CalculateHashCode after all fields are set.
		/// </summary>
		abstract class ItemKey
		{
			public Rect clipRectangle;

			public string sourceFileName;
			public int textureCount;
			public CustomShaderModeTexture[] customShaderModeTextures;

			public float aspectRatio;
			public bool outGeometryScalingEnabled;
			public Vec2 outGeometryScaling;

			public int hashCode;

			public abstract void CalculateHashCode();

			protected bool IsEqualGeneral( ItemKey obj )
			{
				if( clipRectangle != obj.clipRectangle )
					return false;

				if( sourceFileName != obj.sourceFileName )
					return false;
				if( textureCount != obj.textureCount )
					return false;

				// A null and a non-null texture array never match; two non-null arrays match when
				// their lengths and each entry's name and clamp agree.
				if( customShaderModeTextures != null && obj.customShaderModeTextures == null )
					return false;
				if( customShaderModeTextures == null && obj.customShaderModeTextures != null )
					return false;
				if( customShaderModeTextures != null )
				{
					if( customShaderModeTextures.Length != obj.customShaderModeTextures.Length )
						return false;
					for( int n = 0; n < customShaderModeTextures.Length; n++ )
					{
						if( customShaderModeTextures[ n ].TextureName != obj.customShaderModeTextures[ n ].TextureName )
							return false;
						if( customShaderModeTextures[ n ].Clamp != obj.customShaderModeTextures[ n ].Clamp )
							return false;
					}
				}

				if( aspectRatio != obj.aspectRatio )
					return false;
				if( outGeometryScalingEnabled != obj.outGeometryScalingEnabled )
					return false;
				if( outGeometryScaling != obj.outGeometryScaling )
					return false;

				return true;
			}
		}

		/// <summary>
		/// Native renderable with its vertex data and material. lastReleaseRenderTime is stamped
		/// when it enters the pool and decides when ReleaseFreeItemGroup destroys it.
		/// </summary>
		class RenderableItem
		{
			public GuiItemRenderable* renderable;
			public VertexData vertexData;
			public _GuiRendererMaterial material;

			public float lastReleaseRenderTime;
		}

		/// <summary>
		/// Pool bucket; a renderable joins only the group whose shader file, texture count and
		/// buffer capacity equal its own.
		/// </summary>
		class FreeRenderableItemGroup
		{
			public string sourceFileName;
			public int textureCount;
			public int bufferVertexCount;

			public List<RenderableItem> list = new List<RenderableItem>();
		}

		/// <summary>
		/// Hooks the scene's render queue: when the overlay group starts, the owning screen
		/// renderer draws its items directly.
		/// </summary>
		class GuiRendererRenderQueueListener : RenderQueueListener
		{
			GuiRenderer owner;

			public GuiRendererRenderQueueListener( GuiRenderer owner )
			{
				this.owner = owner;
			}

			protected override void OnRenderQueueStarted( InternalRenderQueueGroupID queueGroupId, string invocation, ref bool skipThisInvocation )
			{
				if( queueGroupId == InternalRenderQueueGroupID.Overlay )
					owner.RenderImplementation();
			}
		}

		/// <summary>
		/// Draws screen items directly at the overlay stage, only for the viewport this renderer
		/// targets. Behind-scene items are skipped because _AddToRenderQueue queued them. With post
		/// effects on, every other item was queued too, so only the watermark is drawn. The first
		/// draw call receives first = true.
		/// </summary>
		void RenderImplementation()
		{
			Viewport currentViewport = SceneManager.Instance.GetCurrentViewport();
			if( currentViewport != viewportForScreenGuiRenderer )
				return;

			CheckStacksAreEmpty();

			//watermark
			Item watermarkItem = null;
			// When the watermark bindings report mode 0 and no screenshot is being taken, a quad
			// 128.5 pixels square is added at the top-right corner at 0.3 alpha. For a 1280 by 720
			// viewport it spans X 0.8996..1 and Y 0..0.1785.
			if( !RendererWorld.Instance.renderingForScreenShot && OgreInterop.WatermarkBindings.GetMode() == 0 )
			{
				Recti screenRect = viewportForScreenGuiRenderer.DimensionsInPixels;
				Vec2i screenSize = screenRect.Size;
				Vec2 vec = new Vec2( screenSize.X, screenRect.Size.Y );
				// Guards the pixel division against a zero-size viewport.
				if( vec.X == 0 )
					vec.X = 1;
				if( vec.Y == 0 )
					vec.Y = 1;
				Rect watermarkRect = new Rect( 1.0f - 128.5f / vec.X, 0, 1, 128.5f / vec.Y );
				float alpha = 0.3f;

				int itemCount = drawListItems.Count;

				string watermarkTextureName = EmbeddedImageLoader.GetFileName();
				Texture watermarkTexture = TextureManager.Instance.Load( watermarkTextureName, Texture.Type.Type2D, 0 );
				AddQuad(
					watermarkRect,
					new Rect( 0, 0, 1, 1 ),
					watermarkTexture,
					new ColorValue( 1, 1, 1, alpha ) );

				// The watermark item is known only if AddQuad actually appended one; AddQuad can
				// return early, for example while the device is lost.
				if( drawListItems.Count == itemCount + 1 )
					watermarkItem = drawListItems[ drawListItems.Count - 1 ];
			}

			bool needRenderBehindScene = false;
			if( applyPostEffectsToScreenRenderer )
				needRenderBehindScene = true;

			bool first = true;
			foreach( Item item in drawListItems )
			{
				if( !IsScreen || !item.renderBehindScene )
				{
					if( !needRenderBehindScene || item == watermarkItem )
					{
						foreach( RenderableItem renderableItem in item.renderableItems )
						{
							RendererWorld.Instance.sceneManager.GetCurrentRenderPassPointer();

							GuiItemRenderable* r = renderableItem.renderable;
							// The watermark is drawn with point filtering, then its material is
							// set back to linear filtering.
							if( item == watermarkItem )
							{
								Pass pass = renderableItem.material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];
								TextureUnitState textureUnitState = pass.TextureUnitStates[ 0 ];
								textureUnitState.SetTextureFiltering( FilterOptions.Point, FilterOptions.Point, FilterOptions.None );
							}

							GuiItemRenderable.RenderSystem_Render( r, (void*)currentViewport.nativeViewport, first );
							RendererWorld.Instance.perFrameStatistics.CountGuiBatch();

							if( item == watermarkItem )
							{
								Pass pass = renderableItem.material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];
								TextureUnitState textureUnitState = pass.TextureUnitStates[ 0 ];
								textureUnitState.SetTextureFiltering( FilterOptions.Linear, FilterOptions.Linear, FilterOptions.None );
							}

							first = false;
						}
					}
				}
			}

			RenderSystem.Instance.EndProfileEvent();
		}

		/// <summary>
		/// Returns each renderable of an item to the pool, or destroys it when pooling is not
		/// possible.
		/// </summary>
		void FreeCache2( Item item )
		{
			foreach( RenderableItem renderableItem in item.renderableItems )
				ReleaseRenderableItem( renderableItem );
		}

		/// <summary>
		/// Releases every item left in the four caches; at flush time these are the previous
		/// frame's items that no Add call reused.
		/// </summary>
		void FreeCache()
		{
			//free cached quad items
			foreach( Item item in quadItems.Values )
				FreeCache2( item );
			quadItems.Clear();

			//free cached text items
			foreach( Item item in textItems.Values )
				FreeCache2( item );
			textItems.Clear();

			//free cached line items
			foreach( Item item in linesItems.Values )
				FreeCache2( item );
			linesItems.Clear();

			//free cached triangles items
			foreach( Item item in trianglesItems.Values )
				FreeCache2( item );
			trianglesItems.Clear();
		}

		/// <summary>
		/// Destroys pooled renderables released neither at the current nor at the previous frame
		/// render time, keeping those from the last two frames for reuse. Groups that become empty
		/// are removed. A group's list is rebuilt only when something in it must go.
		/// </summary>
		void ReleaseFreeItemGroup()
		{
			for( int n = 0; n < freeRenderableItems.Count; n++ )
			{
				FreeRenderableItemGroup group = freeRenderableItems[ n ];

				bool haveToCleanup = false;
				foreach( RenderableItem r in group.list )
				{
					bool cond = ( r.lastReleaseRenderTime != RendererWorld.Instance.FrameRenderTime ) &&
									  !( r.lastReleaseRenderTime == RendererWorld.Instance.PreviousFrameRenderTime );
					if( cond )
					{
						haveToCleanup = true;
						break;
					}
				}

				if( haveToCleanup )
				{
					List<RenderableItem> newList = new List<RenderableItem>( group.list.Count );

					foreach( RenderableItem r in group.list )
					{
						bool cond = ( r.lastReleaseRenderTime != RendererWorld.Instance.FrameRenderTime ) &&
										  !( r.lastReleaseRenderTime == RendererWorld.Instance.PreviousFrameRenderTime );
						if( cond )
							DestroyRenderableItem( r );
						else
							newList.Add( r );
					}

					group.list = newList;
				}

				if( group.list.Count == 0 )
				{
					freeRenderableItems.RemoveAt( n );
					// Step back so the loop revisits the index that now holds the next group.
					n--;
				}
			}
		}

		/// <summary>
		/// End-of-frame step. It checks that the stacks are balanced, sends leftover cache entries
		/// to the pool, makes this frame's draw list the new cache, and destroys stale pool
		/// entries. When two drawn items have equal keys only the first is cached, and the other's
		/// renderables are released.
		/// </summary>
		internal void FlushItems()
		{
			CheckStacksAreEmpty();
			FreeCache();

			//move drawn items to cache
			foreach( Item item in drawListItems )
			{
				QuadItemKey quadKey = item.itemKey as QuadItemKey;
				if( quadKey != null )
				{
					if( !quadItems.ContainsKey( quadKey ) )
						quadItems.Add( quadKey, item );
					else
						FreeCache2( item );
					continue;
				}

				TextItemKey textKey = item.itemKey as TextItemKey;
				if( textKey != null )
				{
					if( !textItems.ContainsKey( textKey ) )
						textItems.Add( textKey, item );
					else
						FreeCache2( item );
					continue;
				}

				LineItemKey lineKey = item.itemKey as LineItemKey;
				if( lineKey != null )
				{
					if( !linesItems.ContainsKey( lineKey ) )
						linesItems.Add( lineKey, item );
					else
						FreeCache2( item );
					continue;
				}

				TrianglesItemKey trianglesKey = item.itemKey as TrianglesItemKey;
				if( trianglesKey != null )
				{
					if( !trianglesItems.ContainsKey( trianglesKey ) )
						trianglesItems.Add( trianglesKey, item );
					else
						FreeCache2( item );
				}
			}
			drawListItems.Clear();

			ReleaseFreeItemGroup();
		}

		/// <summary>
		/// Flushes, then empties the caches and destroys every pooled renderable, so the renderer
		/// holds no renderables afterwards.
		/// </summary>
		internal void FlushAll()
		{
			FlushItems();
			FreeCache();

			foreach( FreeRenderableItemGroup group in freeRenderableItems )
			{
				foreach( RenderableItem renderableItem in group.list )
					DestroyRenderableItem( renderableItem );
				group.list.Clear();
			}
			freeRenderableItems.Clear();
		}

		/// <summary>
		/// Linear search over groups; there is one group per distinct combination of shader file,
		/// texture count and capacity requested so far.
		/// </summary>
		FreeRenderableItemGroup FindFreeRenderableItemGroup( string sourceFileName, int textureCount, int bufferVertexCount )
		{
			for( int n = 0; n < freeRenderableItems.Count; n++ )
			{
				FreeRenderableItemGroup group = freeRenderableItems[ n ];
				if( group.bufferVertexCount == bufferVertexCount &&
					 group.sourceFileName == sourceFileName && group.textureCount == textureCount )
					return group;
			}

			return null;
		}

		/// <summary>
		/// Ensures a group exists for the requested shape, which ReleaseRenderableItem later needs
		/// in order to pool the item. With caching on it takes the most recently released
		/// renderable, otherwise it creates one.
		/// </summary>
		RenderableItem GetFreeRenderableItem( string sourceFileName, int textureCount, int bufferVertexCount )
		{
			FreeRenderableItemGroup group = FindFreeRenderableItemGroup( sourceFileName, textureCount, bufferVertexCount );
			if( group == null )
			{
				group = new FreeRenderableItemGroup();
				group.sourceFileName = sourceFileName;
				group.textureCount = textureCount;
				group.bufferVertexCount = bufferVertexCount;
				freeRenderableItems.Add( group );
			}

			RenderableItem item;
			if( group.list.Count != 0 && enableCache )
			{
				item = group.list[ group.list.Count - 1 ];
				group.list.RemoveAt( group.list.Count - 1 );
			}
			else
				item = CreateRenderableItem( sourceFileName, textureCount, bufferVertexCount );

			return item;
		}

		/// <summary>
		/// Reads the group shape back from the renderable's own material and buffer and clears its
		/// textures. It then pools it stamped with the current frame time, or destroys it when
		/// caching is off or no group exists.
		/// </summary>
		void ReleaseRenderableItem( RenderableItem renderableItem )
		{
			//move to free items group cache
			string sourceFileName = renderableItem.material.SourceFileName;
			int textureCount = renderableItem.material.TextureCount;
			int bufferVertexCount = renderableItem.vertexData.VertexBufferBinding.GetBuffer( 0 ).VertexCount;

			PreareItemRenderableObjectsForPushToPool( renderableItem );

			FreeRenderableItemGroup group = FindFreeRenderableItemGroup( sourceFileName, textureCount, bufferVertexCount );
			if( group != null && enableCache )
			{
				renderableItem.lastReleaseRenderTime = RendererWorld.Instance.FrameRenderTime;
				group.list.Add( renderableItem );
				return;
			}

			DestroyRenderableItem( renderableItem );
		}

		/// <summary>
		/// True while Add calls have queued items that FlushItems has not yet moved into the
		/// caches.
		/// </summary>
		internal bool HasPendingItems()
		{
			return drawListItems.Count != 0;
		}

		public bool EnableCache
		{
			get { return enableCache; }
			set { enableCache = value; }
		}

		/// <summary>
		/// Checks only this frame's draw list, not the caches, for quads, text fonts or triangles
		/// using texture; lines are never textured. A null texture returns false.
		/// </summary>
		public bool IsTextureCurrentlyIsUse( Texture texture )
		{
			if( texture == null )
				return false;

			foreach( Item item in drawListItems )
			{
				QuadItemKey qKey = item.itemKey as QuadItemKey;
				if( qKey != null && qKey.texture == texture )
					return true;

				TextItemKey tKey = item.itemKey as TextItemKey;
				if( tKey != null && tKey.font != null && tKey.font.IsUseTexture( texture ) )
					return true;

				TrianglesItemKey triKey = item.itemKey as TrianglesItemKey;
				if( triKey != null && triKey.texture == texture )
					return true;
			}

			return false;
		}
	}
}
