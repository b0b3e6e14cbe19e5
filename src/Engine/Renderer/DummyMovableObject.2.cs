/*
 * Wraps a native movable object with no geometry, so other objects can be attached to it. This
 * class is responsible for deleting the native instance.
 */
using Engine.MathEx;
using NativeRenderBindings = OgreInterop;
using NativeExtraBindings = Interop;

namespace Engine.Renderer
{
	///<summary>A movable object that has not geometry, used to attach other MovableObjects to.</summary>
	public unsafe sealed class DummyMovableObject : MovableObject
	{
		unsafe NativeRenderBindings.DummyMovableObjectInterop* ptrInstance;

		internal unsafe DummyMovableObject( NativeRenderBindings.DummyMovableObjectInterop* ptr )
		{
			ptrInstance = ptr;

			// The derived pointer is kept so it can be deleted later, while the base
			// movable-object view is attached with type Dummy.
			Attach( (NativeExtraBindings.NativeMovableObject*)NativeRenderBindings.DummyMovableObjectInterop.castToMovableObject( ptr ), MovableTypes.Dummy );
		}

		public override void Dispose()
		{
			// A null pointer marks an object that is already disposed, so a repeated Dispose only
			// reaches base.Dispose.
			if( ptrInstance != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()",
						System.Reflection.MethodBase.GetCurrentMethod().Name );

				Destroy();
				NativeRenderBindings.DummyMovableObjectInterop.Delete( ptrInstance );
				ptrInstance = null;
			}
			base.Dispose();
		}
	}
}
