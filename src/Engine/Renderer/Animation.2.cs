/*
 * Wraps a native animation handle, reads its name and length, and keeps managed wrappers for its
 * vertex and node tracks. Each kind of track sits in its own dictionary keyed by track handle. A
 * dictionary stays null until first needed. It is then filled by asking native code to enumerate
 * the tracks through a static callback, and a static field routes each callback to the instance
 * that is loading. Create and Destroy methods load the dictionary first, then change the native
 * animation and the dictionary together.
 */
#region Using Directives
using System.Collections.Generic;
#endregion Using Directives

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a collection of animation tracks for both mesh-level (morph) and 
	/// skeleton-level (determines Bone positions) animation.
	/// </summary>
	public sealed class Animation
	{
		/// <summary>
		/// Native animation pointer given by the constructor; every property and method forwards it
		/// to the native functions.
		/// </summary>
		private unsafe OgreNative.Misc.AnimationNative* handle;

		unsafe internal Animation( OgreNative.Misc.AnimationNative* handle )
		{
			this.handle = handle;
		}

		/// <summary>
		/// Null until GetVertexTracks runs; afterwards maps each track handle to its wrapper.
		/// </summary>
		private Dictionary<int, VertexAnimationTrack> vertexTracks;
		/// <summary>
		/// The callbacks are static and receive only a track pointer, so this names the instance
		/// whose dictionary they fill; it is set only while the native enumeration call runs.
		/// </summary>
		private static Animation vertexTracksCreated;


		private Dictionary<int, NodeAnimationTrack> nodeTracks;
		private static Animation nodeTracksCreated;


		/// <summary>
		/// Stored in static fields so one delegate instance per track kind stays referenced and is
		/// reused for every native enumeration.
		/// </summary>
		private static OgreNative.Misc.AnimationNative.getVertexTracksDelegete getVertexTracksReceiver = new OgreNative.Misc.AnimationNative.getVertexTracksDelegete( getVertexTracks );
		private static OgreNative.Misc.AnimationNative.getNodeTracksDelegete getNodeTracksReceiver = new OgreNative.Misc.AnimationNative.getNodeTracksDelegete( getNodeTracks );

		public unsafe string Name
		{
			get { return OgreInterop2.NativeBridge.ReadOutString( OgreNative.Misc.AnimationNative.getName( handle ) ); }
		}

		public unsafe float Length
		{
			get { return OgreNative.Misc.AnimationNative.getLength( handle ); }
		}

		public IEnumerable<VertexAnimationTrack> VertexTracks
		{
			get
			{
				// Loads the dictionary on first access so the returned view reflects the native
				// tracks.
				GetVertexTracks();
				return vertexTracks.Values;
			}
		}

		public IEnumerable<NodeAnimationTrack> NodeTracks
		{
			get
			{
				GetNodeTracks();
				return nodeTracks.Values;
			}
		}

		public unsafe VertexAnimationTrack CreateVertexTrack( int handle, VertexAnimationType animationType )
		{
			// Load existing tracks first: Add below needs a non-null dictionary, and Add throws if
			// a track with this handle is already listed.
			GetVertexTracks();
			Interop.VertexAnimationTrackNative* vatHandle = (Interop.VertexAnimationTrackNative*)OgreNative.Misc.AnimationNative.createVertexTrack( this.handle, handle, animationType );
			VertexAnimationTrack retTrack = new VertexAnimationTrack( this, vatHandle );
			vertexTracks.Add( handle, retTrack );
			return retTrack;
		}
		public unsafe VertexAnimationTrack CreateVertexTrack( int handle, VertexData targetData, VertexAnimationType animationType )
		{
			GetVertexTracks();
			Interop.VertexAnimationTrackNative* vatHandle = (Interop.VertexAnimationTrackNative*)OgreNative.Misc.AnimationNative.createVertexTrack( this.handle, handle, targetData.nativeHandle, animationType );
			VertexAnimationTrack retTrack = new VertexAnimationTrack( this, vatHandle );
			vertexTracks.Add( handle, retTrack );
			return retTrack;
		}

		public unsafe void DestroyVertexTrack( int handle )
		{
			GetVertexTracks();
			// An unknown handle does nothing, and the native destroy is not called.
			if( vertexTracks.ContainsKey( handle ) )
			{
				vertexTracks.Remove( handle );
				OgreNative.Misc.AnimationNative.destroyVertexTrack( this.handle, handle );
			}
		}

		/// <summary>
		/// Native callback, called for each vertex track during getVertexTracks; keyed by the
		/// handle the track reports about itself.
		/// </summary>
		static unsafe void getVertexTracks( System.IntPtr tPtr )
		{
			Interop.VertexAnimationTrackNative* animHandle = (Interop.VertexAnimationTrackNative*)(void*)tPtr;
			VertexAnimationTrack track = new VertexAnimationTrack( vertexTracksCreated, animHandle );
			vertexTracksCreated.vertexTracks.Add( track.Handle, track );
		}

		private unsafe void GetVertexTracks()
		{
			if( vertexTracks == null )
			{
				vertexTracks = new Dictionary<int, VertexAnimationTrack>();
				vertexTracksCreated = this;
				// Callbacks that arrive while this call runs are added to this instance through
				// vertexTracksCreated, which is cleared afterwards.
				OgreNative.Misc.AnimationNative.getVertexTracks( handle, getVertexTracksReceiver );
				vertexTracksCreated = null;
			}
		}

		public unsafe NodeAnimationTrack CreateNodeTrack( int handle )
		{
			GetNodeTracks();
			Interop.NodeAnimationTrackInterop* natHandle = (Interop.NodeAnimationTrackInterop*)OgreNative.Misc.AnimationNative.createNodeTrack( this.handle, handle );
			NodeAnimationTrack retTrack = new NodeAnimationTrack( this, natHandle );
			nodeTracks.Add( handle, retTrack );
			return retTrack;
		}

		public unsafe void DestroyNodeTrack( int handle )
		{
			GetNodeTracks();
			if( nodeTracks.ContainsKey( handle ) )
			{
				nodeTracks.Remove( handle );
				OgreNative.Misc.AnimationNative.destroyNodeTrack( this.handle, handle );
			}
		}

		/// <summary>
		/// Creates the track through the overload above, then binds it to the bone.
		/// </summary>
		public NodeAnimationTrack CreateNodeTrack( int handle, Bone bone )
		{
			NodeAnimationTrack nat = CreateNodeTrack( handle );
			nat.SetAssociatedBone( bone );

			return nat;
		}

		/// <summary>
		/// Node-track counterpart of getVertexTracks, filling the instance in nodeTracksCreated.
		/// </summary>
		static unsafe void getNodeTracks( System.IntPtr tPtr )
		{
			Interop.NodeAnimationTrackInterop* animHandle = (Interop.NodeAnimationTrackInterop*)( void* )tPtr;
			NodeAnimationTrack track = new NodeAnimationTrack( nodeTracksCreated, animHandle );
			nodeTracksCreated.nodeTracks.Add( track.Handle, track );
		}

		private unsafe void GetNodeTracks()
		{
			if( nodeTracks == null )
			{
				nodeTracks = new Dictionary<int, NodeAnimationTrack>();
				nodeTracksCreated = this;
				// Same routing as for vertex tracks, through nodeTracksCreated.
				OgreNative.Misc.AnimationNative.getNodeTracks( handle, getNodeTracksReceiver );
				nodeTracksCreated = null;
			}
		}
	}
}
