/*
 * Wraps a native camera and adds engine-side state: its purpose, which kinds of geometry to draw,
 * scene-management flags, a debug geometry object and a fixed up axis. The constructor attaches
 * the frustum view to the base class and registers the camera in the renderer world's lookup keyed
 * by native pointer. Dispose removes that entry before tearing down the native side. Direction and
 * LookAt guard against zero-length and up-parallel directions using the fixed up axis. The
 * rotation getters multiply the native orientation by a constant quaternion.
 */
#region Using directives

using System;
using System.Drawing.Design;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Utils;
using OgreInterop;
using OgreInterop2;

#endregion

namespace Engine.Renderer
{
	public sealed class Camera : RenderFrustum
	{
		internal unsafe NativeCamera* nativeCamera;
		bool ignoreAttached;
		bool allowFrustumTestMode;
		bool allowZonesAndPortalsSceneManagement = true;
		/// <summary>
		/// Returned by GetShadowMapGenerationLight; nothing in this class assigns it.
		/// </summary>
		internal RenderLight shadowMapLight;
		internal DebugGeometryImpl debugGeometry;
		internal bool isShadowMapCamera;
		bool drawStaticGeometry = true;
		bool drawModels = true;
		bool drawEffects = true;
		Purposes purpose = Purposes.Unknown;
		/// <summary>
		/// Defaults to +Y and serves as the fallback and parallel-check axis for Direction and
		/// LookAt. It becomes the native fixed yaw axis only once FixedUp is assigned.
		/// </summary>
		Vec3 fixedUp = new Vec3( 0, 1, 0 );

		#region Types

		public enum Purposes
		{
			Unknown,
			MainCamera,
			ShadowMap,
			Compositor,
			Special,
		}

		#endregion

		/////////////////////////////////////////

		internal unsafe Camera( NativeCamera* ogreCamera, bool ignoreAttached )
		{
			this.nativeCamera = ogreCamera;
			Attach( (NativeFrustum*)NativeCamera.castToFrustum( (void*)ogreCamera ),
				MovableTypes.Camera );

			this.ignoreAttached = ignoreAttached;
			// Registration lets a native camera pointer be mapped back to this wrapper;
			// registering the same pointer twice throws, because Dictionary.Add rejects an
			// existing key.
			RendererWorld.Instance.cameraByNativePointer.Add( new IntPtr( ogreCamera ), this );

			this.debugGeometry = new DebugGeometryImpl();
		}

		public unsafe string Name
		{
			get { return NativeBridge.ReadOutString( NativeCamera.getName( (void*)nativeCamera ) ); }
		}

		public override unsafe void Dispose()
		{
			if( nativeCamera != null )
			{
				if( debugGeometry != null )
				{
					debugGeometry.Dispose();
					debugGeometry = null;
				}

				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()",
						System.Reflection.MethodBase.GetCurrentMethod().Name );

				// The entry is removed while nativeCamera still holds the pointer that was used as
				// its key.
				RendererWorld.Instance.cameraByNativePointer.Remove( new IntPtr( nativeCamera ) );

				Destroy();

				// Cameras created with ignoreAttached skip the scene manager's destroyCamera and
				// are released through DestroyNative instead; both paths call Destroy first.
				if( !ignoreAttached )
				{
					( (MovableObject)this ).Destroy();

					SceneManagerNative.destroyCamera( (void*)SceneManager.nativeSceneManager, (void*)nativeCamera );
				}
				else
					DestroyNative( true );
				nativeCamera = null;
			}

			base.Dispose();
		}

		#region Properties

		public unsafe Vec3 Position
		{
			get { return *(Vec3*)NativeCamera.getPosition( (void*)nativeCamera ); }
			set
			{
				NativeCamera.setPosition( (void*)nativeCamera, ref value );
			}
		}

		public unsafe Vec3 DerivedPosition
		{
			get { return *(Vec3*)NativeCamera.getDerivedPosition( (void*)nativeCamera ); }
		}

		public unsafe Vec3 Direction
		{
			get
			{
				Vec3 v; NativeCamera.getDirection( (void*)nativeCamera, out v );
				return v;
			}
			set
			{
				// A near-zero vector (squared length under 0.001) falls back to the up axis. After
				// normalizing, a direction within 0.001 of the up axis is replaced by the axis
				// with X and Y exchanged. With the default up of (0,1,0), both cases end with the
				// camera facing (1,0,0).
				Vec3 v = value;
				if( v.LengthSqr() < .001f )
					v = fixedUp;
				v.Normalize();
				if( v.Equals( fixedUp, .001f ) )
					v = new Vec3( fixedUp.Y, fixedUp.X, fixedUp.Z );

				NativeCamera.setDirection( (void*)nativeCamera, ref v );
			}
		}

		public unsafe Vec3 DerivedDirection
		{
			get
			{
				Vec3 v; NativeCamera.getDerivedDirection( (void*)nativeCamera, out v );
				return v;
			}
		}

		public unsafe Vec3 Up
		{
			get
			{
				Vec3 v; NativeCamera.getUp( (void*)nativeCamera, out v );
				return v;
			}
		}

