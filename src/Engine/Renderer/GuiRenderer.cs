/*
 * Collects 2D GUI elements each frame (quads, text, lines, triangle sets and ellipses built from
 * triangles) in a space running from (0,0) at the top left to (1,1) at the bottom right, clips
 * them against a stack of clip rectangles, converts them to -1..1 with Y flipped, and writes them
 * into small GPU vertex buffers. Every Add call builds a key from the element and the current
 * render state. If the previous frame cached that key, its buffers are reused; otherwise a
 * renderable is taken from a pool of free ones or created. FrameEnded moves this frame's items
 * into the per-kind caches, returns unused cached items to the pool and destroys pooled
 * renderables idle for two frames. A screen renderer draws from an Overlay render queue listener,
 * while a scene-node renderer submits everything through _AddToRenderQueue; every push/pop state
 * stack must be balanced before rendering or FrameEnded runs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Engine.MathEx;
using Engine.Utils;
using Engine.FileSystem;
using System.Reflection;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents simple GUI renderer.
	/// </summary>
	///	<remarks>
	///	As a coordinates system uses range from minimum to maximum Vec2.One corners. Y axis is from top to bottom. 
	///	Origin position is left top corner.
	/// Added elements are cached between frames. Try <b>EnableCache</b> flag = false to disable caching.
	/// </remarks>
	[LogicSystemBrowsable( true )]
	public sealed class GuiRenderer : IDisposable
	{
		///<summary>
		///Describes blending(alpha channel) types of rendering.
		///</summary>
		public enum BlendingTypes
		{
			/// <summary>
			/// Uses default blending mode, when result color = source_color * source_alpha + destination_color * (1 - source_alpha);
			/// </summary>
			AlphaBlend,
			/// <summary>
			/// Uses "add" blending mode, when result color = destination_color + source_color * source_alpha;
			/// </summary>
			AlphaAdd,
		}

		///<summary>
		///Describes filtering type for texture rendering.
		///</summary>
		public enum TextureFilteringModes
		{
			/// <summary>
			/// Uses point filtering mode.
			/// </summary>
			Point,
			/// <summary>
			/// Uses linear filtering mode.
			/// </summary>
			Linear
		}

		/// <summary>
		/// Two triangles of three vertices make one quad; PrepareBufferVertex fills exactly these
		/// six slots, with slots 3 and 5 repeating 2 and 0.
		/// </summary>
		const int QuadBufferVertexCount = 6;
		/// <summary>
		/// Capacity of one text vertex buffer: 300 / 6 = 50 glyph quads per renderable before
		/// AddText starts another renderable.
		/// </summary>
		const int TextBufferVertexCount = 300;
		/// <summary>
		/// A line is a single two-vertex LineList primitive.
		/// </summary>
		const int LineBufferVertexCount = 2;

		/// <summary>
		/// Shader used for every element unless a custom shader mode is pushed; the shader file
		/// name also selects the free-pool group and is part of every cache key.
		/// </summary>
		const string shaderFileName = "Base\\Shaders\\GuiRendering.cg_hlsl";

		////////////////////////////////////////

		[StructLayout( LayoutKind.Sequential )]
		struct BufferVertex
		{
			/// <summary>
			/// Sequential layout gives 12 bytes of position, 4 of packed color and 8 of texture
			/// coordinate, 24 bytes in all, matching offsets 0, 12 and 16 declared in
			/// CreateRenderableItem; reordering these fields breaks that match.
			/// </summary>
			public Vec3 position;
			/// <summary>
			/// Color already packed by RenderSystem.ConvertColorValue, so it is written to the GPU
			/// as is.
			/// </summary>
			public uint color;
			public Vec2 texCoord;
		}

		//

		GuiRendererRenderQueueListener renderQueueListener;

		/// <summary>
		/// True for a screen renderer, false for one that renders into a scene node; it gates
		/// border widening, pixel snapping, render queue choice and the third texture filter
		/// option.
		/// </summary>
		internal bool renderingLocale;

		float aspectRatio = 1;
		/// <summary>
		/// Reciprocal of AspectRatio, e.g. 1.6 gives 0.625; it keeps its previous value when
		/// AspectRatio is set to zero.
		/// </summary>
		internal float realisticAspectRatio = 1;

		/// <summary>
		/// Set by the screen constructor and ChangeViewport; RenderFromQueue draws only when the
		/// scene manager's current viewport is this one.
		/// </summary>
		Viewport viewportForScreenGuiRenderer;
		SceneNode sceneNodefor3dInGameGui;

		/// <summary>
		/// Used by every text method when the font passed is null or disposed; loaded in Register.
		/// </summary>
		Font defaultFont;

		/// <summary>
		/// When true, the Overlay listener draws nothing and _AddToRenderQueue submits every item
		/// instead of only behind-scene ones.
		/// </summary>
		bool applyPostEffectsToScreenRenderer;

		/// <summary>
		/// Each pushable state keeps a stack plus a cached current value; when its stack empties,
		/// the current value falls back to a fixed default (false, AlphaBlend, no custom shader,
		/// Linear).
		/// </summary>
		Stack<bool> renderBehindSceneStack = new Stack<bool>();
		bool currentRenderBehindScene;
		Stack<BlendingTypes> blendingTypesStack = new Stack<BlendingTypes>();
		BlendingTypes currentBlendingType;
		Stack<CustomShaderModeItem> customShaderModesStack = new Stack<CustomShaderModeItem>();
		CustomShaderModeItem currentCustomShaderMode;

		/// <summary>
		/// Native block allocated in the constructor and passed to every C.CO.New call this
		/// renderer makes; Dispose frees it only after ClearAllContent has deleted those
		/// renderables.
		/// </summary>
		unsafe C.CO.GuiRendererData* guiRendererDataMemory;

		/// <summary>
		/// Guards Dispose so the release steps run once.
		/// </summary>
		bool disposed;

		/// <summary>
		/// When enabled, every written position v becomes v * scale + offset after the -1..1
		/// conversion; all three values are part of every cache key.
		/// </summary>
		bool outGeometryTransformEnabled;
		Vec2 outGeometryTransformScale;
		Vec2 outGeometryTransformOffset;

		///////////////////////////////////////////

		Stack<Rect> clipRectanglesStack = new Stack<Rect>();

		/// <summary>
		/// Current mode is read by SetMaxUsingTexture for texture unit 0 when a renderable is
		/// filled.
		/// </summary>
		Stack<TextureFilteringModes> textureFilteringModeStack = new Stack<TextureFilteringModes>();

		TextureFilteringModes currentTextureFilteringMode = TextureFilteringModes.Linear;


		/// <summary>
		/// Scratch lists that AddTriangles alternates between across the four edge-clipping stages;
		/// cleared before and after each use so no vertices linger between calls.
		/// </summary>
		List<TriangleVertex> triangleVertices1 = new List<TriangleVertex>();
		List<TriangleVertex> triangleVertices2 = new List<TriangleVertex>();

		///////////////////

		Dictionary<QuadItemKey, Item> hashedQuadItems = new Dictionary<QuadItemKey, Item>( new QuadItemKeyComparer() );
		/// <summary>
		/// Caches of items drawn in the previous frame, one per element kind, keyed by the full
		/// element description; an Add call that finds its key removes the entry and reuses its
		/// buffers. The comparers return each key's precomputed hashCode.
		/// </summary>
		Dictionary<TextItemKey, Item> hashedTextItems = new Dictionary<TextItemKey, Item>( new TextItemKeyComparer() );
		Dictionary<LineItemKey, Item> hashedLineItems = new Dictionary<LineItemKey, Item>( new LineItemKeyComparer() );
		Dictionary<TrianglesItemKey, Item> hashedTrianglesItems = new Dictionary<TrianglesItemKey, Item>( new TrianglesItemKeyComparer() );

		/// <summary>
		/// Items added during the current frame, in draw order; rendering walks this list, and
		/// FrameEnded moves its items into the caches.
		/// </summary>
		List<Item> itemsList = new List<Item>();

		/// <summary>
		/// Pool of idle renderables, grouped by shader file, texture count and buffer vertex count,
		/// because a renderable can only serve elements with the same three values.
		/// </summary>
		List<FreeRenderableItemGroup> freeRenderableItemGroupList = new List<FreeRenderableItemGroup>();

		/// <summary>
		/// When false, cache lookups are skipped, the pool is neither taken from nor returned to,
		/// and every element gets freshly created renderables.
		/// </summary>
		bool enableCache = true;

		//

		class CustomShaderModeItem
		{
			/// <summary>
			/// Snapshot of one PushCustomShaderMode call; the arrays are copies of the caller's
			/// lists, and either may be null.
			/// </summary>
			public string sourceFileName;
			public CustomShaderModeTexture[] additionalTextures;
			public CustomShaderModeParameter[] parameters;
		}

		/// <summary>
		/// One GPU draw: the C.CO pointer together with its own vertex data and its own material,
		/// reused through the free pool.
		/// </summary>
		class RenderableItem
		{
			public unsafe C.CO* renderable;
			public VertexData vertexData;
			public _GuiRendererMaterial material;
			/// <summary>
			/// FrameRenderTime at the moment the renderable entered the pool;
			/// ClearFreeRenderableItemGroups destroys it once this matches neither the current nor
			/// the previous frame time.
			/// </summary>
			public float lastReleaseRenderTime;
		}

		class GuiRendererRenderQueueListener : RenderQueueListener
		{
			GuiRenderer owner;

			public GuiRendererRenderQueueListener( GuiRenderer owner )
			{
				this.owner = owner;
			}

			protected override void OnRenderQueueStarted( InternalRenderQueueGroupID queueGroupId, string invocation, ref bool skipThisInvocation )
			{
				// Only the start of the Overlay group triggers drawing; every other group start is
				// ignored.
				if( queueGroupId == InternalRenderQueueGroupID.Overlay )
					owner.RenderFromQueue();
			}
		}

		/// <summary>
		/// One wrapped line from AddTextWordWrap; alignByWidth is set only on lines broken for
		/// width, so newline breaks and the final line keep the requested horizontal alignment.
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
		/// Defines structure of vertices per triangle for <see cref="AddTriangles(IList{TriangleVertex})"/> method call.
		/// </summary>
		public struct TriangleVertex
		{
			/// <summary>
			/// Position uses the same 0..1, top-left-origin space as the other Add methods;
			/// AddTrianglesInternal converts it to -1..1.
			/// </summary>
			Vec2 _position;
			ColorValue _color;
			Vec2 _texCoord;

			/// <summary>
			/// The default constructor.
			/// </summary>
			/// <param name="position">Specifies position of the vertex.</param>
			/// <param name="color">Specifies a color of the the vertex.</param>
			/// <param name="texCoord">Specifies a texture coordinate of the vertex.</param>
			public TriangleVertex( Vec2 position, ColorValue color, Vec2 texCoord )
			{
				_position = position;
				_color = color;
				_texCoord = texCoord;
			}

			/// <summary>
			/// A constructor wich zero texture coordinate.
			/// </summary>
			/// <param name="position"></param>
			/// <param name="color"></param>
			public TriangleVertex( Vec2 position, ColorValue color )
			{
				_position = position;
				_color = color;
				_texCoord = Vec2.Zero;
			}

			/// <summary>
			/// Gets and sets position of the vertex.
			/// </summary>
			public Vec2 Position
			{
				get { return _position; }
				set { _position = value; }
			}

			/// <summary>
			/// Gets and sets color of the vertex.
			/// </summary>
			public ColorValue Color
			{
				get { return _color; }
				set { _color = value; }
			}

			/// <summary>
			/// Gets and sets texture coordinate of the vertex.
			/// </summary>
			public Vec2 TexCoord
			{
				get { return _texCoord; }
				set { _texCoord = value; }
			}
		}

		///<summary>
		///Defines structure of parameters for <see cref="GuiRenderer.PushCustomShaderMode(string, IList{CustomShaderModeTexture}, IList{CustomShaderModeParameter})"/> method call.
		///</summary>
		public struct CustomShaderModeParameter
		{
			string name;
			Vec4 value;

			/// <summary>
			/// Name and value passed to the material's SetGpuParameter for every item added while
			/// the mode is current.
			/// </summary>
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
		/// Describes one extra texture for a custom shader mode; SetMaxUsingTexture binds these to
		/// texture units 1 and up in array order, and an empty name falls back to the white
		/// texture.
		/// </summary>
		public struct CustomShaderModeTexture
		{
			string textureName;
			bool clamp;
			TextureFilteringModes filteringMode;

			public CustomShaderModeTexture( string textureName, bool clamp, TextureFilteringModes filteringMode )
			{
				this.textureName = textureName;
				this.clamp = clamp;
				this.filteringMode = filteringMode;
			}

			/// <summary>
			/// Filtering defaults to Linear when not given.
			/// </summary>
			public CustomShaderModeTexture( string textureName, bool clamp )
			{
				this.textureName = textureName;
				this.clamp = clamp;
				filteringMode = TextureFilteringModes.Linear;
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

			public TextureFilteringModes FilteringMode
			{
				get { return filteringMode; }
				set { filteringMode = value; }
			}
		}

		/// <summary>
		/// Unit of caching: one drawn element with its key and the renderables holding its vertex
		/// data.
		/// </summary>
		class Item
		{
			public ItemKey itemKey;

			/// <summary>
			/// One renderable for quads, lines and triangles; for text, one per batch of up to 50
			/// glyphs for each font texture used.
			/// </summary>
			public RenderableItem[] renderableItems;

			/// <summary>
			/// Copied from the current render-behind-scene value on every Add, so a cached item
			/// follows the state current when it is added again.
			/// </summary>
			public bool renderBehindScene;
		}

		/// <summary>
		/// One pool bucket; a renderable returns only to the bucket whose three values match its
		/// own material and buffer.
		/// </summary>
		class FreeRenderableItemGroup
		{
			public string sourceFileName;
			public int textureCount;
			public int bufferVertexCount;

			public List<RenderableItem> list = new List<RenderableItem>();
		}

		///////////////////////////////////

		abstract class ItemKey
		{
			/// <summary>
			/// Render state shared by every key kind; any difference here means different buffers
			/// or material setup, so it takes part in equality.
			/// </summary>
			public Rect clipRectangle;
			public string sourceFileName;
			public int textureCount;
			public CustomShaderModeTexture[] customShaderModeTextures;
			public float aspectRatio;
			public bool outGeometryTransformEnabled;
			public Vec2 outGeometryTransformScale;
			public Vec2 outGeometryTransformOffset;

			/// <summary>
			/// Set once by CalculateHashCode after all fields are filled and returned by the
			/// comparers; changing a field afterwards without recomputing leaves the key under a
			/// stale hash.
			/// </summary>
			public int hashCode;

			/// <summary>
			/// Compares the shared state; custom textures are compared element by element on name
			/// and clamp, and a null array only equals another null array.
			/// </summary>
			protected bool IsEqualGeneral( ItemKey obj )
			{
				if( clipRectangle != obj.clipRectangle )
					return false;

				if( sourceFileName != obj.sourceFileName )
					return false;
				if( textureCount != obj.textureCount )
					return false;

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

				if( outGeometryTransformEnabled != obj.outGeometryTransformEnabled )
					return false;
				if( outGeometryTransformScale != obj.outGeometryTransformScale )
					return false;
				if( outGeometryTransformOffset != obj.outGeometryTransformOffset )
					return false;

				return true;
			}

			/// <summary>
			/// Each kind hashes a few cheap fields and leaves the rest to its IsEqual.
			/// </summary>
			public abstract void CalculateHashCode();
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
		/// Cache key for one quad; rectangle and textureCoordRectangle hold the values after
		/// AddQuad's border widening, not the caller's originals.
		/// </summary>
		class QuadItemKey : ItemKey
		{
			public Rect rectangle;
			public Rect textureCoordRectangle;
			public Texture texture;
			/// <summary>
			/// Packed color, so two ColorValues that pack to the same value share a cache entry.
			/// </summary>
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
				// Hash mixes rectangle, texture and texture rectangle only; color, clamp and
				// shared state are left to IsEqual.
				hashCode = rectangle.GetHashCode();
				// A null texture (plain colored quad) adds nothing to the hash.
				if( texture != null )
					hashCode ^= texture.GetHashCode();
				hashCode ^= textureCoordRectangle.GetHashCode();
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

		class TextItemKey : ItemKey
		{
			public Font font;
			public string text;
			/// <summary>
			/// Position after alignment offsets, so the same text at one point with different
			/// alignments gets different keys.
			/// </summary>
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
				// text is never null here because AddText returns early on null or empty text.
				hashCode = text.GetHashCode() ^ startPosition.GetHashCode();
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

		class LineItemKey : ItemKey
		{
			/// <summary>
			/// Endpoints after clipping against the clip rectangle, in 0..1 space.
			/// </summary>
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

		class TrianglesItemKey : ItemKey
		{
			/// <summary>
			/// Copy of the vertices after clipping; IsEqual compares every position, color and
			/// texture coordinate in order.
			/// </summary>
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
				// Hashes only the first vertex position; the array always has at least one entry
				// because empty lists return before a key is built.
				hashCode = vertices[ 0 ].Position.GetHashCode();
			}
		}

		//

		/// <summary>
		/// Initializes a new instance of the GuiRenderer class.
		/// </summary>
		/// <param name="viewportForScreenGuiRenderer">Specifies the viewport to render.</param>
		///<remarks>
		///Class automatically register self into rendering system, and unregister on <see cref="GuiRenderer.Dispose"/> call .
		///</remarks>
		public unsafe GuiRenderer( Viewport viewportForScreenGuiRenderer )
		{
			// Screen renderer: Register adds the Overlay listener because this flag is set first.
			renderingLocale = true;
			this.viewportForScreenGuiRenderer = viewportForScreenGuiRenderer;

			// Register loads the default font and hooks render events before the renderer joins
			// RendererWorld's list.
			Register();

			RendererWorld.Instance.guiRenderers.Add( this );

			// One data block per renderer; the screen form stores no scene node pointer in it.
			guiRendererDataMemory = (C.CO.GuiRendererData*)(void*)NativeUtils.Alloc( NativeMemoryAllocationType.Default, sizeof( C.CO.GuiRendererData ) );
			guiRendererDataMemory->sceneNodefor3dInGameGui = null;
		}

		///<summary>
		///Initializes a new instance of the GuiRenderer class for 3d in game gui rendering.
		///</summary>
		///<param name="sceneNodeFor3dInGameGuiRenderer">Specifies the node to attach texture with rendered 3d gui.</param>
		///<remarks>
		///Class automatically register self into rendering system, and unregister on <see cref="GuiRenderer.Dispose"/> call .
		///</remarks>
		public unsafe GuiRenderer( SceneNode sceneNodeFor3dInGameGuiRenderer )
		{
			// Scene-node renderer: no Overlay listener is registered, so its items reach the
			// screen only through _AddToRenderQueue.
			renderingLocale = false;
			sceneNodefor3dInGameGui = sceneNodeFor3dInGameGuiRenderer;

			Register();

			RendererWorld.Instance.guiRenderers.Add( this );

			guiRendererDataMemory = (C.CO.GuiRendererData*)(void*)NativeUtils.Alloc( NativeMemoryAllocationType.Default, sizeof( C.CO.GuiRendererData ) );
			// Unlike the screen constructor, the block carries the node's sceneNodeData.
			guiRendererDataMemory->sceneNodefor3dInGameGui = sceneNodeFor3dInGameGuiRenderer.sceneNodeData;
		}


		/// <summary>
		/// Change viewport when rendering.
		/// </summary>
		/// <param name="newViewport"></param>
		public void ChangeViewport( Viewport newViewport )
		{
			// Only a screen renderer has a viewport; Log.Fatal is called for a scene-node
			// renderer.
			if( !renderingLocale )
				Log.Fatal( "GuiRenderer: ChangeViewport: Unable to change viewport for 3D gui." );

			this.viewportForScreenGuiRenderer = newViewport;
		}

		/// <summary>
		/// Set viewport aspect ratio.
		/// </summary>
		public float AspectRatio
		{
			get { return aspectRatio; }
			set
			{
				aspectRatio = value;
				// Zero is still stored as AspectRatio but skipped for the reciprocal to avoid
				// dividing by zero.
				if( aspectRatio != 0.0f )
					realisticAspectRatio = 1 / aspectRatio;
			}
		}

		/// <summary>
		/// Unregisters GUI renderer from rendering system and free resources.
		/// </summary>
		public unsafe void Dispose()
		{
			if( !disposed )
			{
				// Disposing after RendererWorld has shut down is reported through Log.Fatal, since
				// the steps below go through RendererWorld.Instance.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );

				// Runs before the native block is freed so every renderable given
				// guiRendererDataMemory is deleted first; it also runs FrameEnded, which requires
				// all push/pop stacks to be empty.
				ClearAllContent();

				if( guiRendererDataMemory != null )
				{
					NativeUtils.Free( (IntPtr)guiRendererDataMemory );
					guiRendererDataMemory = null;
				}

				RendererWorld.Instance.guiRenderers.Remove( this );

				Unregister();
				disposed = true;
			}

			// Reached on every call, including repeated ones after disposal.
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Prepares a renderable's material for one element: sets the primitive type and configures
		/// every texture unit of the first pass. Unit 0 gets the element's texture and clamp with
		/// the current filtering mode; units 1 and up take additionalTextures[n - 1], which relies
		/// on the material having 1 + additionalTextures.Length units, as the texture count used to
		/// pick the renderable is computed that way.
		/// </summary>
		unsafe void SetMaxUsingTexture( RenderableItem renderableItem, RenderOperationType actionType, Texture texture, bool clamp )
		{
			Pass pass = renderableItem.material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];

			C.CO.SetRenderOperationType( renderableItem.renderable, actionType );

			//setup textures
			for( int n = 0; n < pass.TextureUnitStates.Length; n++ )
			{
				TextureUnitState state = pass.TextureUnitStates[ n ];

				string textureName;
				bool textureClamp;
				TextureFilteringModes textureFilteringMode;

				if( n == 0 )
				{
					textureName = texture != null ? texture.Name : null;
					textureClamp = clamp;
					textureFilteringMode = currentTextureFilteringMode;
				}
				else
				{
					CustomShaderModeTexture t = currentCustomShaderMode.additionalTextures[ n - 1 ];

					textureName = t.TextureName;
					textureClamp = t.Clamp;
					textureFilteringMode = t.FilteringMode;
				}

				// An empty or null name binds the white texture, so unit 0 always has a texture,
				// including for plain colored quads and lines.
				if( !string.IsNullOrEmpty( textureName ) )
					state.SetTextureName( textureName );
				else
					state.SetTextureName( "Base\\Shaders\\White.jpg" );
				// Clamp keeps coordinates beyond 0..1 at the edge texels; Wrap lets a texture
				// rectangle past 1 tile or scroll the image.
				state.SetTextureAddressingMode( textureClamp ? TextureAddressingMode.Clamp : TextureAddressingMode.Wrap );

				FilterOptions textureFilteringMode2 = textureFilteringMode == TextureFilteringModes.Linear ? FilterOptions.Linear : FilterOptions.Point;

				// Screen GUI uses no third filter option; scene GUI uses Linear when the default
				// anisotropy is 1 and Anisotropic otherwise.
				FilterOptions anisotropy;
				if( renderingLocale )
					anisotropy = FilterOptions.None;
				else
					anisotropy = MaterialManager.Instance.DefaultAnisotropy == 1 ? FilterOptions.Linear : FilterOptions.Anisotropic;

				state.SetTextureFiltering( textureFilteringMode2, textureFilteringMode2, anisotropy );
			}
		}

		/// <summary>
		/// Applies the state that is not part of the cache key to every renderable of an item:
		/// blend factors from currentBlendingType, the custom shader parameters, and the
		/// render-behind-scene flag. It is called for both new and reused items, so a cached item
		/// takes whatever state is current at its Add call.
		/// </summary>
		void ApplyBlendingType( Item item )
		{
			foreach( RenderableItem renderableItem in item.renderableItems )
			{
				Pass pass = renderableItem.material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];

				switch( currentBlendingType )
				{
				case BlendingTypes.AlphaBlend:
					// AlphaBlend: result = source * alpha + destination * (1 - alpha).
					pass.SourceBlendFactor = SceneBlendFactor.SourceAlpha;
					pass.DestBlendFactor = SceneBlendFactor.OneMinusSourceAlpha;
					break;
				case BlendingTypes.AlphaAdd:
					// AlphaAdd: result = destination + source * alpha.
					pass.SourceBlendFactor = SceneBlendFactor.SourceAlpha;
					pass.DestBlendFactor = SceneBlendFactor.One;
					break;
				}

				if( currentCustomShaderMode != null && currentCustomShaderMode.parameters != null )
				{
					foreach( CustomShaderModeParameter param in currentCustomShaderMode.parameters )
						renderableItem.material.SetGpuParameter( param.Name, param.Value );
				}
			}

			item.renderBehindScene = currentRenderBehindScene;
		}

		/// <summary>
		/// Points every texture unit at an empty name before the renderable enters the pool,
		/// dropping its references to textures it no longer draws.
		/// </summary>
		void ClearMaxUsingTexture( RenderableItem renderableItem )
		{
			Pass pass = renderableItem.material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];

			//set emptyTexture for clear texture references
			foreach( TextureUnitState state in pass.TextureUnitStates )
			{
				state.SetTextureName( "" );
			}
		}

		/////////////////////////////////////////


		FreeRenderableItemGroup GetFreeRenderableItemGroup( string renderOpSourceFileName, int renderOpUsingTextureCount, int renderOpBufferVertexCount )
		{
			// Linear search for the pool group with matching vertex count, shader file and texture
			// count; returns null when none exists.
			for( int n = 0; n < freeRenderableItemGroupList.Count; n++ )
			{
				FreeRenderableItemGroup item = freeRenderableItemGroupList[ n ];

				if( item.bufferVertexCount == renderOpBufferVertexCount &&
					item.sourceFileName == renderOpSourceFileName &&
					item.textureCount == renderOpUsingTextureCount )
				{
					return item;
				}
			}

			return null;
		}


		/// <summary>
		/// Takes the most recently pooled renderable for these parameters, or creates one when the
		/// group is empty or caching is off; the group is created when missing so
		/// FreeRenderableItem can later return the renderable to it.
		/// </summary>
		RenderableItem GetRenderableItem( string renderOpSourceFileName, int renderOpUsingTextureCount, int renderOpBufferVertexCount )
		{
			FreeRenderableItemGroup group = GetFreeRenderableItemGroup( renderOpSourceFileName, renderOpUsingTextureCount, renderOpBufferVertexCount );
			//find exists or create new group
			if( group == null )
			{
				group = new FreeRenderableItemGroup();
				group.sourceFileName = renderOpSourceFileName;
				group.textureCount = renderOpUsingTextureCount;
				group.bufferVertexCount = renderOpBufferVertexCount;
				freeRenderableItemGroupList.Add( group );
			}

			//load free renderable item or create new
			RenderableItem outItem;
			if( group.list.Count != 0 && enableCache == true )
			{
				outItem = group.list[ group.list.Count - 1 ];
				group.list.RemoveAt( group.list.Count - 1 );
			}
			else
			{
				outItem = CreateRenderableItem( renderOpSourceFileName, renderOpUsingTextureCount, renderOpBufferVertexCount );
			}
			return outItem;
		}

		void FreeRenderableItem( RenderableItem item )
		{
			// Reads the grouping values back from the renderable itself, so it returns to the
			// group it was taken for.
			string sourceFileName = item.material.SourceFileName;
			int usingTextureCount = item.material.TextureCount;
			int bufferVertexCount = item.vertexData.VertexBufferBinding.GetBuffer( 0 ).VertexCount;

			ClearMaxUsingTexture( item );

			FreeRenderableItemGroup group = GetFreeRenderableItemGroup( sourceFileName, usingTextureCount, bufferVertexCount );
			// If the group was removed after emptying, or caching is off, the renderable is
			// destroyed instead of pooled.
			if( group != null && enableCache == true )
			{
				// Stamped with the current frame time so ClearFreeRenderableItemGroups keeps it
				// for this frame and the next.
				item.lastReleaseRenderTime = RendererWorld.Instance.FrameRenderTime;
				group.list.Add( item );
			}
			else
			{
				DestroyRenderableItem( item );
			}
		}

		///<summary>
		///Adds new quad to the renderer.
		///</summary>
		///<param name="rectangle">The rectangle specifying quad bounds in range (0;0)-(1;1)</param>
		///<param name="textureCoordRectangle">The rectangle specifying current element's texture coords in range (0;0)-(1;1)</param>
		///<param name="texture">A texture to use.</param>
		///<param name="clamp">If it's true, so current texture would be clamped.</param>
		///<param name="color">A color of the rectangle.</param>
		///<remarks>
		///A texture coords rectangle can also used to flip a texture by specifying of inverted texture coords: right instead of left, top instead of bottom.
		///That coords rectangle can also used to scroll texture on element, if coords rectangle left or top parameters exceeded 1.
		///</remarks>
		public unsafe void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture, ColorValue color, bool clamp )
		{
			// Skips all work while the device is lost or the render system is null; nothing
			// reaches itemsList in those frames.
			if( RenderSystem.Instance.IsDeviceLost() )
				return;
			if( RenderSystem.Instance.IsNULLRenderingSystem() )
				return;

			Rect clipRectangle;
			GetClipRectangle( out clipRectangle );

			// For a screen renderer outside post-effect mode, a clip edge lying exactly on a
			// screen border is pushed 0.05 outward, so the later widening of border quads to -0.02
			// and 1.02 stays inside the clip rectangle.
			if( renderingLocale && !RendererWorld.Instance.framePostEffectsMode && !clipRectangle.IsCleared() )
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

			// With a clip rectangle, quads that do not touch it are dropped; without one, a screen
			// renderer drops quads lying wholly outside 0..1.
			if( !clipRectangle.IsCleared() )
			{
				//full clipping
				if( !clipRectangle.IsIntersectsRect( ref rectangle ) )
					return;
			}
			//screen clipping
			else if( renderingLocale && !RendererWorld.Instance.framePostEffectsMode )
			{
				if( rectangle.Right < 0 || rectangle.Bottom < 0 || rectangle.Left > 1 || rectangle.Top > 1 )
					return;
			}




			Rect newRectangle = rectangle;
			Rect newTextureCoordRectangle = textureCoordRectangle;



			//floating point position errors near 0 and 1 generate clamping problems on gpu samplers.
			if( renderingLocale && !RendererWorld.Instance.framePostEffectsMode )
			{
				// Without a clip rectangle the screen itself, 0..1, decides whether an edge may be
				// widened.
				Rect gpuClipRectangle;
				if( clipRectangle.IsCleared() )
					gpuClipRectangle = new Rect( 0, 0, 1, 1 );
				else
					gpuClipRectangle = clipRectangle;

				Vec2 size = rectangle.Size;

				// A quad edge lying exactly on 0 or 1 moves to -0.02 or 1.02, and its texture
				// coordinate is extended along the same linear map so the image does not shift.
				// Example: X 0..0.5 with texture X 0..1 gives scale 2 and bias 0, so the new left
				// -0.02 gets texture X -0.04. Zero width is skipped because scale divides by it.
				if( size.X != 0 )
				{
					bool left = rectangle.Left == 0 && gpuClipRectangle.Left <= 0;
					bool right = rectangle.Right == 1 && gpuClipRectangle.Right >= 1;
					if( left || right )
					{
						if( left )
							newRectangle.Left = -0.02f;
						if( right )
							newRectangle.Right = 1.02f;

						if( texture != null )
						{
							//find corrected texture coordinate
							float scale = ( textureCoordRectangle.Right - textureCoordRectangle.Left ) / ( rectangle.Right - rectangle.Left );
							float bias = textureCoordRectangle.Left - scale * rectangle.Left;
							if( left )
								newTextureCoordRectangle.Left = scale * newRectangle.Left + bias;
							if( right )
								newTextureCoordRectangle.Right = scale * newRectangle.Right + bias;
						}
					}
				}

				// Same correction for the top and bottom edges; the scale divides by the height,
				// which the size check keeps non-zero.
				size = rectangle.Size;
				if( size.Y != 0 )
				{
					bool top = rectangle.Top == 0 && gpuClipRectangle.Top <= 0;
					bool bottom = rectangle.Bottom == 1 && gpuClipRectangle.Bottom >= 1;
					if( top || bottom )
					{
						if( top )
							newRectangle.Top = -0.02f;
						if( bottom )
							newRectangle.Bottom = 1.02f;

						if( texture != null )
						{
							//find corrected texture coordinate
							float scale = ( textureCoordRectangle.Bottom - textureCoordRectangle.Top ) / ( rectangle.Bottom - rectangle.Top );
							float bias = textureCoordRectangle.Top - scale * rectangle.Top;
							if( top )
								newTextureCoordRectangle.Top = scale * newRectangle.Top + bias;
							if( bottom )
								newTextureCoordRectangle.Bottom = scale * newRectangle.Bottom + bias;
						}
					}
				}
			}




			uint newColor = RenderSystem.Instance.ConvertColorValue( ref color );

			// A custom shader mode swaps the shader file and adds one texture unit per additional
			// texture; both values choose the pool group and are part of the key.
			string sourceFileName = shaderFileName;
			int textureCount = 1;
			if( currentCustomShaderMode != null )
			{
				sourceFileName = currentCustomShaderMode.sourceFileName;
				if( currentCustomShaderMode.additionalTextures != null )
					textureCount += currentCustomShaderMode.additionalTextures.Length;
			}

			Item item = null;
			// The key holds every input that shapes vertex data or texture setup; blending, shader
			// parameters and render-behind-scene are applied afterwards and are not part of it.
			QuadItemKey itemKey = new QuadItemKey();
			itemKey.rectangle = newRectangle;
			itemKey.textureCoordRectangle = newTextureCoordRectangle;
			itemKey.texture = texture;
			itemKey.color = newColor;
			itemKey.clamp = clamp;
			itemKey.clipRectangle = clipRectangle;
			itemKey.sourceFileName = sourceFileName;
			itemKey.textureCount = textureCount;
			if( currentCustomShaderMode != null )
				itemKey.customShaderModeTextures = currentCustomShaderMode.additionalTextures;
			itemKey.aspectRatio = aspectRatio;
			itemKey.outGeometryTransformEnabled = outGeometryTransformEnabled;
			itemKey.outGeometryTransformScale = outGeometryTransformScale;
			itemKey.outGeometryTransformOffset = outGeometryTransformOffset;
			itemKey.CalculateHashCode();
			// A hit removes the cache entry, so an identical quad added twice in one frame reuses
			// buffers only the first time and gets fresh ones the second.
			if( enableCache && hashedQuadItems.TryGetValue( itemKey, out item ) )
			{
				// Remove cannot fail after a successful TryGetValue with the same key, so a
				// failure means the dictionary is inconsistent.
				if( !hashedQuadItems.Remove( itemKey ) )
					Log.Fatal( "GuiRenderer: AddQuad: Internal error." );
			}

			int bufferVertexCount = QuadBufferVertexCount;
			// Cache miss: fill a pooled or newly created six-vertex renderable.
			if( item == null )
			{
				//create item
				RenderableItem renderableItem = GetRenderableItem( sourceFileName, textureCount, bufferVertexCount );
				SetMaxUsingTexture( renderableItem, RenderOperationType.TriangleList, texture, clamp );
				Rect newRectangle2 = newRectangle;
				Rect newTextureCoordRectangle2 = new Rect();
				//apply clip rectangle
				if( !clipRectangle.IsCleared() && !clipRectangle.IsContainsRect( newRectangle2 ) )
				{
					Vec2 origPosLeftTop = newRectangle2.LeftTop;
					Vec2 origPosSize = newRectangle2.Size;
					newRectangle2 = newRectangle2.Intersect( clipRectangle );

					if( texture != null && origPosSize != new Vec2( 0, 0 ) )
					{
						Vec2 origPosSizeInv;
						origPosSizeInv = 1 / origPosSize;
						Vec2 lt = ( newRectangle2.LeftTop - origPosLeftTop ) * origPosSizeInv;
						Vec2 rb = ( newRectangle2.RightBottom - origPosLeftTop ) * origPosSizeInv;
						newTextureCoordRectangle2.Left = newTextureCoordRectangle.Left + lt.X * newTextureCoordRectangle.Size.X;
						newTextureCoordRectangle2.Right = newTextureCoordRectangle.Left + rb.X * newTextureCoordRectangle.Size.X;
						newTextureCoordRectangle2.Top = newTextureCoordRectangle.Top + lt.Y * newTextureCoordRectangle.Size.Y;
						newTextureCoordRectangle2.Bottom = newTextureCoordRectangle.Top + rb.Y * newTextureCoordRectangle.Size.Y;
					}
				}
				else
				{
					// Without a texture the texture rectangle stays zero, and PrepareBufferVertex
					// writes zero coordinates anyway.
					if( texture != null )
						newTextureCoordRectangle2 = newTextureCoordRectangle;
				}

				// Maps 0..1 to -1..1 and flips Y so the screen top becomes +1. Example: (0.25,
				// 0.25) becomes (-0.5, 0.5).
				Rect rect = new Rect(
					newRectangle2.Minimum.X * 2.0f - 1.0f,
					( newRectangle2.Minimum.Y * 2.0f - 1.0f ) * -1.0f,
					newRectangle2.Maximum.X * 2.0f - 1.0f,
					( newRectangle2.Maximum.Y * 2.0f - 1.0f ) * -1.0f );

				//write data
				VertexData vertexData = renderableItem.vertexData;
				HardwareVertexBuffer vertexBuffer = vertexData.VertexBufferBinding.GetBuffer( 0 );

				// A Discard lock replaces the whole buffer; six vertices are written and
				// VertexCount is set to match.
				IntPtr bufferPointer = vertexBuffer.Lock( HardwareBuffer.LockOptions.Discard, 0, bufferVertexCount * sizeof( BufferVertex ) );
				{
					BufferVertex* buffer = (BufferVertex*)(void*)bufferPointer;
					PrepareBufferVertex( buffer, ref rect, ref newTextureCoordRectangle2, texture, newColor );

					vertexBuffer.Unlock();
					vertexData.VertexCount = bufferVertexCount;
				}

				//add to item dictionary
				item = new Item();
				item.itemKey = itemKey;
				item.renderableItems = new RenderableItem[] { renderableItem };
			}

			// Runs on both the hit and miss paths so current blending, shader parameters and
			// render-behind-scene apply to reused items as well.
			ApplyBlendingType( item );

			itemsList.Add( item );
		}

		/// <summary>
		/// Adds new quad to the renderer.
		/// </summary>
		/// <param name="rectangle">The rectangle specifying quad bounds in range (0;0)-(1;1).</param>
		/// <param name="textureCoordRectangle">The rectangle specifying current element's texture coords in range (0;0)-(1;1).</param>
		/// <param name="texture">A texture to use.</param>
		/// <param name="color">A color of the rectangle.</param>
		/// <remarks>
		///A texture coords rectangle can also used to flip a texture by specifying of inverted texture coords: right instead of left, top instead of bottom.
		///That coords rectangle can also used to scroll texture on element, if coords rectangle left or top parameters exceeded 1.
		/// </remarks>
		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture, ColorValue color )
		{
			// Clamp defaults to true.
			AddQuad( rectangle, textureCoordRectangle, texture, color, true );
		}

		/// <summary>
		/// Adds new quad to the renderer.
		/// </summary>
		/// <param name="rectangle">The rectangle specifying quad bounds in range (0;0)-(1;1).</param>
		/// <param name="textureCoordRectangle">The rectangle specifying current element's texture coords in range (0;0)-(1;1).</param>
		/// <param name="texture">A texture to use.</param>
		/// <remarks>
		///A texture coords rectangle can also used to flip a texture by specifying of inverted texture coords: right instead of left, top instead of bottom.
		///That coords rectangle can also used to scroll texture on element, if coords rectangle left or top parameters exceeded 1.
		/// </remarks>
		public void AddQuad( Rect rectangle, Rect textureCoordRectangle, Texture texture )
		{
			AddQuad( rectangle, textureCoordRectangle, texture, new ColorValue( 1, 1, 1, 1 ), true );
		}

		/// <summary>
		/// Adds new quad to the renderer.
		/// </summary>
		/// <param name="rectangle">The rectangle specifying quad bounds in range (0;0)-(1;1).</param>
		/// <param name="color">A color of the rectangle.</param>
		public void AddQuad( Rect rectangle, ColorValue color )
		{
			// Plain colored quad: no texture, zero texture rectangle and wrap addressing.
			AddQuad( rectangle, new Rect( 0, 0, 0, 0 ), null, color, false );
		}

		/// <summary>
		/// Copies bufferVertexCount vertices from a CPU staging buffer into the renderable's GPU
		/// buffer through a Discard lock; AddText uses it because it builds each batch in native
		/// memory first. The count may be below the buffer's capacity and becomes VertexCount.
		/// </summary>
		unsafe void SetVertexData( RenderableItem item, BufferVertex* buffer, int bufferVertexCount )
		{
			VertexData vertexData = item.vertexData;
			HardwareVertexBuffer vertexBuffer = vertexData.VertexBufferBinding.GetBuffer( 0 );

			IntPtr bufferPointer = vertexBuffer.Lock( HardwareBuffer.LockOptions.Discard, 0, bufferVertexCount * sizeof( BufferVertex ) );
			{
				NativeUtils.CopyMemory( bufferPointer, (IntPtr)buffer, bufferVertexCount * sizeof( BufferVertex ) );
				vertexBuffer.Unlock();
				vertexData.VertexCount = bufferVertexCount;
			}
		}

		/// <summary>
		/// Counts '\n' characters plus one, so "A\nB" gives 2 and text without newlines gives 1.
		/// </summary>
		int GetLinesCount( string text )
		{
			int count = 1;
			foreach( char c in text )
			{
				if( c == '\n' )
					count++;
			}
			return count;
		}

		/// <summary>
		/// Adds text to the renderer.
		/// </summary>
		/// <param name="font">Font to render.</param>
		/// <param name="text">The text to print.</param>
		/// <param name="position">Position of the text.</param>
		/// <param name="horizontalAlign">Specifies a horizontal alignment of a text.</param>
		/// <param name="verticalAlign">Specifies a vertical alignment of a text.</param>
		/// <param name="color">Color of the text.</param>
		public unsafe void AddText( Font font, string text, Vec2 position, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, ColorValue color )
		{
			if( RenderSystem.Instance.IsDeviceLost() )
				return;
			if( RenderSystem.Instance.IsNULLRenderingSystem() )
				return;
			// Null or empty text adds nothing, which also keeps TextItemKey.CalculateHashCode from
			// seeing a null string.
			if( string.IsNullOrEmpty( text ) )
				return;

			//get viewport dimensions in pixels for screen renderer
			Vec2 viewportDimensions = Vec2.Zero;
			if( ViewportForScreenGuiRenderer != null )
				viewportDimensions = ViewportForScreenGuiRenderer.DimensionsInPixels.Size.ToVec2();
			Vec2 viewportDimensionsInv = new Vec2( 1, 1 );
			if( viewportDimensions.X != 0.0f && viewportDimensions.Y != 0.0f )
				viewportDimensionsInv = 1 / viewportDimensions;

			Rect clipRectangle;
			GetClipRectangle( out clipRectangle );

			// Same border widening as in AddQuad, so glyphs touching the screen border pass the
			// clip test.
			if( renderingLocale && !RendererWorld.Instance.framePostEffectsMode && !clipRectangle.IsCleared() )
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

			//calculate position with alignment
			Font actualFont = font;
			// Falls back to the default font; with neither usable, nothing is drawn.
			if( actualFont == null || actualFont.IsDisposed() )
				actualFont = defaultFont;
			if( actualFont == null || actualFont.IsDisposed() )
				return;

			Vec2 actualPosition = position;
			// Horizontal alignment uses the width of the whole string; vertical alignment uses
			// font height times line count. Example: two lines of height 0.025 aligned to the
			// bottom move up by 0.05.
			if( horizontalAlign == HorizontalAlign.Center )
				actualPosition.X -= actualFont.GetTextLength( this, text ) * 0.5f;
			else if( horizontalAlign == HorizontalAlign.Right )
				actualPosition.X -= actualFont.GetTextLength( this, text );
			if( verticalAlign == VerticalAlign.Center )
				actualPosition.Y -= actualFont.Height * 0.5f * GetLinesCount( text );
			else if( verticalAlign == VerticalAlign.Bottom )
				actualPosition.Y -= actualFont.Height * GetLinesCount( text );


			uint newColor = RenderSystem.Instance.ConvertColorValue( ref color );

			string sourceFileName = shaderFileName;
			int textureCount = 1;
			if( currentCustomShaderMode != null )
			{
				sourceFileName = currentCustomShaderMode.sourceFileName;
				if( currentCustomShaderMode.additionalTextures != null )
					textureCount += currentCustomShaderMode.additionalTextures.Length;
			}

			Item item = null;
			TextItemKey itemKey = new TextItemKey();
			itemKey.font = actualFont;
			itemKey.text = text;
			// The key stores the aligned start position, which is where drawing begins.
			itemKey.startPosition = actualPosition;
			itemKey.color = newColor;
			itemKey.clipRectangle = clipRectangle;
			itemKey.sourceFileName = sourceFileName;
			itemKey.textureCount = textureCount;
			if( currentCustomShaderMode != null )
				itemKey.customShaderModeTextures = currentCustomShaderMode.additionalTextures;
			itemKey.aspectRatio = aspectRatio;
			itemKey.outGeometryTransformEnabled = outGeometryTransformEnabled;
			itemKey.outGeometryTransformScale = outGeometryTransformScale;
			itemKey.outGeometryTransformOffset = outGeometryTransformOffset;
			itemKey.CalculateHashCode();
			if( enableCache && hashedTextItems.TryGetValue( itemKey, out item ) )
			{
				if( !hashedTextItems.Remove( itemKey ) )
					Log.Fatal( "GuiRenderer: AddText: Internal error." );
			}

			int bufferVertexCount = TextBufferVertexCount;
			if( item != null )
				actualFont.GetTextures( this );

			if( item == null )
			{
				List<RenderableItem> renderableItems = new List<RenderableItem>();

				// Each texture of the font gets its own run of renderables, because one renderable
				// binds a single texture to unit 0.
				Texture[] textures = actualFont.GetTextures( this );

				if( textures == null )
					return;

				// With a single font texture every glyph uses it; otherwise only textures holding
				// at least one initialized character of this text are visited.
				bool[] usedTextures = new bool[ textures.Length ];
				if( textures.Length == 1 )
				{
					usedTextures[ 0 ] = true;
				}
				else
				{
					foreach( char c in text )
					{
						if( actualFont.IsCharacterInitialized( c ) )
							usedTextures[ actualFont.GetTextureIndex( this, c ) ] = true;
					}
				}

				// CPU staging buffer for one batch of up to 300 vertices, reused across all
				// textures and freed after the loop.
				BufferVertex* buffer = (BufferVertex*)(void*)NativeUtils.Alloc( NativeMemoryAllocationType.ManagedNew, sizeof( BufferVertex ) * bufferVertexCount );

				for( int n = 0; n < usedTextures.Length; n++ )
				{
					if( !usedTextures[ n ] )
						continue;

					Texture texture = textures[ n ];
					if( texture == null )
						continue;

					//prepare vertex data
					{
						// Each texture pass walks the whole text again from the aligned start,
						// writing only the glyphs on texture n but advancing the pen for every
						// glyph, so positions agree across passes.
						Vec2 fontDepthStartPosition = actualPosition;
						int currentVertexInBuffer = 0;

						foreach( char c in text )
						{
							// A newline returns X to the aligned start and moves down one font
							// height; other characters below a space are skipped without advancing
							// the pen.
							if( c == '\n' )
							{
								fontDepthStartPosition.X = actualPosition.X;
								fontDepthStartPosition.Y += actualFont.Height;
							}
							else if( c >= ' ' )
							{
								float charWidth;
								int textureIndex;
								Vec2 textCoordPosition;
								Vec2 textCoordSize;
								Rect rect;
								// textCoordPosition and textCoordSize give the glyph's box
								// relative to the pen position; rect gives its texture
								// coordinates.
								actualFont.GetCharacterInfo( this, c, out charWidth, out textureIndex, out textCoordPosition, out textCoordSize, out rect );

								if( textureIndex == n )
								{
									Rect rectOriginal = new Rect( fontDepthStartPosition + textCoordPosition, fontDepthStartPosition + textCoordPosition + textCoordSize );

									// Glyphs outside the clip rectangle are not written but still
									// advance the pen.
									if( clipRectangle.IsCleared() || clipRectangle.IsIntersectsRect( ref rectOriginal ) )
									{
										// Flushes the batch before a glyph that would overflow it:
										// at 294 vertices one more glyph makes 300, which still
										// fits, so each renderable holds up to 50 glyphs.
										if( currentVertexInBuffer + QuadBufferVertexCount > bufferVertexCount )
										{
											RenderableItem i = GetRenderableItem( sourceFileName, textureCount, bufferVertexCount );
											SetMaxUsingTexture( i, RenderOperationType.TriangleList, texture, true );
											SetVertexData( i, buffer, currentVertexInBuffer );

											renderableItems.Add( i );

											currentVertexInBuffer = 0;
										}


										Rect rectOriginal2 = rectOriginal;
										Rect rect2 = new Rect();

										//apply clip rectangle
										if( !clipRectangle.IsCleared() && !clipRectangle.IsContainsRect( ref rectOriginal2 ) )
										{
											Vec2 origPosLeftTop = rectOriginal2.LeftTop;
											Vec2 origPosSize = rectOriginal2.Size;
											rectOriginal2 = rectOriginal2.Intersect( clipRectangle );

											if( origPosSize != new Vec2( 0, 0 ) )
											{
												Vec2 origPosSizeInv;
												origPosSizeInv = 1 / origPosSize;
												Vec2 lt = ( rectOriginal2.LeftTop - origPosLeftTop ) * origPosSizeInv;
												Vec2 rb = ( rectOriginal2.RightBottom - origPosLeftTop ) * origPosSizeInv;
												rect2.Left = rect.Left + lt.X * rect.Size.X;
												rect2.Right = rect.Left + rb.X * rect.Size.X;
												rect2.Top = rect.Top + lt.Y * rect.Size.Y;
												rect2.Bottom = rect.Top + rb.Y * rect.Size.Y;
											}
										}
										else
										{
											rect2 = rect;
										}

										//align true type characters to pixels
										if( renderingLocale && actualFont.Definition.Type == FontDefinition.Types.TrueType && !_OutGeometryTransformEnabled )
										{
											Vec2 lt = rectOriginal2.LeftTop;
											Vec2 rb = rectOriginal2.RightBottom;

											lt *= viewportDimensions;
											lt = new Vec2(
												(float)( (int)( lt.X + 0.9999f ) ),
												(float)( (int)( lt.Y + 0.9999f ) ) );

											// Under Direct3D the snapped corner is moved back half
											// a pixel before it is converted to 0..1.
											if( RenderSystem.Instance.IsDirect3D() )
												lt -= new Vec2( 0.5f, 0.5f );

											lt *= viewportDimensionsInv;
											rb *= viewportDimensions;
											rb = new Vec2(
												(float)( (int)( rb.X + 0.9999f ) ),
												(float)( (int)( rb.Y + 0.9999f ) ) );

											if( RenderSystem.Instance.IsDirect3D() )
												rb -= new Vec2( 0.5f, 0.5f );
											rb *= viewportDimensionsInv;
											rectOriginal2 = new Rect( lt, rb );
										}

										// Same 0..1 to -1..1 conversion with Y flipped as for
										// quads.
										Rect rectRendering = new Rect(
											rectOriginal2.Minimum.X * 2.0f - 1.0f,
											( rectOriginal2.Minimum.Y * 2.0f - 1.0f ) * -1.0f,
											rectOriginal2.Maximum.X * 2.0f - 1.0f,
											( rectOriginal2.Maximum.Y * 2.0f - 1.0f ) * -1.0f );

										// rect2 is the glyph's texture rectangle, cropped if
										// clipped; buffer + currentVertexInBuffer is the next free
										// six-slot block.
										PrepareBufferVertex( buffer + currentVertexInBuffer, ref rectRendering, ref rect2, texture, newColor );
										currentVertexInBuffer += QuadBufferVertexCount;
									}
								}
								// Advances by the character's width whether or not the glyph was
								// on this texture or inside the clip.
								fontDepthStartPosition.X += actualFont.GetCharacterWidth( this, c );
							}
						}

						// Flushes the remaining glyphs of this texture; a texture whose glyphs
						// were all clipped away yields no renderable.
						if( currentVertexInBuffer != 0 )
						{
							RenderableItem i = GetRenderableItem( sourceFileName, textureCount, bufferVertexCount );
							SetMaxUsingTexture( i, RenderOperationType.TriangleList, texture, true );
							SetVertexData( i, buffer, currentVertexInBuffer );

							renderableItems.Add( i );

							currentVertexInBuffer = 0;
						}
					}
				}

				// Freed once all passes are done; SetVertexData has already copied each batch into
				// GPU buffers.
				NativeUtils.Free( (IntPtr)buffer );

				//add to item dictionary
				item = new Item();
				item.itemKey = itemKey;
				// The item may hold no renderables when every glyph was clipped; it is still
				// added, so its key is cached.
				item.renderableItems = renderableItems.ToArray();
			}

			ApplyBlendingType( item );

			itemsList.Add( item );
		}


		/// <summary>
		/// Adds text to the renderer.
		/// </summary>
		/// <param name="text">The text to print.</param>
		/// <param name="position">Position of the text.</param>
		/// <param name="horizontalAlign">Specifies a horizontal alignment of a text.</param>
		/// <param name="verticalAlign">Specifies a vertical alignment of a text.</param>
		/// <param name="color">Color of the text.</param>
		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, ColorValue color )
		{
			// A null font makes AddText use the default font.
			AddText( null, text, position, horizontalAlign, verticalAlign, color );
		}

		/// <summary>
		/// Adds text to the renderer. Uses default color - white.
		/// </summary>
		/// <param name="text">Text to print.</param>
		/// <param name="position">Position of the text.</param>
		/// <param name="horizontalAlign">Specifies a horizontal alignment of a text.</param>
		/// <param name="verticalAlign">Specifies a vertical alignment of a text.</param>
		public void AddText( string text, Vec2 position, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign )
		{
			AddText( null, text, position, horizontalAlign, verticalAlign, new ColorValue( 1, 1, 1 ) );
		}

		/// <summary>
		/// Adds text to the renderer. Uses default colot - white, and left align.
		/// </summary>
		/// <param name="text">Text to print.</param>
		/// <param name="position">Position of the text.</param>
		public void AddText( string text, Vec2 position )
		{
			AddText( null, text, position, HorizontalAlign.Left, VerticalAlign.Top, new ColorValue( 1, 1, 1 ) );
		}


		/// <summary>
		/// Adds multiline text to the renderer.
		/// </summary>
		/// <param name="font">Font to render.</param>
		/// <param name="lines">The lines of text to print.</param>
		/// <param name="pos">Position of the text.</param>
		/// <param name="horizontalAlign">Specifies a horizontal alignment of a text.</param>
		/// <param name="verticalAlign">Specifies a vertical alignment of a text.</param>
		/// <param name="textVerticalIndention"></param>
		/// <param name="color">Color of the text.</param>
		public void AddTextLines( Font font, IList<string> lines, Vec2 pos, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, float textVerticalIndention, ColorValue color )
		{
			// Each line is drawn by its own AddText call, so lines are clipped and cached
			// separately.
			if( RenderSystem.Instance.IsDeviceLost() )
				return;
			if( RenderSystem.Instance.IsNULLRenderingSystem() )
				return;
			if( lines.Count == 0 )
				return;

			Font actualFont = font;
			if( actualFont == null || actualFont.IsDisposed() )
				actualFont = defaultFont;
			if( actualFont == null || actualFont.IsDisposed() )
				return;

			// Block height is n font heights plus n - 1 indents. Example: three lines of height
			// 0.025 with indent 0.005 give 0.085, so centering starts 0.0425 above pos.Y.
			float startHeight = pos.Y;
			if( verticalAlign == VerticalAlign.Center )
			{
				float height = (float)actualFont.Height * lines.Count + ( textVerticalIndention * ( lines.Count - 1 ) );
				startHeight -= ( height / 2.0f );
			}
			else if( verticalAlign == VerticalAlign.Bottom )
			{
				float height = (float)actualFont.Height * lines.Count + ( textVerticalIndention * ( lines.Count - 1 ) );
				startHeight -= height;
			}

			// Each line moves down by font height plus indent; lines are drawn top-aligned because
			// the block offset is already applied, but keep the requested horizontal alignment.
			float h = actualFont.Height + textVerticalIndention;
			float posY = startHeight;
			foreach( string line in lines )
			{
				AddText( actualFont, line, new Vec2( pos.X, posY ), horizontalAlign, VerticalAlign.Top, color );
				posY += h;
			}
		}

		/// <summary>
		/// Adds multiline text to the renderer.
		/// </summary>
		/// <param name="lines">The lines of text to print.</param>
		/// <param name="pos">Position of the text.</param>
		/// <param name="horizontalAlign">Specifies a horizontal alignment of a text.</param>
		/// <param name="verticalAlign">Specifies a vertical alignment of a text.</param>
		/// <param name="textVerticalIndention"></param>
		/// <param name="color">Color of the text.</param>
		public void AddTextLines( IList<string> lines, Vec2 pos, HorizontalAlign horizontalAlign, VerticalAlign verticalAlign, float textVerticalIndention, ColorValue color )
		{
			AddTextLines( null, lines, pos, horizontalAlign, verticalAlign, textVerticalIndention, color );
		}


		/// <summary>
		/// Adds text to the renderer, suppurt word warp mode.
		/// </summary>
		/// <param name="font">Font to render.</param>
		/// <param name="text">The text to print.</param>
		/// <param name="rect">Rectangle for restrict text region.</param>
		/// <param name="horizontalAlign">Specifies a horizontal alignment of a text.</param>
		/// <param name="alignByWidth"></param>
		/// <param name="verticalAlign">Specifies a vertical alignment of a text.</param>
		/// <param name="textVerticalIndention"></param>
		/// <param name="color">Color of the text.</param>
		/// <returns>Return count of text lines.</returns>
		public int AddTextWordWrap( Font font, string text, Rect rect, HorizontalAlign horizontalAlign, bool alignByWidth, VerticalAlign verticalAlign, float textVerticalIndention, ColorValue color )
		{
			// Device and null-renderer checks return 0 lines, as do empty text and a missing font.
			if( RenderSystem.Instance.IsDeviceLost() )
				return 0;
			if( RenderSystem.Instance.IsNULLRenderingSystem() )
				return 0;
			if( string.IsNullOrEmpty( text ) )
				return 0;

			Font actualFont = font;
			if( actualFont == null || actualFont.IsDisposed() )
				actualFont = defaultFont;
			if( actualFont == null || actualFont.IsDisposed() )
				return 0;

			// The width bounds line breaking, and the height bounds how many lines are kept.
			Vec2 size = rect.GetSize();

			// lineHeight sums the heights of emitted lines; lineCount is tracked alongside, but
			// the method returns lines.Count.
			List<LineItem> lines = new List<LineItem>();
			float lineHeight = 0;
			int lineCount = 0;

			// The current word and the current line are built separately so a word that does not
			// fit can move whole to the next line.
			StringBuilder wordBuilder = new StringBuilder( text.Length );
			float wordWidth = 0;
			StringBuilder lineBuilder = new StringBuilder( text.Length );
			float lineWidth = 0;

			float spaceWidth = actualFont.GetCharacterWidth( this, ' ' );

			//split text to lines
			foreach( char c in text )
			{
				// A space ends the pending word, which is appended to the line after a space;
				// consecutive spaces each add a space and its width to the line.
				if( c == ' ' )
				{
					if( wordBuilder.Length != 0 )
					{
						lineBuilder.Append( ' ' );
						lineBuilder.Append( wordBuilder );
						lineWidth += spaceWidth + wordWidth;

						wordBuilder.Length = 0;
						wordWidth = 0;
					}
					else
					{
						lineBuilder.Append( ' ' );
						lineWidth += spaceWidth;
					}
					continue;
				}

				// A newline emits the line built so far, trimmed, with normal alignment, and stops
				// once the emitted lines fill the rectangle height.
				if( c == '\n' )
				{
					lineBuilder.Append( ' ' );
					lineBuilder.Append( wordBuilder );
					lineWidth += wordWidth;

					lineCount++;
					lines.Add( new LineItem( lineBuilder.ToString().Trim(), false ) );
					lineHeight += ( actualFont.Height + textVerticalIndention );
					if( lineHeight >= size.Y )
						break;

					lineBuilder.Length = 0;
					lineWidth = 0.0f;

					wordBuilder.Length = 0;
					wordWidth = 0;
					continue;
				}

				// When the next character would reach the rectangle width, the line built so far
				// is emitted and the pending word carries over to the next line. If the line is
				// still empty, the word alone is too wide, so its characters so far become the
				// line and the word restarts, breaking inside it.
				float charWidth = actualFont.GetCharacterWidth( this, c );
				if( lineWidth + wordWidth + charWidth >= size.X )
				{
					if( lineBuilder.Length == 0 )
					{
						lineBuilder.Length = 0;
						lineBuilder.Append( wordBuilder.ToString() );
						lineWidth = wordWidth;

						wordBuilder.Length = 0;
						wordWidth = 0;
					}

					lineCount++;
					// Lines broken for width are the only ones marked for align-by-width.
					lines.Add( new LineItem( lineBuilder.ToString().Trim(), alignByWidth ) );
					lineHeight += ( actualFont.Height + textVerticalIndention );
					// The line that reaches or crosses the height is kept and the loop ends.
					// Example: height 0.1 and line step 0.03 give 0.09 after three lines; the
					// fourth reaches 0.12, is kept, and stops the split.
					if( lineHeight >= size.Y )
						break;

					lineBuilder.Length = 0;
					lineWidth = 0.0f;
				}

				// The current character starts or continues the pending word.
				wordBuilder.Append( c );
				wordWidth += charWidth;
			}

			// Joins what is left of the line and word; it is added only while the emitted lines
			// are still shorter than the height.
			string lastLine = string.Format( "{0} {1}", lineBuilder.ToString(), wordBuilder.ToString() ).Trim();
			if( lastLine.Length != 0 )
			{
				if( lineHeight < size.Y )
					lines.Add( new LineItem( lastLine, false ) );
				lineCount++;
			}

			if( lines.Count == 0 )
				return 0;

			//calculate start height position
			float startHeight = 0;
			switch( verticalAlign )
			{
			case VerticalAlign.Top:
				startHeight = rect.Top;
				break;
			case VerticalAlign.Center:
				{
					float height = (float)actualFont.Height * lines.Count + ( textVerticalIndention * ( lines.Count - 1 ) );
					startHeight = rect.Top + ( ( rect.GetSize().Y - height ) / 2.0f );
				}
				break;
			case VerticalAlign.Bottom:
				{
					float height = (float)actualFont.Height * lines.Count + ( textVerticalIndention * ( lines.Count - 1 ) );
					startHeight = rect.Bottom - height;
				}
				break;
			}
			//render lines
			float h = actualFont.Height + textVerticalIndention;
			float posY = startHeight;
			foreach( LineItem line in lines )
			{
				if( line.alignByWidth )
				{
					// Spreads the words of a width-broken line across the full rectangle width.
					String[] words = line.text.Split( new char[] { ' ' } );
					float[] wordLengths = new float[ words.Length ];
					float sumWordsLength = 0;
					for( int n = 0; n < wordLengths.Length; n++ )
					{
						float val = actualFont.GetTextLength( this, words[ n ] );
						wordLengths[ n ] = val;
						sumWordsLength += val;
					}
					float addOffset = 0.0f;
					// Gaps are spread evenly between words: width 0.5 with three words totalling
					// 0.35 gives (0.5 - 0.35) / 2 = 0.075. A single word gets no gap and starts at
					// rect.Left.
					if( words.Length > 1 )
						addOffset = ( size.X - sumWordsLength ) / ( words.Length - 1 );
					float posX = rect.Left;
					for( int n = 0; n < words.Length; n++ )
					{
						// Each word is its own AddText call and cache entry.
						AddText( actualFont, words[ n ], new Vec2( posX, posY ), HorizontalAlign.Left, VerticalAlign.Top, color );
						posX += wordLengths[ n ] + addOffset;
					}
				}
				else
				{
					float w = 0;
					// Other lines are positioned here from their measured width and then drawn
					// left-aligned.
					switch( horizontalAlign )
					{
					case HorizontalAlign.Left:
						w = rect.Left;
						break;
					case HorizontalAlign.Center:
						w = rect.Left + ( ( rect.GetSize().X - actualFont.GetTextLength( this, line.text ) ) / 2.0f );
						break;
					case HorizontalAlign.Right:
						w = rect.Right - actualFont.GetTextLength( this, line.text );
						break;
					}
					AddText( actualFont, line.text, new Vec2( w, posY ), HorizontalAlign.Left, VerticalAlign.Top, color );
				}
				posY += h;
			}

			// Counts only the lines kept and drawn.
			return lines.Count;
		}

		/// <summary>
		/// Adds text to the renderer, suppurt word warp mode.
		/// </summary>
		/// <param name="text">The text to print.</param>
		/// <param name="rect">Rectangle for restrict text region.</param>
		/// <param name="horizontalAlign">Specifies a horizontal alignment of a text.</param>
		/// <param name="alignByWidth"></param>
		/// <param name="verticalAlign">Specifies a vertical alignment of a text.</param>
		/// <param name="textVerticalIndention"></param>
		/// <param name="color">Color of the text.</param>
		///<returns>Returns count of text lines.</returns>
		public int AddTextWordWrap( string text, Rect rect, HorizontalAlign horizontalAlign, bool alignByWidth, VerticalAlign verticalAlign, float textVerticalIndention, ColorValue color )
		{
			return AddTextWordWrap( null, text, rect, horizontalAlign, alignByWidth, verticalAlign, textVerticalIndention, color );
		}

		/// <summary>
		/// Adds line to the renderer.
		/// </summary>
		/// <param name="start">A start line position.</param>
		/// <param name="end">A end line position.</param>
		/// <param name="color">Color of the line.</param>
		public unsafe void AddLine( Vec2 start, Vec2 end, ColorValue color )
		{
			// Same early exits as AddQuad.
			if( RenderSystem.Instance.IsDeviceLost() )
				return;
			if( RenderSystem.Instance.IsNULLRenderingSystem() )
				return;

			Rect clipRectangle;
			GetClipRectangle( out clipRectangle );

			// Same border widening as AddQuad.
			if( renderingLocale && !RendererWorld.Instance.framePostEffectsMode && !clipRectangle.IsCleared() )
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

			Vec2 correctedStart = start;
			Vec2 correctedEnd = end;

			// With a clip rectangle the segment is cut to it. IntersectRectangleLine returns how
			// many crossing points it found: 0 with the start outside means the segment misses and
			// is dropped; 2 replaces both ends with s and e; 1 moves whichever endpoint lies
			// outside onto s.
			if( !clipRectangle.IsCleared() )
			{
				Vec2 s;
				Vec2 e;
				int needClip = MathUtils.IntersectRectangleLine( clipRectangle, correctedStart, correctedEnd, out s, out e );
				if( needClip == 0 && !clipRectangle.IsContainsPoint( correctedStart ) )
					return;
				if( needClip == 2 )
				{
					correctedStart = s;
					correctedEnd = e;
				}
				if( needClip == 1 )
				{
					if( !clipRectangle.IsContainsPoint( correctedStart ) )
						correctedStart = s;
					if( !clipRectangle.IsContainsPoint( correctedEnd ) )
						correctedEnd = s;
				}
			}

			uint newColor = RenderSystem.Instance.ConvertColorValue( ref color );

			string sourceFileName = shaderFileName;
			int textureCount = 1;
			if( currentCustomShaderMode != null )
			{
				sourceFileName = currentCustomShaderMode.sourceFileName;
				if( currentCustomShaderMode.additionalTextures != null )
					textureCount += currentCustomShaderMode.additionalTextures.Length;
			}

			Item item = null;
			// The key holds the clipped endpoints, so a line clipped the same way in two frames
			// hits the cache.
			LineItemKey itemKey = new LineItemKey();
			itemKey.correctedStart = correctedStart;
			itemKey.correctedEnd = correctedEnd;
			itemKey.color = newColor;
			itemKey.clipRectangle = clipRectangle;
			itemKey.sourceFileName = sourceFileName;
			itemKey.textureCount = textureCount;
			if( currentCustomShaderMode != null )
				itemKey.customShaderModeTextures = currentCustomShaderMode.additionalTextures;
			itemKey.aspectRatio = aspectRatio;
			itemKey.outGeometryTransformEnabled = outGeometryTransformEnabled;
			itemKey.outGeometryTransformScale = outGeometryTransformScale;
			itemKey.outGeometryTransformOffset = outGeometryTransformOffset;
			itemKey.CalculateHashCode();
			if( enableCache && hashedLineItems.TryGetValue( itemKey, out item ) )
			{
				if( !hashedLineItems.Remove( itemKey ) )
					Log.Fatal( "GuiRenderer: AddLine: Internal error." );
			}

			int bufferVertexCount = LineBufferVertexCount;
			if( item == null )
			{
				//create item
				RenderableItem renderableItem = GetRenderableItem( sourceFileName, textureCount, bufferVertexCount );
				// Lines bind no texture, so unit 0 gets the white texture with wrap addressing.
				SetMaxUsingTexture( renderableItem, RenderOperationType.LineList, null, false );

				// Converts both endpoints from 0..1 with Y down to -1..1 with Y up.
				Vec2 cStart = new Vec2( correctedStart.X * 2.0f - 1.0f, -( correctedStart.Y * 2.0f - 1.0f ) );
				Vec2 cEnd = new Vec2( correctedEnd.X * 2.0f - 1.0f, -( correctedEnd.Y * 2.0f - 1.0f ) );

				//write data
				VertexData vertexData = renderableItem.vertexData;
				HardwareVertexBuffer vertexBuffer = vertexData.VertexBufferBinding.GetBuffer( 0 );

				// Discard lock, two vertices written, VertexCount set to match.
				IntPtr bufferPointer = vertexBuffer.Lock( HardwareBuffer.LockOptions.Discard, 0, bufferVertexCount * sizeof( BufferVertex ) );
				{
					BufferVertex* buffer = (BufferVertex*)(void*)bufferPointer;
					PrepareBufferVertex( buffer, ref cStart, ref cEnd, newColor );

					vertexBuffer.Unlock();
					vertexData.VertexCount = bufferVertexCount;
				}

				//add to item dictionary
				item = new Item();
				item.itemKey = itemKey;
				item.renderableItems = new RenderableItem[] { renderableItem };
			}

			ApplyBlendingType( item );

			itemsList.Add( item );
		}

		///<summary>
		///Adds a rectangle to the renderer.
		///</summary>
		///<param name="rectangle">The area of a rectangle.</param>
		///<param name="color">Color of rectangle's borders.</param>
		public void AddRectangle( Rect rectangle, ColorValue color )
		{
			// Outline from four separate AddLine calls, each clipped and cached on its own, going
			// clockwise from the top-left corner.
			AddLine( rectangle.LeftTop, rectangle.RightTop, color );
			AddLine( rectangle.RightTop, rectangle.RightBottom, color );
			AddLine( rectangle.RightBottom, rectangle.LeftBottom, color );
			AddLine( rectangle.LeftBottom, rectangle.LeftTop, color );
		}

		/// <summary>
		/// Shared path for triangles that are already clipped. The key carries Rect.Zero as its
		/// clip rectangle because the clip is baked into the vertices, and the buffer holds exactly
		/// vertices.Count vertices, so each distinct vertex count forms its own pool group.
		/// </summary>
		unsafe void AddTrianglesInternal( IList<TriangleVertex> vertices, Texture texture, bool clamp )
		{
			if( vertices.Count == 0 )
				return;

			string sourceFileName = shaderFileName;
			int textureCount = 1;
			if( currentCustomShaderMode != null )
			{
				sourceFileName = currentCustomShaderMode.sourceFileName;
				if( currentCustomShaderMode.additionalTextures != null )
					textureCount += currentCustomShaderMode.additionalTextures.Length;
			}

			Item item = null;
			TrianglesItemKey itemKey = new TrianglesItemKey();
			// Vertices are copied into the key because the caller's list, or the scratch lists,
			// change after this call.
			itemKey.vertices = new TriangleVertex[ vertices.Count ];
			for( int n = 0; n < vertices.Count; n++ )
				itemKey.vertices[ n ] = vertices[ n ];
			itemKey.texture = texture;
			itemKey.clamp = clamp;
			itemKey.clipRectangle = Rect.Zero;
			itemKey.sourceFileName = sourceFileName;
			itemKey.textureCount = textureCount;
			if( currentCustomShaderMode != null )
				itemKey.customShaderModeTextures = currentCustomShaderMode.additionalTextures;
			itemKey.aspectRatio = aspectRatio;
			itemKey.outGeometryTransformEnabled = outGeometryTransformEnabled;
			itemKey.outGeometryTransformScale = outGeometryTransformScale;
			itemKey.outGeometryTransformOffset = outGeometryTransformOffset;
			itemKey.CalculateHashCode();
			if( enableCache && hashedTrianglesItems.TryGetValue( itemKey, out item ) )
			{
				if( !hashedTrianglesItems.Remove( itemKey ) )
					Log.Fatal( "GuiRenderer: AddTriangles: Internal error." );
			}

			int bufferVertexCount = vertices.Count;
			if( item == null )
			{
				//create item
				RenderableItem renderableItem = GetRenderableItem( sourceFileName, textureCount, bufferVertexCount );
				SetMaxUsingTexture( renderableItem, RenderOperationType.TriangleList, texture, clamp );

				VertexData vertexData = renderableItem.vertexData;
				HardwareVertexBuffer vertexBuffer = vertexData.VertexBufferBinding.GetBuffer( 0 );

				IntPtr bufferPointer = vertexBuffer.Lock( HardwareBuffer.LockOptions.Discard, 0, bufferVertexCount * sizeof( BufferVertex ) );
				{
					BufferVertex* buffer = (BufferVertex*)(void*)bufferPointer;

					// Each vertex is converted from 0..1 with Y down to -1..1 with Y up, as for
					// quads, and written in order, three per triangle.
					int triangleCount = vertices.Count / 3;
					for( int n = 0; n < triangleCount; n++ )
					{
						TriangleVertex v0 = vertices[ n * 3 + 0 ];
						TriangleVertex v1 = vertices[ n * 3 + 1 ];
						TriangleVertex v2 = vertices[ n * 3 + 2 ];

						//convert positions
						{
							Vec2 tp = v0.Position;
							v0.Position = new Vec2( tp.X * 2.0f - 1.0f, ( v0.Position.Y * 2.0f - 1.0f ) * -1.0f );
							tp = v1.Position;
							v1.Position = new Vec2( tp.X * 2.0f - 1.0f, ( v1.Position.Y * 2.0f - 1.0f ) * -1.0f );
							tp = v2.Position;
							v2.Position = new Vec2( tp.X * 2.0f - 1.0f, ( v2.Position.Y * 2.0f - 1.0f ) * -1.0f );
						}

						PrepareBufferVertex( buffer, ref v0 );
						buffer++;
						PrepareBufferVertex( buffer, ref v1 );
						buffer++;
						PrepareBufferVertex( buffer, ref v2 );
						buffer++;
					}

					vertexBuffer.Unlock();
					vertexData.VertexCount = bufferVertexCount;
				}

				//add to item dictionary
				item = new Item();
				item.itemKey = itemKey;
				item.renderableItems = new RenderableItem[] { renderableItem };
			}

			ApplyBlendingType( item );

			itemsList.Add( item );
		}

		/// <summary>
		/// Adds triangles set to the renderer.(Vertices per triangle count = 3. If non texture use, uses wite texture.)
		/// </summary>
		/// <param name="vertices">Defines a set of vertices representing triangles to render. Triangles adjacent on edge are not create.</param>
		public void AddTriangles( IList<TriangleVertex> vertices )
		{
			AddTriangles( vertices, null, false );
		}

		//edge: 0 - left, 1 - top, 2 - right, 3 - bottom
		static bool IsInsideClipEdge( Vec2 point, ref Rect rect, int edge )
		{
			// Points lying on the edge count as inside, so a triangle that only touches an edge is
			// kept whole.
			switch( edge )
			{
			case 0:
				return point.X >= rect.Left;
			case 1:
				return point.Y >= rect.Top;
			case 2:
				return point.X <= rect.Right;
			case 3:
				return point.Y <= rect.Bottom;
			default:
				return false;
			}
		}

		static float GetClipEdgeIntersection( Vec2 start, Vec2 end, ref Rect rect, int edge )
		{
			// Returns the fraction along start to end where the segment crosses the chosen edge,
			// found by intersecting it with a long segment lying on that edge; InterpolateVertex
			// takes this fraction measured from the first vertex.
			float scale = 0;
			switch( edge )
			{
			case 1:
				MathUtils.IntersectLineLine( start, end, new Vec2( -1000, rect.Top ), new Vec2( 1000, rect.Top ), out scale );
				break;
			case 2:
				MathUtils.IntersectLineLine( start, end, new Vec2( rect.Right, -1000 ), new Vec2( rect.Right, 1000 ), out scale );
				break;
			case 3:
				MathUtils.IntersectLineLine( start, end, new Vec2( -1000, rect.Bottom ), new Vec2( 1000, rect.Bottom ), out scale );
				break;
			case 0:
			default:
				MathUtils.IntersectLineLine( start, end, new Vec2( rect.Left, -1000 ), new Vec2( rect.Left, 1000 ), out scale );
				break;
			}
			return scale;
		}

		static TriangleVertex InterpolateVertex( ref TriangleVertex from, ref TriangleVertex to, float scale )
		{
			// Linear blend of position, color and texture coordinate; scale 0 gives from, 1 gives
			// to, 0.5 the midpoint.
			TriangleVertex result = new TriangleVertex();
			result.Position = from.Position + ( to.Position - from.Position ) * scale;
			result.Color = from.Color + ( to.Color - from.Color ) * scale;
			result.TexCoord = from.TexCoord + ( to.TexCoord - from.TexCoord ) * scale;
			return result;
		}

		static void ClipTrianglesByEdge( IList<TriangleVertex> vertices, ref Rect rect, int edge, List<TriangleVertex> result )
		{
			// One Sutherland–Hodgman stage against a single edge, applied triangle by triangle. A
			// triangle fully inside is copied and one fully outside is dropped; with two corners
			// inside the result is a quad written as two triangles, and with one corner inside a
			// smaller triangle remains. New vertices are interpolated where a side crosses the
			// edge.
			int triangleCount = vertices.Count / 3;
			for( int n = 0; n < triangleCount; n++ )
			{
				TriangleVertex v0 = vertices[ n * 3 + 0 ];
				TriangleVertex v1 = vertices[ n * 3 + 1 ];
				TriangleVertex v2 = vertices[ n * 3 + 2 ];
				Vec2 p0 = v0.Position;
				Vec2 p1 = v1.Position;
				Vec2 p2 = v2.Position;

				bool inside0 = IsInsideClipEdge( p0, ref rect, edge );
				bool inside1 = IsInsideClipEdge( p1, ref rect, edge );
				bool inside2 = IsInsideClipEdge( p2, ref rect, edge );

				if( inside0 && inside1 && inside2 )
				{
					result.Add( v0 );
					result.Add( v1 );
					result.Add( v2 );
					continue;
				}

				if( !inside0 && !inside1 && !inside2 )
					continue;

				// v0 and v1 inside: the quad v0, v1, c1, c0 is written as two triangles.
				if( inside0 && inside1 && !inside2 )
				{
					float scale = GetClipEdgeIntersection( p0, p2, ref rect, edge );
					TriangleVertex c0 = InterpolateVertex( ref v0, ref v2, scale );
					scale = GetClipEdgeIntersection( p1, p2, ref rect, edge );
					TriangleVertex c1 = InterpolateVertex( ref v1, ref v2, scale );
					result.Add( v0 );
					result.Add( v1 );
					result.Add( c1 );
					result.Add( c1 );
					result.Add( c0 );
					result.Add( v0 );
				}
				else if( !inside0 && !inside1 && inside2 )
				{
					// Only v2 inside: the triangle v2, c0, c1 remains.
					float scale = GetClipEdgeIntersection( p0, p2, ref rect, edge );
					TriangleVertex c0 = InterpolateVertex( ref v0, ref v2, scale );
					scale = GetClipEdgeIntersection( p1, p2, ref rect, edge );
					TriangleVertex c1 = InterpolateVertex( ref v1, ref v2, scale );
					result.Add( v2 );
					result.Add( c0 );
					result.Add( c1 );
				}
				else if( inside0 && inside2 && !inside1 )
				{
					// v0 and v2 inside: the quad v0, c0, c1, v2 is written as two triangles.
					float scale = GetClipEdgeIntersection( p0, p1, ref rect, edge );
					TriangleVertex c0 = InterpolateVertex( ref v0, ref v1, scale );
					scale = GetClipEdgeIntersection( p1, p2, ref rect, edge );
					TriangleVertex c1 = InterpolateVertex( ref v1, ref v2, scale );
					result.Add( v0 );
					result.Add( c0 );
					result.Add( c1 );
					result.Add( c1 );
					result.Add( v2 );
					result.Add( v0 );
				}
				else if( !inside0 && !inside2 && inside1 )
				{
					// Only v1 inside: the triangle v1, c1, c0 remains.
					float scale = GetClipEdgeIntersection( p0, p1, ref rect, edge );
					TriangleVertex c0 = InterpolateVertex( ref v0, ref v1, scale );
					scale = GetClipEdgeIntersection( p1, p2, ref rect, edge );
					TriangleVertex c1 = InterpolateVertex( ref v1, ref v2, scale );
					result.Add( v1 );
					result.Add( c1 );
					result.Add( c0 );
				}
				else if( inside1 && inside2 && !inside0 )
				{
					// v1 and v2 inside: the quad v1, v2, c1, c0 is written as two triangles.
					float scale = GetClipEdgeIntersection( p0, p1, ref rect, edge );
					TriangleVertex c0 = InterpolateVertex( ref v0, ref v1, scale );
					scale = GetClipEdgeIntersection( p0, p2, ref rect, edge );
					TriangleVertex c1 = InterpolateVertex( ref v0, ref v2, scale );
					result.Add( v1 );
					result.Add( v2 );
					result.Add( c1 );
					result.Add( c1 );
					result.Add( c0 );
					result.Add( v1 );
				}
				else if( !inside1 && !inside2 && inside0 )
				{
					// Only v0 inside: the triangle v0, c0, c1 remains.
					float scale = GetClipEdgeIntersection( p0, p1, ref rect, edge );
					TriangleVertex c0 = InterpolateVertex( ref v0, ref v1, scale );
					scale = GetClipEdgeIntersection( p0, p2, ref rect, edge );
					TriangleVertex c1 = InterpolateVertex( ref v0, ref v2, scale );
					result.Add( v0 );
					result.Add( c0 );
					result.Add( c1 );
				}
			}
		}

		/// <summary>
		/// Adds triangles set to the renderer.(Vertices per triangle count = 3.)
		/// </summary>
		/// <param name="vertices">Defines a set of vertices representing triangles to render.</param>
		/// <param name="texture">Specifies the texture to use.</param>
		/// <param name="clamp">If set this parameter to true, then texture wrapping will be disabled.</param>
		public void AddTriangles( IList<TriangleVertex> vertices, Texture texture, bool clamp )
		{
			// An empty list returns before the count check; any other count must be a multiple of
			// 3.
			if( vertices.Count == 0 )
				return;
			if( vertices.Count % 3 != 0 )
				Log.Fatal( "GuiRenderer.AddTriangles: Invalid vertex count." );

			if( RenderSystem.Instance.IsDeviceLost() )
				return;
			if( RenderSystem.Instance.IsNULLRenderingSystem() )
				return;

			Rect clipRectangle;
			GetClipRectangle( out clipRectangle );

			// Same border widening as AddQuad.
			if( renderingLocale && !RendererWorld.Instance.framePostEffectsMode && !clipRectangle.IsCleared() )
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

			// If every vertex is inside, the triangles pass unclipped; otherwise they go through
			// the left, top, right and bottom stages, alternating between the two scratch lists,
			// and the output of the last stage is drawn.
			if( !clipRectangle.IsCleared() )
			{
				bool allInside = true;
				for( int n = 0; n < vertices.Count; n++ )
				{
					if( !clipRectangle.IsContainsPoint( vertices[ n ].Position ) )
					{
						allInside = false;
						break;
					}
				}

				if( !allInside )
				{
					//clip by each edge of the rectangle
					triangleVertices1.Clear();
					ClipTrianglesByEdge( vertices, ref clipRectangle, 0, triangleVertices1 );
					triangleVertices2.Clear();
					ClipTrianglesByEdge( triangleVertices1, ref clipRectangle, 1, triangleVertices2 );
					triangleVertices1.Clear();
					ClipTrianglesByEdge( triangleVertices2, ref clipRectangle, 2, triangleVertices1 );
					triangleVertices2.Clear();
					ClipTrianglesByEdge( triangleVertices1, ref clipRectangle, 3, triangleVertices2 );

					AddTrianglesInternal( triangleVertices2, texture, clamp );

					// Cleared so the lists hold no vertices between calls; AddTrianglesInternal
					// has already copied them into its key.
					triangleVertices1.Clear();
					triangleVertices2.Clear();
					return;
				}
			}

			AddTrianglesInternal( vertices, texture, clamp );
		}

		/// <summary>
		/// Adds ellipse to the renderer.
		/// </summary>
		/// <param name="rectangle">A rectangle specifying the area of an ellipse.</param>
		/// <param name="segments">A count of edges in an ellipse. Must be greater than 2.</param>
		/// <param name="color">Color of th ellipse.</param>
		/// <param name="texture">Specifies the texture to use.</param>
		/// <param name="textureCoordRectangle">A rectangle whith specifies coordinates of rendered portion of a texture.</param>
		/// <param name="textureClamp">If set this parameter to true, then texture wrapping will be disabled.
		/// Wrapping may be used for simple pattern drawing.</param>
		public void AddFillEllipse( Rect rectangle, int segments, ColorValue color, Texture texture, Rect textureCoordRectangle, bool textureClamp )
		{
			// Fewer than three segments cannot enclose an area, so Log.Fatal is called.
			if( segments < 3 )
				Log.Fatal( "GuiRenderer: AddFillEllipse: segments < 3." );

			if( RenderSystem.Instance.IsDeviceLost() )
				return;
			if( RenderSystem.Instance.IsNULLRenderingSystem() )
				return;

			Vec2 size = rectangle.GetSize();
			Vec2 textureCoordSize = textureCoordRectangle.GetSize();

			// The center's texture coordinate maps its position inside rectangle onto
			// textureCoordRectangle; a zero-size axis stays 0.
			Vec2 centerOriginal = rectangle.GetCenter();
			Vec2 centerOriginalTexCoord = new Vec2( 0, 0 );
			if( size.X != 0 )
				centerOriginalTexCoord.X = textureCoordRectangle.Left + textureCoordSize.X * ( ( centerOriginal.X - rectangle.Left ) / size.X );
			if( size.Y != 0 )
				centerOriginalTexCoord.Y = textureCoordRectangle.Top + textureCoordSize.Y * ( ( centerOriginal.Y - rectangle.Top ) / size.Y );

			// Radii are half the rectangle size; angle is one segment's step, e.g. 4 segments give
			// π/2.
			Vec2 scale = rectangle.GetSize() * 0.5f;
			float angle = 2 * MathFunctions.PI / segments;

			// segments + 1 iterations: the first only computes the starting rim point, and each
			// later one adds a fan triangle from the center, the previous point and the current
			// point. With 4 segments the points fall at π/2, π, 3π/2, 2π and 5π/2, the last
			// coinciding with the first and closing the fan. Triangle slot 0 keeps default
			// vertices, all at one point, so it covers no area.
			int triangleCount = segments + 1;
			TriangleVertex[] vertices = new TriangleVertex[ triangleCount * 3 ];

			float a = 0;
			Vec2 oldVorigPos = Vec2.Zero;
			Vec2 oldVtexCorrd = Vec2.Zero;

			for( int n = 0; n < triangleCount; n++ )
			{
				a += angle;

				Vec2 origPos = centerOriginal + new Vec2( MathFunctions.Cos( a ), MathFunctions.Sin( a ) ) * scale;

				Vec2 texCoord = Vec2.Zero;
				// Rim texture coordinates are computed only when a texture is given; otherwise
				// they stay zero.
				if( texture != null )
				{
					if( size.X != 0 )
						texCoord.X = textureCoordRectangle.Left + textureCoordSize.X * ( ( origPos.X - rectangle.Left ) / size.X );
					if( size.Y != 0 )
						texCoord.Y = textureCoordRectangle.Top + textureCoordSize.Y * ( ( origPos.Y - rectangle.Top ) / size.Y );
				}

				if( n != 0 )
				{
					vertices[ n * 3 + 0 ] = new TriangleVertex( centerOriginal, color, centerOriginalTexCoord );
					vertices[ n * 3 + 1 ] = new TriangleVertex( oldVorigPos, color, oldVtexCorrd );
					vertices[ n * 3 + 2 ] = new TriangleVertex( origPos, color, texCoord );
				}

				oldVorigPos = origPos;
				oldVtexCorrd = texCoord;
			}

			// Goes through AddTriangles, so the ellipse is clipped and cached like any triangle
			// set.
			AddTriangles( vertices, texture, textureClamp );
		}

		/// <summary>
		/// Adds ellipse to the renderer.
		/// </summary>
		/// <param name="rectangle">A rectangle specifying the area of an ellipse.</param>
		/// <param name="segments">A count of edges in an ellipse. Must be greater than 2.</param>
		/// <param name="color">Color of th ellipse.</param>
		public void AddFillEllipse( Rect rectangle, int segments, ColorValue color )
		{
			// No texture and Rect.Zero as texture rectangle; unit 0 gets the white texture.
			AddFillEllipse( rectangle, segments, color, null, Rect.Zero, false );
		}

		/// <summary>
		/// Gets and sets default font for rendering.
		/// </summary>
		public Font DefaultFont
		{
			get { return defaultFont; }
			set { defaultFont = value; }
		}

		/// <summary>
		/// States that the screen renderer is created.
		/// </summary>
		public bool IsScreen
		{
			// True for a renderer built with a viewport, false for one built with a scene node.
			get { return renderingLocale; }
		}

		/// <summary>
		/// Gets viewport of the screen gui renderer. Screen gui renderer cannot be a null reference.
		/// </summary>
		public Viewport ViewportForScreenGuiRenderer
		{
			get { return viewportForScreenGuiRenderer; }
		}

		/// <summary>
		/// Gets sceneNode of the 3d gui. Screen gui renderer cannot be a null reference.
		/// </summary>
		public SceneNode SceneNodeFor3dInGameGuiRenderer
		{
			get { return sceneNodefor3dInGameGui; }
		}

		/// <summary>
		/// Gets and sets to apply post effects to the screen renderer.
		/// </summary>
		public bool ApplyPostEffectsToScreenRenderer
		{
			get { return applyPostEffectsToScreenRenderer; }
			set
			{
				// Log.Fatal is called for a scene-node renderer.
				if( !renderingLocale )
					Log.Fatal( "GuiRenderer: set ApplyPostEffectsToScreenRenderer: Working only for screen gui." );
				applyPostEffectsToScreenRenderer = value;
			}
		}



		///////////////////////////////////////////////

		void Register()
		{
			//set default fonts
			defaultFont = FontManager.Instance.LoadFont( "Default", 0.025f );
			// Loads the font named Default at height 0.025 and retries with the extra English
			// argument when that returns null.
			if( defaultFont == null )
				defaultFont = FontManager.Instance.LoadFont( "Default", "English", 0.025f );

			//register rendering events
			if( renderingLocale )
			{
				// Only a screen renderer listens for render queue starts.
				renderQueueListener = new GuiRendererRenderQueueListener( this );
				SceneManager.Instance.AddRenderQueueListener( renderQueueListener );
			}
			// Both kinds listen for device events so their GPU objects are dropped on device loss
			// and restore.
			RenderSystem.Instance.RenderSystemEvent += RenderSystemEvent;
		}

		/// <summary>
		/// Reverses Register; the listener exists only for a screen renderer, hence the null check.
		/// </summary>
		void Unregister()
		{
			//unregister rendering events
			RenderSystem.Instance.RenderSystemEvent -= RenderSystemEvent;
			if( renderQueueListener != null )
			{
				SceneManager.Instance.RemoveRenderQueueListener( renderQueueListener );
				renderQueueListener.Dispose();
				renderQueueListener = null;
			}
		}

		/// <summary>
		/// Submits items to the scene's render queue. A screen renderer without post effects sends
		/// only behind-scene items, to Queue1; with post effects it sends every item, the others to
		/// Overlay. A scene-node renderer sends everything to the group the caller passes.
		/// </summary>
		public unsafe void _AddToRenderQueue( Camera camera, RenderQueueGroups renderQueueGroupForNonScreenRendering )
		{
			//send actual objects for rendering
			RendererWorld.Instance.RenderPerformanceData_gui.Start();

			// Submission requires every push to have been matched by its pop.
			CheckThatAllStacksAreEmpty();

			// Each renderable gets a distance offset 0.01 smaller than the one before (0, -0.01,
			// -0.02, ...), so submissions carry their add order in that value.
			float maxUsedDistanceSquared = 0;

			foreach( Item item in itemsList )
			{
				if( renderingLocale && !applyPostEffectsToScreenRenderer && !item.renderBehindScene )
					continue;

				foreach( RenderableItem renderableItem in item.renderableItems )
				{
					C.CO* renderable = renderableItem.renderable;

					C.CO.SetDistanceSquaredOffset( renderable, maxUsedDistanceSquared );
					C.CO.SetLightListNeedUpdate( renderable );

					RendererWorld.Instance.RenderPerformanceData_gui.RenderObjectCountAdd();

					InternalRenderQueueGroupID group;
					if( renderingLocale )
					{
						if( item.renderBehindScene )
							group = InternalRenderQueueGroupID.Queue1;
						else
							group = InternalRenderQueueGroupID.Overlay;
					}
					else
					{
						group = (InternalRenderQueueGroupID)renderQueueGroupForNonScreenRendering;
					}

					C.CO.addToCurrentRenderQueue( renderable, group );

					maxUsedDistanceSquared -= 0.01f;
				}
			}
		}

		#region Making renderables

		unsafe void RenderFromQueue()
		{
			// Called from the Overlay listener for any viewport; it draws only for the viewport
			// this renderer was given.
			Viewport localViewport = SceneManager.Instance.GetCurrentViewport();
			if( localViewport != viewportForScreenGuiRenderer )
				return;

			CheckThatAllStacksAreEmpty();

			// With post effects applied, items went through _AddToRenderQueue instead, so this
			// loop draws nothing.
			bool drawLocale = false;
			if( applyPostEffectsToScreenRenderer )
				drawLocale = true;

			// Passed as true only for the first renderable drawn in this call.
			bool cameraChanged = true;
			foreach( Item item in itemsList )
			{
				// Behind-scene items were already submitted to Queue1 by _AddToRenderQueue.
				if( renderingLocale && item.renderBehindScene )
					continue;

				if( !drawLocale )
				{
					foreach( RenderableItem renderableItem in item.renderableItems )
					{
						//statistic
						RendererWorld.Instance.RenderPerformanceData_gui.RenderObjectCountAdd();

						C.CO* renderable = renderableItem.renderable;
						C.CO.RenderSystem_Render( renderable, localViewport.viewportData, cameraChanged );
						cameraChanged = false;
					}
				}
			}

			RenderSystem.Instance.RenderEndBatch();
		}

		/// <summary>
		/// Returns every cached item's renderables to the pool and empties the caches. In
		/// FrameEnded the caches hold only items not requested this frame, because each Add hit
		/// removed its entry.
		/// </summary>
		void ClearAllItems()
		{
			foreach( Item item in hashedQuadItems.Values )
				ClearItem( item );
			hashedQuadItems.Clear();

			foreach( Item item in hashedTextItems.Values )
				ClearItem( item );
			hashedTextItems.Clear();

			foreach( Item item in hashedLineItems.Values )
				ClearItem( item );
			hashedLineItems.Clear();

			foreach( Item item in hashedTrianglesItems.Values )
				ClearItem( item );
			hashedTrianglesItems.Clear();
		}

		void ClearFreeRenderableItemGroups()
		{
			// Destroys pooled renderables released before the previous frame and drops groups left
			// empty.
			for( int n = 0; n < freeRenderableItemGroupList.Count; n++ )
			{
				FreeRenderableItemGroup group = freeRenderableItemGroupList[ n ];

				// The first pass only detects expiry, so a new list is built only when something
				// must go.
				bool hasExpiredItems = false;
				foreach( RenderableItem renderableItem in group.list )
				{
					// A renderable released in the current or previous frame stays pooled; older
					// ones are destroyed.
					bool expired = renderableItem.lastReleaseRenderTime != RendererWorld.Instance.FrameRenderTime &&
					  renderableItem.lastReleaseRenderTime != RendererWorld.Instance.PreviousFrameRenderTime;
					if( expired )
					{
						hasExpiredItems = true;
						break;
					}
				}

				if( hasExpiredItems )
				{
					List<RenderableItem> newList = new List<RenderableItem>( group.list.Count );
					foreach( RenderableItem renderableItem in group.list )
					{
						bool expired = renderableItem.lastReleaseRenderTime != RendererWorld.Instance.FrameRenderTime &&
						  renderableItem.lastReleaseRenderTime != RendererWorld.Instance.PreviousFrameRenderTime;
						if( expired )
							DestroyRenderableItem( renderableItem );
						else
							newList.Add( renderableItem );
					}
					group.list = newList;
				}

				// Empty groups are removed; n-- keeps the next group from being skipped after
				// RemoveAt.
				if( group.list.Count == 0 )
				{
					freeRenderableItemGroupList.RemoveAt( n );
					n--;
				}
			}
		}

		internal void FrameEnded()
		{
			// End-of-frame order: check stacks, release unused cached items, cache this frame's
			// items, then prune the pool.
			CheckThatAllStacksAreEmpty();
			// Anything still in the caches was not requested this frame, so its renderables return
			// to the pool first.
			ClearAllItems();

			//move items to the cache
			foreach( Item item in itemsList )
			{
				QuadItemKey quadItemKey = item.itemKey as QuadItemKey;
				if( quadItemKey != null )
				{
					// The first item with a given key is cached; a duplicate, from the same
					// element drawn twice in a frame, is released to the pool.
					if( !hashedQuadItems.ContainsKey( quadItemKey ) )
						hashedQuadItems.Add( quadItemKey, item );
					else
						ClearItem( item );
					continue;
				}

				TextItemKey textItemKey = item.itemKey as TextItemKey;
				if( textItemKey != null )
				{
					if( !hashedTextItems.ContainsKey( textItemKey ) )
						hashedTextItems.Add( textItemKey, item );
					else
						ClearItem( item );
					continue;
				}

				LineItemKey lineItemKey = item.itemKey as LineItemKey;
				if( lineItemKey != null )
				{
					if( !hashedLineItems.ContainsKey( lineItemKey ) )
						hashedLineItems.Add( lineItemKey, item );
					else
						ClearItem( item );
					continue;
				}

				TrianglesItemKey trianglesItemKey = item.itemKey as TrianglesItemKey;
				if( trianglesItemKey != null )
				{
					if( !hashedTrianglesItems.ContainsKey( trianglesItemKey ) )
						hashedTrianglesItems.Add( trianglesItemKey, item );
					else
						ClearItem( item );
					continue;
				}
			}
			itemsList.Clear();

			// Runs last so renderables released above carry the current frame time and survive
			// this pruning.
			ClearFreeRenderableItemGroups();
		}

		internal void ClearAllContent()
		{
			// FrameEnded moves current items into the caches, ClearAllItems releases them all to
			// the pool, and the loop destroys everything pooled, leaving no GPU objects.
			FrameEnded();
			ClearAllItems();

			foreach( FreeRenderableItemGroup group in freeRenderableItemGroupList )
			{
				foreach( RenderableItem renderableItem in group.list )
					DestroyRenderableItem( renderableItem );
				group.list.Clear();
			}
			freeRenderableItemGroupList.Clear();
		}

		#endregion Making renderables

		#region Rendering System Events

		void RenderSystemEvent( RenderSystemEvents eventKind )
		{
			// On device loss or restore every renderable, buffer and material is destroyed; later
			// Add calls rebuild what they need.
			if( eventKind == RenderSystemEvents.DeviceLost || eventKind == RenderSystemEvents.DeviceRestored )
				ClearAllContent();
		}

		#endregion Rendering System Events

		/// <summary>
		/// Writes one quad into six consecutive vertices from a rectangle already in -1..1 space
		/// and its texture rectangle, then applies the output transform if enabled.
		/// </summary>
		unsafe void PrepareBufferVertex( BufferVertex* vertices, ref Rect rectangle, ref Rect textureCoordRectangle,
			Texture texture, uint color )
		{
			//set colors
			vertices[ 0 ].color = color;
			// Slots 3 and 5 are copied from 2 and 0 further down, so only slots 0, 1, 2 and 4 get
			// color and texture coordinates here.
			vertices[ 1 ].color = color;
			vertices[ 2 ].color = color;
			vertices[ 4 ].color = color;

			//set texture coordinates
			if( texture != null )
			{
				// Texture corners follow position corners: slot 0 uses left-top, 1 left-bottom, 2
				// right-bottom, 4 right-top of the texture rectangle.
				vertices[ 0 ].texCoord = new Vec2( textureCoordRectangle.Left, textureCoordRectangle.Top );
				vertices[ 1 ].texCoord = new Vec2( textureCoordRectangle.Left, textureCoordRectangle.Bottom );
				vertices[ 2 ].texCoord = new Vec2( textureCoordRectangle.Right, textureCoordRectangle.Bottom );
				vertices[ 4 ].texCoord = new Vec2( textureCoordRectangle.Right, textureCoordRectangle.Top );
			}
			else
			{
				vertices[ 0 ].texCoord = Vec2.Zero;
				vertices[ 1 ].texCoord = Vec2.Zero;
				vertices[ 2 ].texCoord = Vec2.Zero;
				vertices[ 4 ].texCoord = Vec2.Zero;
			}

			//set positions
			vertices[ 0 ].position = new Vec3( rectangle.Minimum.X, rectangle.Minimum.Y, 0 );
			// Triangles 0-1-2 and 3-4-5 (that is 2, 4, 0) share the diagonal between slots 0 and
			// 2.
			vertices[ 1 ].position = new Vec3( rectangle.Minimum.X, rectangle.Maximum.Y, 0 );
			vertices[ 2 ].position = new Vec3( rectangle.Maximum.X, rectangle.Maximum.Y, 0 );
			// Whole-struct copies duplicate the shared corners, including the color and texture
			// coordinate set above.
			vertices[ 3 ] = vertices[ 2 ];
			vertices[ 4 ].position = new Vec3( rectangle.Maximum.X, rectangle.Minimum.Y, 0 );
			vertices[ 5 ] = vertices[ 0 ];


			//out Geometry Transform
			if( outGeometryTransformEnabled )
			{
				// Output transform per vertex, e.g. scale (0.5, 0.5) with offset (0.5, 0.5) maps
				// -1..1 onto 0..1.
				for( int n = 0; n < 6; n++ )
				{
					Vec2 v = vertices[ n ].position.ToVec2() * _OutGeometryTransformScale + _OutGeometryTransformOffset;
					vertices[ n ].position = new Vec3( v, 0 );
				}
			}
		}

		/// <summary>
		/// Writes the two vertices of a line, untextured, and applies the output transform if
		/// enabled.
		/// </summary>
		unsafe void PrepareBufferVertex( BufferVertex* vertices, ref Vec2 start, ref Vec2 end, uint color )
		{
			vertices[ 0 ].color = color;
			vertices[ 1 ].color = color;

			vertices[ 0 ].texCoord = Vec2.Zero;
			vertices[ 1 ].texCoord = Vec2.Zero;

			vertices[ 0 ].position = new Vec3( start.X, start.Y, 0 );
			vertices[ 1 ].position = new Vec3( end.X, end.Y, 0 );

			//out Geometry Transform
			if( outGeometryTransformEnabled )
			{
				for( int n = 0; n < 2; n++ )
				{
					Vec2 v = vertices[ n ].position.ToVec2() * _OutGeometryTransformScale + _OutGeometryTransformOffset;
					vertices[ n ].position = new Vec3( v, 0 );
				}
			}
		}

		/// <summary>
		/// Writes a single triangle vertex; the caller advances the pointer. Color is converted per
		/// vertex because each triangle vertex carries its own.
		/// </summary>
		unsafe void PrepareBufferVertex( BufferVertex* vertices, ref TriangleVertex original )
		{
			vertices->position = new Vec3( original.Position.X, original.Position.Y, 0 );
			vertices->texCoord = original.TexCoord;

			vertices->color = RenderSystem.Instance.ConvertColorValue( original.Color );

			//out Geometry Transform
			if( outGeometryTransformEnabled )
			{
				Vec2 v = vertices->position.ToVec2() * _OutGeometryTransformScale + _OutGeometryTransformOffset;
				vertices->position = new Vec3( v, 0 );
			}
		}


		/// <summary>
		/// Releases an item's renderables to the pool, or destroys them when caching is off.
		/// </summary>
		void ClearItem( Item item )
		{
			foreach( RenderableItem renderableItem in item.renderableItems )
				FreeRenderableItem( renderableItem );
		}

		/// <summary>
		/// Releases cached items that use the texture. A dictionary cannot change while it is
		/// enumerated, so each pass finds one match, breaks, removes it and starts over until a
		/// pass finds none. Only the caches are searched, and lines are skipped because they bind
		/// no texture.
		/// </summary>
		internal void ClearCurrentDataForTexture( Texture texture )
		{
			//searchement quad key dictionary
			while( true )
			{
				Item find = null;
				QuadItemKey findKey = null;

				foreach( KeyValuePair<QuadItemKey, Item> pair in hashedQuadItems )
				{
					QuadItemKey key = pair.Key;
					if( key.texture == texture )
					{
						find = pair.Value;
						findKey = key;
						break;
					}
				}

				if( find != null )
				{
					ClearItem( find );
					hashedQuadItems.Remove( findKey );
				}
				else
					break;
			}

			//searchement text key dictionary
			while( true )
			{
				Item find = null;
				TextItemKey findKey = null;

				foreach( KeyValuePair<TextItemKey, Item> pair in hashedTextItems )
				{
					TextItemKey key = pair.Key;
					// Text items match when their font holds the texture.
					if( key.font != null && key.font.ContainsTexture( texture ) )
					{
						find = pair.Value;
						findKey = key;
						break;
					}
				}

				if( find != null )
				{
					ClearItem( find );
					hashedTextItems.Remove( findKey );
				}
				else
					break;
			}

			//searchement triangles key dictionary
			while( true )
			{
				Item find = null;
				TrianglesItemKey findKey = null;

				foreach( KeyValuePair<TrianglesItemKey, Item> pair in hashedTrianglesItems )
				{
					TrianglesItemKey key = pair.Key;
					if( key.texture == texture )
					{
						find = pair.Value;
						findKey = key;
						break;
					}
				}

				if( find != null )
				{
					ClearItem( find );
					hashedTrianglesItems.Remove( findKey );
				}
				else
					break;
			}
		}

		/// <summary>
		/// Part of every cache key, so changing it between frames makes cached items miss.
		/// </summary>
		public bool _OutGeometryTransformEnabled
		{
			get { return outGeometryTransformEnabled; }
			set { outGeometryTransformEnabled = value; }
		}

		/// <summary>
		/// Multiplies positions already in -1..1 space before the offset is added.
		/// </summary>
		public Vec2 _OutGeometryTransformScale
		{
			get { return outGeometryTransformScale; }
			set { outGeometryTransformScale = value; }
		}

		/// <summary>
		/// Added after scaling, in -1..1 space.
		/// </summary>
		public Vec2 _OutGeometryTransformOffset
		{
			get { return outGeometryTransformOffset; }
			set { outGeometryTransformOffset = value; }
		}

		/// <summary>
		/// Makes a shader and extra textures current for the following Add calls until the matching
		/// pop.
		/// </summary>
		public void PushCustomShaderMode( string sourceFileName, IList<CustomShaderModeTexture> additionalTextures, IList<CustomShaderModeParameter> parameters )
		{
			// Without shader model 3 both push and pop do nothing, so calls stay balanced and
			// elements keep the default shader.
			if( !RenderSystem.Instance.HasShaderModel3() )
				return;
			CustomShaderModeItem mode = new CustomShaderModeItem();
			mode.sourceFileName = sourceFileName;
			// Copied into arrays so later changes to the caller's lists do not reach keys or
			// materials.
			if( additionalTextures != null )
			{
				mode.additionalTextures = new CustomShaderModeTexture[ additionalTextures.Count ];
				for( int n = 0; n < mode.additionalTextures.Length; n++ )
					mode.additionalTextures[ n ] = additionalTextures[ n ];
			}
			if( parameters != null )
			{
				mode.parameters = new CustomShaderModeParameter[ parameters.Count ];
				for( int n = 0; n < mode.parameters.Length; n++ )
					mode.parameters[ n ] = parameters[ n ];
			}

			customShaderModesStack.Push( mode );
			currentCustomShaderMode = mode;
		}

		public void PopCustomShaderMode()
		{
			// Same shader model 3 check as the push, so the stack is never popped without a
			// matching push.
			if( !RenderSystem.Instance.HasShaderModel3() )
				return;
			if( customShaderModesStack.Count == 0 )
				Log.Fatal( "GuiRenderer: PopCustomShaderMode: customShaderModesStack.Count == 0." );

			customShaderModesStack.Pop();
			// The previous mode becomes current again; an empty stack means the default shader.
			if( customShaderModesStack.Count != 0 )
				currentCustomShaderMode = customShaderModesStack.Peek();
			else
				currentCustomShaderMode = null;
		}

		/// <summary>
		/// Builds one renderable: a 24-byte vertex declaration matching BufferVertex, a dynamic
		/// write-only buffer of bufferVertexCount vertices, and a uniquely named material set up
		/// for this renderer kind, shader file and texture unit count. Returns null when the buffer
		/// cannot be created.
		/// </summary>
		unsafe RenderableItem CreateRenderableItem( string sourceFileName, int usingTextureCount, int bufferVertexCount )
		{
			RenderableItem item = new RenderableItem();
			item.vertexData = new VertexData();

			//vertex data
			VertexDeclaration vertexDeclaration = item.vertexData.VertexDeclaration;
			// Offsets 0, 12 and 16 must stay in step with the field order of BufferVertex.
			vertexDeclaration.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position );
			vertexDeclaration.AddElement( 0, 12, VertexElementType.Color, VertexElementSemantic.Diffuse );
			vertexDeclaration.AddElement( 0, 16, VertexElementType.Float2, VertexElementSemantic.TextureCoordinates );

			//hardware vertex buffer
			HardwareVertexBuffer vertexBuffer = HardwareBufferManager.Instance.CreateVertexBuffer(
				vertexDeclaration.GetVertexSizeInBytes( 0 ), bufferVertexCount, HardwareBuffer.Usage.DynamicWriteOnly
				);

			if( vertexBuffer == null )
			{
				item.vertexData.Dispose();
				return null;
			}

			// The binding is given true as its last argument, handing the buffer to the vertex
			// data, which DestroyRenderableItem disposes.
			item.vertexData.VertexBufferBinding.SetBinding( 0, vertexBuffer, true );

			//material
			string uniqueName = HighLevelMaterialManager.Instance.GetUniqueMaterialName( "__GuiRenderer" );
			// A unique name per renderable gives each its own material, so blend factors and
			// textures can differ between renderables.
			_GuiRendererMaterial mat = (_GuiRendererMaterial)HighLevelMaterialManager.Instance.CreateMaterial( uniqueName,
				"_GuiRendererMaterial" );
			mat._InitializeForRendering( renderingLocale, sourceFileName, usingTextureCount );
			mat.PostCreate();
			item.material = mat;

			// Ties the renderable to this renderer's data block, its vertex data and its material.
			item.renderable = (C.CO*)C.CO.New( RendererWorld.systemNativeReference, guiRendererDataMemory,
				sizeof( C.CO.GuiRendererData ), item.vertexData.nativeReference, item.material.BaseMaterial.nativeReference );

			return item;
		}

		unsafe void DestroyRenderableItem( RenderableItem item )
		{
			// Releases the renderable, vertex data and material in that order, nulling each so a
			// second call does nothing.
			if( item.renderable != null )
			{
				C.CO.Delete( item.renderable );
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
		/// Blending for following Add calls; applied to new and cached items alike by
		/// ApplyBlendingType.
		/// </summary>
		public void PushSpecialBlendingType( BlendingTypes blendingType )
		{
			blendingTypesStack.Push( blendingType );
			currentBlendingType = blendingType;
		}

		/// <summary>
		/// Restores the previous blending type, or AlphaBlend when the stack empties.
		/// </summary>
		public void PopSpecialBlendingType()
		{
			if( blendingTypesStack.Count == 0 )
				Log.Fatal( "GuiRenderer: PopSpecialBlendingType: blendingTypes.Count == 0." );

			blendingTypesStack.Pop();
			if( blendingTypesStack.Count != 0 )
				currentBlendingType = blendingTypesStack.Peek();
			else
				currentBlendingType = BlendingTypes.AlphaBlend;
		}

		/// <summary>
		/// Items added while true are drawn through Queue1 instead of the Overlay listener on a
		/// screen renderer.
		/// </summary>
		public void PushRenderBehindScene( bool renderBehindScene )
		{
			renderBehindSceneStack.Push( renderBehindScene );
			currentRenderBehindScene = renderBehindScene;
		}

		/// <summary>
		/// Restores the previous value, or false when the stack empties.
		/// </summary>
		public void PopRenderBehindScene()
		{
			if( renderBehindSceneStack.Count == 0 )
				Log.Fatal( "GuiRenderer: PopRenderBehindScene: renderBehindSceneStack.Count == 0." );

			renderBehindSceneStack.Pop();
			if( renderBehindSceneStack.Count != 0 )
				currentRenderBehindScene = renderBehindSceneStack.Peek();
			else
				currentRenderBehindScene = false;
		}

		/// <summary>
		/// Filtering for texture unit 0 of renderables filled while the mode is current.
		/// </summary>
		public void PushTextureFilteringMode( TextureFilteringModes mode )
		{
			textureFilteringModeStack.Push( mode );
			currentTextureFilteringMode = mode;
		}

		/// <summary>
		/// Restores the previous mode, or Linear when the stack empties.
		/// </summary>
		public void PopTextureFilteringMode()
		{
			if( textureFilteringModeStack.Count == 0 )
				Log.Fatal( "GuiRenderer: PopTextureFilteringMode: textureFilteringModeStack.Count == 0." );

			textureFilteringModeStack.Pop();
			if( textureFilteringModeStack.Count != 0 )
				currentTextureFilteringMode = textureFilteringModeStack.Peek();
			else
				currentTextureFilteringMode = TextureFilteringModes.Linear;
		}

		void CheckThatAllStacksAreEmpty()
		{
			// Called at queue submission, drawing and FrameEnded; any push left open triggers
			// Log.Fatal naming its stack.
			if( renderBehindSceneStack.Count != 0 )
				Log.Fatal( "GuiRenderer: Not all \"render behind scene\" values are removed from stack." );

			if( blendingTypesStack.Count != 0 )
				Log.Fatal( "GuiRenderer: Not all blending type values are removed from stack." );

			if( customShaderModesStack.Count != 0 )
				Log.Fatal( "GuiRenderer: Not all custom shader mode values are removed from stack." );

			if( clipRectanglesStack.Count != 0 )
				Log.Fatal( "GuiRenderer: Not all clip rectangle values are removed from stack." );

			if( textureFilteringModeStack.Count != 0 )
				Log.Fatal( "GuiRenderer: Not all texture filtering mode values are removed from stack." );
		}

		void GetClipRectangle( out Rect result )
		{
			// Rect.Cleared means no clip is active; callers test IsCleared for that.
			if( clipRectanglesStack.Count != 0 )
				result = clipRectanglesStack.Peek();
			else
				result = Rect.Cleared;
		}

		/// <summary>
		/// Nested clips intersect with the current one, so an inner clip never widens the outer.
		/// Pushing a cleared rectangle repeats the current clip so pops stay balanced. Example:
		/// current 0..0.5 and new 0.25..1 in X give 0.25..0.5.
		/// </summary>
		public void PushClipRectangle( Rect clipRectangle )
		{
			Rect oldClipRect;
			GetClipRectangle( out oldClipRect );

			Rect res;
			if( !clipRectangle.IsCleared() )
			{
				if( !oldClipRect.IsCleared() )
					res = oldClipRect.Intersect( clipRectangle );
				else
					res = clipRectangle;
			}
			else
			{
				res = oldClipRect;
			}

			clipRectanglesStack.Push( res );
		}

		public void PopClipRectangle()
		{
			if( clipRectanglesStack.Count == 0 )
				Log.Fatal( "GuiRenderer: PopClipRectangle: clipRectanglesStack.Count == 0." );

			// Popping restores the outer clip because each entry already holds the intersected
			// rectangle.
			clipRectanglesStack.Pop();
		}

		internal bool HasItems()
		{
			// True once any element has been added this frame; FrameEnded empties the list.
			return itemsList.Count != 0;
		}

		///<summary>
		///Gets or sets a value if false then caching is non-active and iterations do drawing without caching methods calculation.
		///</summary>
		public bool EnableCache
		{
			// Read at lookup, pool take and pool return, so changing it mid-frame affects only
			// later calls.
			get { return enableCache; }
			set { enableCache = value; }
		}

		public bool IsTextureCurrentlyIsUse( Texture texture )
		{
			// Checks only items added this frame, not the caches; quads and triangles match by
			// texture, text by a font containing it, lines never.
			if( texture == null )
				return false;

			foreach( Item item in itemsList )
			{
				{
					QuadItemKey key = item.itemKey as QuadItemKey;
					if( key != null && key.texture == texture )
						return true;
				}
				{
					TextItemKey key = item.itemKey as TextItemKey;
					if( key != null && key.font != null && key.font.ContainsTexture( texture ) )
						return true;
				}
				{
					TrianglesItemKey key = item.itemKey as TrianglesItemKey;
					if( key != null && key.texture == texture )
						return true;
				}
			}

			return false;
		}
	}
}
