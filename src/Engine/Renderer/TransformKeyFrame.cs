/*
 * Exposes a native transform keyframe's translation, rotation and scale as engine math types,
 * reading and writing the native values directly.
 */
#region Using directives
using Engine.MathEx;
#endregion

namespace Engine.Renderer
{
	public sealed class TransformKeyFrame : KeyFrame
	{
		unsafe RenderSystemNative.TransformKeyFrame* transformKeyFrame;

		//

		internal unsafe TransformKeyFrame( RenderSystemNative.TransformKeyFrame* owner )
			: base( ( RenderSystemNative.KeyFrame* )RenderSystemNative.TransformKeyFrame.castToKeyFrame( owner ) )
		{
			// The base class gets the same native keyframe cast to its base type, while this field
			// keeps the typed pointer for the transform calls.
			transformKeyFrame = owner;
		}

		public unsafe Vec3 Position
		{
			get
			{
				// Reinterprets the native vector memory as Vec3 and copies it, so Vec3 must share
				// the native layout.
				return *( Vec3* )RenderSystemNative.TransformKeyFrame.getTranslate( transformKeyFrame );
			}
			set
			{
				Vec3 v = value;
				RenderSystemNative.TransformKeyFrame.setTranslate( transformKeyFrame, ref v );
			}
		}

		public unsafe Quat Rotation
		{
			get
			{
				// The native quaternion is copied out and converted to Quat, and the setter
				// converts the other way, so all translation between the two quaternion types
				// stays inside convert.
				RenderSystemNative.ogre_quaternion_t p = *( RenderSystemNative.ogre_quaternion_t* )RenderSystemNative.TransformKeyFrame.getRotation( transformKeyFrame );
				Quat result;
				RenderSystemNative.ogre_quaternion_t.convert( ref p, out result );
				return result;
			}
			set
			{
				RenderSystemNative.ogre_quaternion_t p;
				RenderSystemNative.ogre_quaternion_t.convert( ref value, out p );
				RenderSystemNative.TransformKeyFrame.setRotation( transformKeyFrame, ref p );
			}
		}

		public unsafe Vec3 Scale
		{
			get
			{
				return *( Vec3* )RenderSystemNative.TransformKeyFrame.getScale( transformKeyFrame );
			}
			set
			{
				Vec3 v = value;
				RenderSystemNative.TransformKeyFrame.setScale( transformKeyFrame, ref v );
			}
		}
	}
}
