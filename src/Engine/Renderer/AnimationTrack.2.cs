#region Using Directives


#endregion Using Directives

namespace Engine.Renderer
{
   /// <summary>
   /// Represents an animation track, a sequence of keyframes 
   /// representing a changes to a single item along a timeline.
   /// </summary>
    public abstract class AnimationTrack
    {
      private unsafe Interop.AnimationTrackNative* handle;
      private Animation parent;

      unsafe internal AnimationTrack( Animation parent, Interop.AnimationTrackNative* handle )
		{
         this.parent = parent;
         this.handle = handle;
		}

      public Animation Parent
      {
         get { return parent; }
      }

      public unsafe int Handle
      {
         get { return Interop.AnimationTrackNative.getHandle( handle ); }
      }

      public unsafe void Optimize()
      {
         Interop.AnimationTrackNative.optimise( handle );
      }

      public unsafe int GetKeyFramesCount()
      {
         return Interop.AnimationTrackNative.getNumKeyFrames( handle );
      }
    }
}
