/*
 * Gathers per-frame rendering statistics with two buffers: an in-progress set for the frame being
 * drawn and a snapshot of the last finished frame. BeginCamera pushes a CameraInfo onto a stack,
 * the Count methods and _AddPortalSystemInfo update whichever camera is on top, and EndCamera pops
 * it, stores the caller's totals and adds them to the frame sums. EndFrame copies the in-progress
 * values into the snapshot and resets them, so each BeginCamera needs a matching EndCamera before
 * EndFrame.
 */
#region Using directives
using System;
using System.Collections.Generic;
using Engine.Utils;
using OgreInterop;
using OgreInterop2;
#endregion

namespace Engine.Renderer
{
	public sealed class RenderStatisticsInfo
	{
		/// <summary>
		/// Callers can only read these values; the counters are written by the enclosing class
		/// while the camera is open.
		/// </summary>
		public sealed class CameraInfo
		{
			string cameraName;
			Camera.Purposes cameraPurpose;
			/// <summary>
			/// Incremented by the Count methods only while this info is on top of the camera stack.
			/// </summary>
			internal int staticMeshObjects;
			internal int sceneNodes;
			internal int guiRenderers;
			internal int guiBatches;

			/// <summary>
			/// Assigned once in EndCamera from the caller's numbers, not summed from the counters
			/// above.
			/// </summary>
			internal int triangles;
			internal int batches;
			internal int lights;

			/// <summary>
			/// Overwritten by each _AddPortalSystemInfo call, so the last call before EndCamera
			/// wins.
			/// </summary>
			internal bool portalSystemEnabled;
			internal int portalSystemOutdoorWalks;
			internal int portalSystemPortalsPassed;
			internal int portalSystemZonesPassed;

			string compositorName;
			string compositorPassName;

			///////////////////////////////////////////

			internal CameraInfo( string cameraName, Camera.Purposes purpose, string compositorName,
				string compositorPassName )
			{
				this.cameraName = cameraName;
				this.cameraPurpose = purpose;
				this.compositorName = compositorName;
				this.compositorPassName = compositorPassName;
			}

			///////////////////////////////////////////

			public string CameraName
			{
				get { return cameraName; }
			}

			public Camera.Purposes CameraPurpose
			{
				get { return cameraPurpose; }
			}

			public int StaticMeshObjects
			{
				get { return staticMeshObjects; }
			}

			public int SceneNodes
			{
				get { return sceneNodes; }
			}

			public int GuiRenderers
			{
				get { return guiRenderers; }
			}

			public int GuiBatches
			{
				get { return guiBatches; }
			}

			public int Triangles
			{
				get { return triangles; }
			}

			public int Batches
			{
				get { return batches; }
			}

			public int Lights
			{
				get { return lights; }
			}

			public bool PortalSystemEnabled
			{
				get { return portalSystemEnabled; }
			}

			public int PortalSystemOutdoorWalks
			{
				get { return portalSystemOutdoorWalks; }
			}

			public int PortalSystemPortalsPassed
			{
				get { return portalSystemPortalsPassed; }
			}

			public int PortalSystemZonesPassed
			{
				get { return portalSystemZonesPassed; }
			}

			public string CompositorName
			{
				get { return compositorName; }
			}

			public string CompositorPassName
			{
				get { return compositorPassName; }
			}

			public override string ToString()
			{
				return string.Format( "Name: {0}, Purpose: {1}", cameraName, cameraPurpose );
			}
		}

		///////////////////////////////////////////

		int lastFrameTriangles;
		int lastFrameBatches;
		int lastFrameLights;
		List<CameraInfo> lastFrameCameraInfos = new List<CameraInfo>();

		int updatingTriangles;
		int updatingBatches;
		int updatingLights;
		List<CameraInfo> updatingCameraInfos = new List<CameraInfo>();
		/// <summary>
		/// Open cameras; a camera begun inside another one receives the counts until it ends.
		/// </summary>
		Stack<CameraInfo> updatingCameras = new Stack<CameraInfo>();

		///////////////////////////////////////////

		public RenderStatisticsInfo()
		{
		}

		/// <summary>
		/// Returns the partial totals of the frame in progress; the list is a read-only view of the
		/// live list, so it grows as cameras end and empties at EndFrame.
		/// </summary>
		public void _GetCurrentFrameStatistics( out int triangles, out int batches, out int lights,
			out IList<CameraInfo> cameras )
		{
			triangles = updatingTriangles;
			batches = updatingBatches;
			lights = updatingLights;
			cameras = updatingCameraInfos.AsReadOnly();
		}