		public unsafe Vec3 FixedUp
		{
			get { return fixedUp; }
			set
			{
				// The axis is normalized before it is stored and sent to the native camera as its
				// fixed yaw axis, so Direction and LookAt compare against a unit vector.
				fixedUp = value;
				fixedUp.Normalize();
				NativeCamera.setFixedYawAxis( (void*)nativeCamera, true, ref fixedUp );
			}
		}

		public unsafe Quat Rotation
		{
			get
			{
				QuaternionData nativeValue;
				NativeCamera.getOrientation( (void*)nativeCamera, out nativeValue );
				Quat v;
				QuaternionData.CopyToQuat( ref nativeValue, out v );
				// Post-multiplies by a fixed quaternion, so the result differs from the native
				// orientation by that constant; DerivedRotation applies the same factor, and
				// neither property has a setter that undoes it.
				v = v * new Quat( -0.5f, 0.5f, 0.5f, 0.5f );
				return v;
			}
		}

		public unsafe Quat DerivedRotation
		{
			get
			{
				QuaternionData nativeValue;
				NativeCamera.getDerivedOrientation( (void*)nativeCamera, out nativeValue );
				Quat v;
				QuaternionData.CopyToQuat( ref nativeValue, out v );
				v = v * new Quat( -0.5f, 0.5f, 0.5f, 0.5f );
				return v;
			}
		}

		#endregion

		#region Methods

		public unsafe void LookAt( Vec3 target )
		{
			// Same guards as Direction. A target closer than about 0.03 units (squared distance
			// under 0.001) yields the up axis, which then counts as up-parallel. An up-parallel
			// direction moves the target to Position plus the axis with X and Y swapped, e.g.
			// Position + (1,0,0) for the default up.
			Vec3 f = target - Position;
			if( f.LengthSqr() < .001f )
				f = fixedUp;
			f.Normalize();
			if( f.Equals( fixedUp, .001f ) )
				target = Position + new Vec3( fixedUp.Y, fixedUp.X, fixedUp.Z );

			NativeCamera.lookAt( (void*)nativeCamera, ref target );
		}

		public unsafe bool ProjectToScreenCoordinates( Vec3 position, out Vec2 screenPosition )
		{
			float x, y;
			// The native bool is returned unchanged, and screenPosition is filled even when it is
			// false. For example, native (0, 1) becomes (0.5, 0), the top centre.
			bool result = NativeCamera.projectPoint( (void*)nativeCamera, ref position, out x, out y );
			// convert from [-1,1] to [0,1] with y pointing down
			screenPosition = new Vec2( ( x + 1.0f ) * 0.5f, 1.0f - ( y + 1.0f ) * 0.5f );

			return result;
		}

		public unsafe Ray GetCameraToViewportRay( Vec2 screenPosition )
		{
			Ray result;
			NativeCamera.getCameraToViewportRay( (void*)nativeCamera, ref screenPosition, out result );

			// The direction is scaled to the far clip distance, or to 1000 when that is 0, so it
			// is not a unit vector. With a far clip of 500, the returned direction has length 500.
			float dist = FarClipDistance;
			if( dist == 0 )
				dist = 1000;
			Vec3 dir = Vec3.Normalize( result.Direction ) * dist;
			return new Ray( result.Origin, dir );
		}

		#endregion

		public unsafe PolygonMode PolygonMode
		{
			get { return NativeCamera.getPolygonMode( (void*)nativeCamera ); }
			set { NativeCamera.setPolygonMode( (void*)nativeCamera, value ); }
		}

		public bool AllowFrustumTestMode
		{
			get { return allowFrustumTestMode; }
			set { allowFrustumTestMode = value; }
		}

		/// <summary>
		/// Decides by Purpose alone and does not look at isShadowMapCamera.
		/// </summary>
		public bool IsForShadowMapGeneration()
		{
			return purpose == Purposes.ShadowMap;
		}

		public RenderLight GetShadowMapGenerationLight()
		{
			return shadowMapLight;
		}

		public bool AllowZonesAndPortalsSceneManagement
		{
			get { return allowZonesAndPortalsSceneManagement; }
			set { allowZonesAndPortalsSceneManagement = value; }
		}

		public DebugGeometry DebugGeometry
		{
			get { return debugGeometry; }
		}

		public bool DrawStaticGeometry
		{
			get { return drawStaticGeometry; }
			set { drawStaticGeometry = value; }
		}

		public bool DrawModels
		{
			get { return drawModels; }
			set { drawModels = value; }
		}

		public bool DrawEffects
		{
			get { return drawEffects; }
			set { drawEffects = value; }
		}

		public unsafe int GetDirectionalLightPSSMTextureIndex()
		{
			return NativeCamera.getDirectionalLightPSSMTextureIndex( (void*)nativeCamera );
		}

		public Purposes Purpose
		{
			get { return purpose; }
			set { purpose = value; }
		}

		public unsafe float LodBias
		{
			get { return NativeCamera.getLodBias( (void*)nativeCamera ); }
			set { NativeCamera.setLodBias( (void*)nativeCamera, value ); }
		}
	}
}
