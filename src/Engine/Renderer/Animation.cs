/*
 * Wraps a native animation and mirrors its vertex and node tracks in two dictionaries keyed by
 * track handle. Each dictionary is filled lazily on first use: native code enumerates its tracks
 * and calls a static callback once per track. That callback adds a wrapper to the Animation held
 * in a static field for the length of the call. Creating and destroying tracks goes through the
 * native animation and keeps the matching dictionary in step, so the same wrappers are returned on
 * every enumeration.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a kind of animation sequence.
	/// </summary>
	public sealed class Animation
	{
		IntPtr nativePointer;

		/// <summary>
		/// Null until first needed; after the lazy fill each dictionary holds one wrapper per
		/// native track, keyed by that track's handle.
		/// </summary>
		Dictionary<int, VertexAnimationTrack> vertexTracksDict;
		Dictionary<int, NodeAnimationTrack> nodeTracksDict;

		////////////////////////////////////

		internal unsafe Animation( OgreNative.NativeAnimation* nativePointer )
		{
			this.nativePointer = new IntPtr( nativePointer );
		}

		////////////////////////////////////
		// Properties

		static OgreNative.NativeAnimation.getVertexTracksDelegete getVertexTracksEventDelegate = new OgreNative.NativeAnimation.getVertexTracksDelegete( GetVertexTracks );
		/// <summary>
		/// The callback delegates live in static fields so the instances handed to native code stay
		/// reachable and are not garbage collected while native code may still call them.
		/// </summary>
		static OgreNative.NativeAnimation.getNodeTracksDelegete getNodeTracksEventDelegate = new OgreNative.NativeAnimation.getNodeTracksDelegete( GetNodeTracks );

		/// <summary>
		/// Gets the name of the animation.
		/// </summary>
		public unsafe string Name
		{
			// The native ANSI string is converted on every read, so each access allocates a new
			// managed string.
			get { return Ogre.NativeUtils.PtrToStringAnsi( OgreNative.NativeAnimation.getName( (OgreNative.NativeAnimation*)nativePointer.ToPointer() ) ); }
		}

		/// <summary>
		/// Gets the total length of the animation in seconds.
		/// </summary>
		public unsafe float Length
		{
			get { return OgreNative.NativeAnimation.getLength( (OgreNative.NativeAnimation*)nativePointer.ToPointer() ); }
		}

		/// <summary>
		/// Gets a collection of defined vertex tracks animaiton.
		/// </summary>
		public IEnumerable<VertexAnimationTrack> VertexTracks
		{
			get
			{
				// The returned Values collection is a live view, so later creates and destroys
				// show up in it, and changing tracks while enumerating it throws.
				CreateVertexTracksIfNeed();
				return vertexTracksDict.Values;
			}
		}

		/// <summary>
		/// Gets a collection of defined node tracks animaiton.
		/// </summary>
		public IEnumerable<NodeAnimationTrack> NodeTracks
		{
			get
			{
				CreateNodeTracksIfNeed();
				return nodeTracksDict.Values;
			}
		}

		/// <summary>
		/// Create new vertex animation track.
		/// </summary>
		/// <param name="handle">Handle of a track.</param>
		/// <param name="animationType">Animation track type (morph animation or pose animaiton).</param>
		/// <returns>A new instance of the <see cref="VertexAnimationTrack"/> class.</returns>
		public unsafe VertexAnimationTrack CreateVertexTrack( int handle, VertexAnimationType animationType )
		{
			// The dictionary must exist and already hold the existing tracks before the new one is
			// added; a handle already present makes Add throw ArgumentException.
			CreateVertexTracksIfNeed();

			Ogre.NativeVertexAnimationTrack* resultPtr = (Ogre.NativeVertexAnimationTrack*)OgreNative.NativeAnimation.createVertexTrack( (OgreNative.NativeAnimation*)nativePointer.ToPointer(), handle, animationType );
			VertexAnimationTrack result = new VertexAnimationTrack( this, resultPtr );
			vertexTracksDict.Add( handle, result );
			return result;
		}

		/// <summary>
		/// Create new vertex animation track.
		/// </summary>
		/// <param name="handle">Handle of a track.</param>
		/// <param name="targetData">Vertex data which will be calculated.</param>
		/// <param name="animationType">Animation track type (morph animation or pose animaiton).</param>
		/// <returns>A new instance of the <see cref="VertexAnimationTrack"/> class.</returns>
		public unsafe VertexAnimationTrack CreateVertexTrack( int handle, VertexData targetData, VertexAnimationType animationType )
		{
			CreateVertexTracksIfNeed();

			// Same as the overload above, but also passes the target vertex data's native pointer
			// to the new track.
			Ogre.NativeVertexAnimationTrack* resultPtr = (Ogre.NativeVertexAnimationTrack*)OgreNative.NativeAnimation.createVertexTrack( (OgreNative.NativeAnimation*)nativePointer.ToPointer(), handle, (void*)targetData.nativePointer, animationType );
			VertexAnimationTrack result = new VertexAnimationTrack( this, resultPtr );
			vertexTracksDict.Add( handle, result );
			return result;
		}

		public unsafe void DestroyVertexTrack( int handle )
		{
			CreateVertexTracksIfNeed();

			// An unknown handle is ignored; otherwise the wrapper leaves the dictionary before the
			// native track is destroyed, so any wrapper still held elsewhere must not be used
			// afterwards.
			if( vertexTracksDict.ContainsKey( handle ) )
			{
				vertexTracksDict.Remove( handle );
				OgreNative.NativeAnimation.destroyVertexTrack( (OgreNative.NativeAnimation*)nativePointer.ToPointer(), handle );
			}
		}

		static unsafe void GetVertexTracks( IntPtr ptr )
		{
			Ogre.NativeVertexAnimationTrack* track = (Ogre.NativeVertexAnimationTrack*)ptr.ToPointer();
			// Runs once per native vertex track; the static field is the only way it knows which
			// Animation to fill.
			VertexAnimationTrack track2 = new VertexAnimationTrack( currentAnimationForGetVertexTracks, track );
			currentAnimationForGetVertexTracks.vertexTracksDict.Add( track2.Handle, track2 );
		}

		unsafe void CreateVertexTracksIfNeed()
		{
			if( vertexTracksDict == null )
			{
				vertexTracksDict = new Dictionary<int, VertexAnimationTrack>();

				// The static field is set only for the duration of the native enumeration and
				// cleared afterwards, so the callback works only if it runs synchronously inside
				// getVertexTracks.
				currentAnimationForGetVertexTracks = this;
				OgreNative.NativeAnimation.getVertexTracks( (OgreNative.NativeAnimation*)nativePointer.ToPointer(), getVertexTracksEventDelegate );
				currentAnimationForGetVertexTracks = null;
			}
		}

		/// <summary>
		/// Create new node animation track.
		/// </summary>
		/// <param name="handle">Handle of a track.</param>
		/// <returns>A new instance of the <see cref="NodeAnimationTrack"/> class.</returns>
		public unsafe NodeAnimationTrack CreateNodeTrack( int handle )
		{
			CreateNodeTracksIfNeed();

			Ogre.NativeNodeAnimationTrack* resultPtr = (Ogre.NativeNodeAnimationTrack*)OgreNative.NativeAnimation.createNodeTrack( (OgreNative.NativeAnimation*)nativePointer.ToPointer(), handle );
			NodeAnimationTrack result = new NodeAnimationTrack( this, resultPtr );
			nodeTracksDict.Add( handle, result );
			return result;
		}

		public unsafe void DestroyNodeTrack( int handle )
		{
			CreateNodeTracksIfNeed();

			// Follows the same rules as DestroyVertexTrack: unknown handles do nothing, and the
			// dictionary entry goes first.
			if( nodeTracksDict.ContainsKey( handle ) )
			{
				nodeTracksDict.Remove( handle );
				OgreNative.NativeAnimation.destroyNodeTrack( (OgreNative.NativeAnimation*)nativePointer.ToPointer(), handle );
			}
		}

		/// <summary>
		/// Create new node animation track.
		/// </summary>
		/// <param name="handle">Handle of a track.</param>
		/// <param name="bone">The bone.</param>
		/// <returns>A new instance of the <see cref="NodeAnimationTrack"/> class.</returns>
		public NodeAnimationTrack CreateNodeTrack( int handle, Bone bone )
		{
			// Goes through the handle-only overload, so the track is created and registered in the
			// dictionary before the bone is associated.
			NodeAnimationTrack result = CreateNodeTrack( handle );
			result.SetAssociatedBone( bone );
			return result;
		}

		static unsafe void GetNodeTracks( IntPtr ptr )
		{
			Ogre.NativeNodeAnimationTrack* track = (Ogre.NativeNodeAnimationTrack*)ptr.ToPointer();
			NodeAnimationTrack track2 = new NodeAnimationTrack( currentAnimationForGetNodeTracks, track );
			currentAnimationForGetNodeTracks.nodeTracksDict.Add( track2.Handle, track2 );
		}

		unsafe void CreateNodeTracksIfNeed()
		{
			if( nodeTracksDict == null )
			{
				nodeTracksDict = new Dictionary<int, NodeAnimationTrack>();

				// Same lazy enumeration as for vertex tracks, using the separate static field and
				// callback for node tracks.
				currentAnimationForGetNodeTracks = this;
				OgreNative.NativeAnimation.getNodeTracks( (OgreNative.NativeAnimation*)nativePointer.ToPointer(), getNodeTracksEventDelegate );
				currentAnimationForGetNodeTracks = null;
			}
		}

		/// <summary>
		/// Target Animation for the static callbacks; it is non-null only during the matching
		/// native enumeration call.
		/// </summary>
		static Animation currentAnimationForGetVertexTracks;
		static Animation currentAnimationForGetNodeTracks;
	}
}