		public void GetLastFrameStatistics( out int triangles, out int batches, out int lights,
			out IList<CameraInfo> cameras )
		{
			triangles = lastFrameTriangles;
			batches = lastFrameBatches;
			lights = lastFrameLights;
			cameras = lastFrameCameraInfos.AsReadOnly();
		}

		internal void EndFrame()
		{
			lastFrameTriangles = updatingTriangles;
			lastFrameBatches = updatingBatches;
			lastFrameLights = updatingLights;
			// The same list is refilled rather than replaced, so read-only views handed out
			// earlier show the new frame's cameras.
			lastFrameCameraInfos.Clear();
			foreach( CameraInfo info in updatingCameraInfos )
				lastFrameCameraInfos.Add( info );
			// Cameras still open on the stack are left untouched.
			updatingTriangles = 0;
			updatingBatches = 0;
			updatingLights = 0;
			updatingCameraInfos.Clear();
		}

		internal unsafe void BeginCamera( IntPtr unmanagedCamera, Camera.Purposes purpose,
			IntPtr compositorName, IntPtr compositorPassName )
		{
			Camera camera = null;
			// For a pointer with no registered Camera, camera stays null and the name is read from
			// the native object instead.
			RendererWorld.Instance.cameraByNativePointer.TryGetValue( unmanagedCamera, out camera );

			string cameraName;
			if( camera != null )
				cameraName = camera.Name;
			else
				cameraName = NativeBridge.ReadOutString( NativeCamera.getName( (NativeCamera*)unmanagedCamera ) );

			// An Unknown purpose takes the registered camera's purpose; an unregistered camera
			// keeps Unknown.
			Camera.Purposes fixedPurpose = purpose;
			if( fixedPurpose == Camera.Purposes.Unknown )
			{
				if( camera != null )
					fixedPurpose = camera.Purpose;
			}

			// A zero pointer gives an empty name instead of a native read.
			string compositorName2 = "";
			if( compositorName != IntPtr.Zero )
				compositorName2 = NativeBridge.ReadOutString( compositorName );
			string compositorPassName2 = "";
			if( compositorPassName != IntPtr.Zero )
				compositorPassName2 = NativeBridge.ReadOutString( compositorPassName );

			CameraInfo info = new CameraInfo( cameraName, fixedPurpose, compositorName2, compositorPassName2 );
			updatingCameras.Push( info );
		}

		internal void EndCamera( int triangles, int batches, int lights )
		{
			// An EndCamera with no open camera is logged and ignored, so the frame totals stay
			// unchanged.
			if( updatingCameras.Count == 0 )
			{
				Log.Warning( "REnderStatisticsInfo: EndCameraCounting: updatingCameras.Count == 0." );
				return;
			}

			CameraInfo cameraInfo = updatingCameras.Pop();
			cameraInfo.triangles = triangles;
			cameraInfo.batches = batches;
			cameraInfo.lights = lights;

			// Cameras are listed in the order they end: a shadow camera ending inside the main
			// camera comes first.
			updatingCameraInfos.Add( cameraInfo );

			// Each camera's numbers are added as given; a 300-triangle inner camera followed by a
			// 1000-triangle outer one yields 1300.
			updatingTriangles += triangles;
			updatingBatches += batches;
			updatingLights += lights;
		}

		internal void CountStaticMeshObject()
		{
			// Counts made while no camera is open are dropped.
			if( updatingCameras.Count == 0 )
				return;

			CameraInfo info = updatingCameras.Peek();
			info.staticMeshObjects++;
		}

		internal void CountSceneNode()
		{
			if( updatingCameras.Count == 0 )
				return;

			CameraInfo info = updatingCameras.Peek();
			info.sceneNodes++;
		}

		internal void CountGuiRenderer()
		{
			if( updatingCameras.Count == 0 )
				return;

			CameraInfo info = updatingCameras.Peek();
			info.guiRenderers++;
		}

		internal void CountGuiBatch()
		{
			if( updatingCameras.Count == 0 )
				return;

			CameraInfo info = updatingCameras.Peek();
			info.guiBatches++;
		}

		public void _AddPortalSystemInfo( bool enabled, int outdoorWalks, int portalsPassed, int zonesPassed )
		{
			if( updatingCameras.Count == 0 )
				return;

			CameraInfo info = updatingCameras.Peek();
			info.portalSystemEnabled = enabled;
			info.portalSystemOutdoorWalks = outdoorWalks;
			info.portalSystemPortalsPassed = portalsPassed;
			info.portalSystemZonesPassed = zonesPassed;
		}
	}
}
