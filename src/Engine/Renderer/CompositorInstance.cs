namespace Engine.Renderer;

using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using OgreInterop;
using OgreInterop2;

/// <summary>
/// Defines an instance of a compositor.
/// </summary>
/// <remarks>
/// 	This class defines an instantiation of a Compositor for use on a
/// 	specific viewport. Each instance of a Compositor must create an instance
/// 	of this class to support it's use on a particular viewport - however this is
/// 	handled automatically by the Viewport when a composition effect is enabled, so 
/// 	clients will not normally have to create these manually.
/// </remarks>
public class CompositorInstance
{
	protected CompositorInstance() { }

	Compositor compositor;
	CompositionTechnique technique;
	Viewport owner;
	bool enabled;

	//

	internal unsafe CompositorInstanceListenerNative* nativeListener;

	internal bool isAttached;

	internal unsafe CompositorInstanceInterop* nativeInstance;


	static unsafe CompositorInstanceListenerNative.notifyMaterialSetupDelegate notifyMaterialSetupDelegate =
		new CompositorInstanceListenerNative.notifyMaterialSetupDelegate( _notifyMaterialSetup );

	static unsafe CompositorInstanceListenerNative.notifyMaterialRenderDelegate notifyMaterialRenderDelegate =
		new CompositorInstanceListenerNative.notifyMaterialRenderDelegate( _notifyMaterialRender );

	static CompositorInstanceListenerNative.notifyOnBeforeCreateTextureDelegate notifyOnBeforeCreateTextureDelegate =
		new CompositorInstanceListenerNative.notifyOnBeforeCreateTextureDelegate( _notifyOnBeforeCreateTexture );

	GCHandle _gcHandle;

	//

	internal unsafe void Attach( CompositorInstanceInterop* instance, Compositor filter, Viewport vp )
	{
		this.nativeInstance = instance;
		compositor = filter;
		owner = vp;

		_gcHandle = GCHandle.Alloc( this );

		nativeListener = (CompositorInstanceListenerNative*)CompositorInstanceListenerNative.New( GCHandle.ToIntPtr( _gcHandle ),
			notifyMaterialSetupDelegate, notifyMaterialRenderDelegate, notifyOnBeforeCreateTextureDelegate );
		CompositorInstanceInterop.addListener( instance, nativeListener );
		isAttached = true;
	}

	internal unsafe void Dispose()
	{
		if( (IntPtr)nativeInstance != IntPtr.Zero )
		{
			if( RendererWorld.Instance == null )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

			if( isAttached )
			{
				// Remove compositor material listener
				CompositorInstanceInterop.removeListener( nativeInstance, nativeListener );
				isAttached = false;
			}

			CompositorInstanceListenerNative.Delete( nativeListener );
			nativeListener = null;

			_gcHandle.Free();
			nativeInstance = null;
		}
	}


	/// <summary>
	/// Gets the Compositor which created this instance.
	/// </summary>
	public Compositor Compositor { get { return compositor; } }


	/// <summary>
	/// Gets the owner viewport for this compositor instance.
	/// </summary>
	public Viewport Owner { get { return owner; } }

	/// <summary>
	/// Gets/Sets whether this CompositorInstance is enabled or not.
	/// </summary>
	/// <remarks>
	/// Instances are enabled on a per-Viewport basis (by default all instances are disabled).
	/// </remarks>
	public bool Enabled
	{
		get
		{
			return enabled;
		}
		set
		{
			if( enabled == value )
				return;

			enabled = value;

			if( enabled )
			{
				// While the device is lost or the viewport has no size yet,
				// the viewport is asked to recomposite later.
				RenderSystem rs = RenderSystem.Instance;
				bool bFinishedDeviceWork = !rs.IsDeviceLost();
				if( bFinishedDeviceWork )
				{
					Recti rect = owner.DimensionsInPixels;
					Vec2i size = rect.Size;
					if( ( size.X <= 0 ) || ( size.Y <= 0 ) )
						bFinishedDeviceWork = false;
				}
				if( !bFinishedDeviceWork )
				{
					owner.MarkCompositorsDirty();
					return;
				}
				if( owner.compositorsDirty )
					return;
			}
			SetRealEnabled( enabled && RendererWorld.Instance.ForceEnableCompositors );
		}
	}

