namespace Engine.Renderer
{
	/// <summary>
	/// Base class representing a single keyframe for animation purposes.
	/// </summary>
	public abstract class KeyFrame
	{
		unsafe Interop.KeyFrameNative* nativePtr;

		/// <summary>Internal constructor.</summary>
		internal unsafe KeyFrame( Interop.KeyFrameNative* nativePtr )
		{
			this.nativePtr = nativePtr;
		}

		///<summary>
		///Gets the time index this keyframe represents (in seconds).
		///</summary>
		unsafe public float Time
		{
			get { return Interop.KeyFrameNative.getTime( nativePtr ); }
		}
	}
}
