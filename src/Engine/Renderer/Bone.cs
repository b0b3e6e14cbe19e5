#region Using directives

using System.Drawing.Design;
using Engine.MathEx;
using Engine.FileSystem;
using System.Collections.Generic;
using OgreInterop2;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// There can be any number of bones in a skeleton, and they are connected together by links, resulting in a hierarchy.
	/// </summary>
	/// <remarks>
	/// Each bone has a base orientation and position being its rest position. Any vertices bound to a bone are bound relative to this rest position.
	///
	/// Note that the members of this class which alter state such as Position all take effect immediately. If you are using blended animation, the transforms will be overridden when the animation is applied.
	/// </remarks>
	public sealed class Bone
	{
		Skeleton owner;
		internal unsafe NativeBone* nativeBone;
		internal Bone parent;
		internal List<Bone> children = new List<Bone>();

		internal unsafe Bone( Skeleton owner, NativeBone* nativeBone )
		{
			this.owner = owner;
			this.nativeBone = nativeBone;
		}

		public unsafe string Name
		{
			get { return NativeBridge.ReadOutString( NativeBone.getName( (void*)nativeBone ) ); }
		}

		public unsafe int Handle
		{
			get { return NativeBone.getHandle( (void*)nativeBone ); }
		}

		public unsafe Vec3 Position
		{
			get { return *(Vec3*)NativeBone.getPosition( (void*)nativeBone ); }
			set
			{
				NativeBone.setPosition( (void*)nativeBone, ref value );
			}
		}

		public unsafe Quat Rotation
		{
			get
			{
				QuaternionData ceValue;
				NativeBone.getOrientation( (void*)nativeBone, out ceValue );
				Quat managedValue;
				QuaternionData.CopyToQuat( ref ceValue, out managedValue );
				return managedValue;
			}
			set
			{
				QuaternionData.CopyFromQuat( ref value, out QuaternionData ceValue );
				NativeBone.setOrientation( (void*)nativeBone, ref ceValue );
			}
		}

		public unsafe Vec3 Scale
		{
			get
			{
				return *(Vec3*)NativeBone.getScale( (void*)nativeBone );
			}
			set
			{
				NativeBone.setScale( (void*)nativeBone, ref value );
			}
		}

		public unsafe bool ManuallyControlled
		{
			get { return NativeBone.isManuallyControlled( (void*)nativeBone ); }
			set { NativeBone.setManuallyControlled( (void*)nativeBone, value ); }
		}

		public ICollection<Bone> Children
		{
			get { return children; }
		}

		public Bone Parent
		{
			get { return parent; }
		}

		public Skeleton Owner
		{
			get { return owner; }
		}

		public unsafe Vec3 GetDerivedPosition()
		{
			return *(Vec3*)NativeBone.getDerivedPosition( (void*)nativeBone );
		}

		public unsafe Quat GetDerivedRotation()
		{
			QuaternionData ceValue;
			NativeBone.getDerivedOrientation( (void*)nativeBone, out ceValue );
			Quat managedValue;
			QuaternionData.CopyToQuat( ref ceValue, out managedValue );
			return managedValue;
		}

		public unsafe Vec3 GetDerivedScale()
		{
			return *(Vec3*)NativeBone.getDerivedScale( (void*)nativeBone );
		}
	}
}