	/// <summary>
	/// Is this instance enabled and currently attached to the viewport?
	/// </summary>
	bool realEnabled;
	public bool RealEnabled { get { return realEnabled; } }

	/// <summary>
	/// Gets the technique used by this instance.
	/// </summary>
	public unsafe CompositionTechnique Technique
	{
		get
		{
			if( technique == null )
			{
				CompositionTechnique2* t = (CompositionTechnique2*)CompositorInstanceInterop.getTechnique( nativeInstance );
				if( (IntPtr)t != IntPtr.Zero )
				{
					foreach( CompositionTechnique tek in compositor.Techniques )
					{
						if( tek.nativeTechnique == t )
						{
							technique = tek;
							break;
						}
					}
				}
			}
			return technique;
		}
	}

	/// <summary>
	/// Called when this instance is created.
	/// </summary>
	protected virtual void OnCreate()
	{
	}
	/// <summary>
	/// Called when this instance is to be destroyed.
	/// </summary>
	protected virtual void OnDestroy()
	{
	}

	/// <summary>
	/// Event raised when a texture is about to be created.
	/// </summary>
	protected virtual void OnCreateTexture( string definitionName, ref Vec2i size )
	{
	}

	/// <summary>
	/// Event raised when compositor parameters need to be updated.
	/// </summary>
	protected virtual void OnUpdateParameters( CompositorParameters parameters )
	{
	}

	/// <summary>
	/// Update shared compositor parameters.
	/// </summary>
	/// <param name="parameters">The parameters object to update.</param>
	public void UpdateParameters( CompositorParameters parameters )
	{
		OnUpdateParameters( parameters );
	}

	/// <summary>
	/// Event raised after a target operation has set up its local textures and is about to set up a pass material.
	/// </summary>
	protected virtual void OnMaterialSetup( uint passId, Material material )
	{
	}
	/// <summary>
	/// Event raised when a target operation is about to have a pass material render queued.
	/// </summary>
	/// <param name="skipPass">Optionally skip this pass.</param>
	protected virtual void OnMaterialRender( uint passId, Material material, ref bool skipPass )
	{
	}

	/// <summary>
	/// Calls OnCreate.
	/// </summary>
	internal void InvokeCreate()
	{
		OnCreate();
	}

	/// <summary>
	/// Calls OnDestroy.
	/// </summary>
	internal void InvokeDestroy()
	{
		OnDestroy();
	}

	#region Native Callbacks

	static unsafe void _notifyMaterialSetup( IntPtr thisPtr, uint passId, void* mat )
	{
		GCHandle gch = GCHandle.FromIntPtr( thisPtr );
		CompositorInstance inst = (CompositorInstance)gch.Target;

		Material material = Renderer.MaterialManager.Instance.RegisterMaterial( (MaterialPtrInterop*)mat, false );
		material.Touch();

		inst.OnMaterialSetup( passId, material );

		material.Dispose();
	}
	static unsafe void _notifyMaterialRender( IntPtr thisPtr, uint passId, void* mat, ref bool skipPass )
	{
		GCHandle gch = GCHandle.FromIntPtr( thisPtr );
		CompositorInstance inst = (CompositorInstance)gch.Target;

		Material material = Renderer.MaterialManager.Instance.RegisterMaterial( (MaterialPtrInterop*)mat, false );
		material.Touch();

		inst.OnMaterialRender( passId, material, ref skipPass );

		material.Dispose();
	}

	static void _notifyOnBeforeCreateTexture( IntPtr thisPtr, string definitionName, ref int width, ref int height )
	{
		GCHandle gch = GCHandle.FromIntPtr( thisPtr );
		CompositorInstance inst = (CompositorInstance)gch.Target;

		Vec2i size = new Vec2i( width, height );
		inst.OnCreateTexture( definitionName, ref size );

		if( size.X < 1 )
			size.X = 1;
		if( size.Y < 1 )
			size.Y = 1;

		width = size.X;
		height = size.Y;
	}

	#endregion

	/// <summary>
	/// Add or remove this instance from the chain on the viewport.
	/// </summary>
	internal unsafe void SetRealEnabled( bool bAttach )
	{
		realEnabled = bAttach;
		CompositorManagerInterop.setCompositorEnabled( RendererWorld.NativeRoot,
			owner.nativeViewport, Compositor.Name, bAttach );
	}
};
