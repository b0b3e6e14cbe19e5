/*
 * Wraps a native dummy movable object. The constructor keeps the native pointer and attaches its
 * movable-object view with type Dummy. Dispose detaches before deleting the native object and
 * nulls the pointer, so a second call only reaches base.Dispose.
 */
namespace Engine.Renderer
{
	/// <summary>
	/// A class with no special behaviour, used for testing purposes.
	/// </summary>
	public sealed class DummyMovableObject : MovableObject
	{
		unsafe NativeDummyMovableObject* realObject;

		unsafe internal DummyMovableObject( NativeDummyMovableObject* obj )
		{
			unsafe
			{
				realObject = obj;
				_attachNative( (NativeMovableObject*)(NativeDummyMovableObject.castToMovableObject( obj )), MovableTypes.Dummy );
			}
		}

		unsafe public override void Dispose()
		{
			if( realObject != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				_detachNative();

				NativeDummyMovableObject.Delete( realObject );

				realObject = null;
			}

			base.Dispose();
		}
	}
}
