/*
 * Exposes a native transform key frame's translation, rotation and scale. Each getter copies the
 * value out of the native pointer, and each setter passes a local copy by reference. The base
 * KeyFrame receives the same object cast to its key-frame form. Rotation is converted to and from
 * the engine's Quat through QuaternionData.
 */
using Interop;
using OgreInterop2;
using Engine.MathEx;

namespace Engine.Renderer
{
	public sealed class TransformKeyFrame : KeyFrame
	{
		unsafe TransformKeyFrameNative* pointer;

		internal unsafe TransformKeyFrame( TransformKeyFrameNative* pointer )
			: base( (KeyFrameNative*)TransformKeyFrameNative.castToKeyFrame( pointer ) )
		{
			this.pointer = pointer;
		}

		public unsafe Vec3 Position
		{
			get { return *(Vec3*)TransformKeyFrameNative.getTranslate( pointer ); }
			set
			{
				Vec3 v = value;
				TransformKeyFrameNative.setTranslate( pointer, ref v );
			}
		}

		public unsafe Quat Rotation
		{
			get
			{
				QuaternionData q = *(QuaternionData*)TransformKeyFrameNative.getRotation( pointer );
				Quat toReturn;
				QuaternionData.CopyToQuat( ref q, out toReturn );
				return toReturn;
			}
			set
			{
				QuaternionData q;
				QuaternionData.CopyFromQuat( ref value, out q );
				TransformKeyFrameNative.setRotation( pointer, ref q );
			}
		}

		public unsafe Vec3 Scale
		{
			get { return *(Vec3*)TransformKeyFrameNative.getScale( pointer ); }
			set
			{
				Vec3 v = value;
				TransformKeyFrameNative.setScale( pointer, ref v );
			}
		}
	}
}
