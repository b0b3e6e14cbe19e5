#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Engine.FileSystem;
using Interop;
using OgreInterop2;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Lightsource in a scene.
	/// </summary>
	/// <remarks>
	/// Lights can be of three main Type: point lights (the default), directional lights, and spotlights.
	/// <para>
	/// When positioning lights in the scene, you generally specify a position for the Ogre::MovableObject
	/// (it's position in local space is the point of origin for the light), but you might also
	/// want to specify a direction, which you can do using setDirection(). Setting a light's position and direction
	/// is the same as calling SceneNode::attachObject and SceneNode::setDirection on the light's parent node.
	/// </para>
	/// By default a directional light shines in the negative direction of the z-axis, and point and spotlights are
	/// facing to the positive z-axis. You can let the light (or its parent node) point at a position with the
	/// lookAt() method. It is very important to note that the light's local position and direction is overridden
	/// by its scene node. You can set the position and direction directly through the scene node aswell. This
	/// means that you can control both light position and direction from the scene node. You should not apply
	/// scaling to nodes containing a Light though since that will alter the direction vector.
	/// <para>
	/// It's also important to understand how Ogre::Light objects are treated by the SceneManager in terms of
	/// culling.Single Ogre::Light objects can be added to a scene just like any other MovableObject using the
	/// SceneManager::createLight method (and associated toSceneNode). In this way the
	/// Light acts like any other scene object and appears in the scene - or at least it's radius of effect does.
	/// </para>
	/// In addition to this, a Light can be referenced by an LightList which can e.g. be attached to an Entity.
	/// If this is the case, the light may be taken into consideration when the containing object is rendered,
	/// depending on the setting of its LightMask; it can be ignored depending on the setting of the visible flag or
	/// if the light is out of range. If you want an object to be lit by a light,it is recommended that you attach
	/// the light to a LightList, rather than relying on it being in range of the LightList the object is using,
	/// unless the light is very obviously large and near the affected object.
	/// </remarks>
	public sealed class RenderLight : MovableObject
	{
		internal unsafe Light2* nativeLight;

		RenderLightType mType;
		Vec3 mPosition;
		float mAttenuationNear;
		float mAttenuationLinear;
		float mAttenuationQuadric;
		bool mGridShadeSkipCast;
		Vec4 customParams;
		Plane[] normalizedClipPlanes;
		Vec3 mDirection = Vec3.ZAxis;
		ColorValue mDiffuse = new ColorValue( 1, 1, 1 );
		ColorValue mSpecular = new ColorValue( 0, 0, 0 );
		float mAttenuationRange = 10;
		float mAttenuationPower = 2;
		float mAttenuationConstant = 1;
		Radian mInner = new Degree( 30 ).InRadians();
		Radian mOuter = new Degree( 40 ).InRadians();
		float mFalloff = 1;

		/// <summary>
		/// Internal constructor.
		/// </summary>
		internal unsafe RenderLight( Light2* nativeLight )
		{
			this.nativeLight = nativeLight;
			Attach( (NativeMovableObject*)Light2.castToMovableObject( nativeLight ), MovableTypes.Light );
			RendererWorld.Instance.nativeRenderLightByPointer.Add( (IntPtr)nativeLight, this );
		}

		/// <summary>
		/// Destuctor.
		/// </summary>
		public override unsafe void Dispose()
		{
			if( nativeLight != null )
			{
				AllowStaticLighting = false;

				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );

				RendererWorld.Instance.nativeRenderLightByPointer.Remove( (IntPtr)nativeLight );

				Destroy();

				SceneManagerNative.destroyLight( SceneManager.nativeSceneManager, nativeLight );
				nativeLight = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Sets the Type of light - see Light::LightTypes for more info.
		/// The Type of light affects how objects using the light are rasterised. 
		/// Setting the Type may affect whether material Type underlying techniques
		/// are passed by DEPRECATEDPasses which require a specific light Type.
		/// </summary>
		public unsafe RenderLightType Type
		{
			get
			{
				return mType;
			}
			set
			{
				if( mType == value )
					return;
				mType = value;

				Light2.setType( nativeLight, value );
				normalizedClipPlanes = null;
			}
		}

		/// <summary>
		/// Positions a light in world space
		/// </summary>
		public unsafe Vec3 Position
		{
			get
			{
				return mPosition;
			}
			set
			{
				if( mPosition == value )
					return;
				mPosition = value;

				Light2.setPosition( nativeLight, ref value );
				normalizedClipPlanes = null;
			}
		}

		/// <summary>
		/// Sets the direction in which a light is pointing in world space.
		/// </summary>
		/// <remarks>
		/// Directional lights have no position since they are infinite.
		/// </remarks>
		public unsafe Vec3 Direction
		{
			get
			{
				return mDirection;
			}
			set
			{
				if( mDirection == value )
					return;
				mDirection = value;

				Light2.setDirection( nativeLight, ref value );
				normalizedClipPlanes = null;
			}
		}

		/// <summary>
		/// Sets the colour of the diffuse light given off by the light source.
		/// <para>
		/// The colour of a light affects both the diffuse and specular elements
		/// of textures on an object. The individual elements are modulated by the
		/// colour.
		///</para><para>
		/// The default is full white, meaning objects are
		/// lit as if they were white. This setting allows you to change the
		/// colour of the light, thus entirely changing the lighting effect.
		///</para><para>
		/// The alpha value is ignored.
		///</para>
		///</summary>
		public unsafe ColorValue DiffuseColor
		{
			get
			{
				return mDiffuse;
			}
			set
			{
				if( mDiffuse == value )
					return;
				mDiffuse = value;

				Light2.setDiffuseColour( nativeLight, ref value );
			}
		}

		/// <summary>
		/// Sets the colour of the specular light given off by the light source.
		///<para>
		/// This setting allows you to change the
		/// specular colour of the light, thus altering the kind of specular
		/// highlight it gives off. See the ColourValue::setAsRGBA or ColourValue::setAsARGB methods for
		/// converting from 32-bit colour values.
		///</para><para>
		/// The alpha value is ignored.
		///</para>
		///</summary>
		public unsafe ColorValue SpecularColor
		{
			get
			{
				return mSpecular;
			}
			set
			{
				if( mSpecular == value )
					return;
				mSpecular = value;

				Light2.setSpecularColour( nativeLight, ref value );
			}
		}

		/// <summary>
		/// Sets the distance over which the light attenuation will fall to zero.
		/// </summary>
		/// <remarks>
		/// When used in a programmable (Material.Technique.Pass.VertexProgram) or fixed
		/// function (Material.Technique.Pass.TextureUnitState) effect, the attenuation can control
		/// the brightness of all materials used by the light based on their range.
		/// Typically the ranges used in games are quite short, e.g. less than 1000 world units,
		/// to ensure that the balance of colour and light in the scene is visually pleasing.
		/// </remarks>
		public unsafe float AttenuationNear
		{
			get
			{
				return mAttenuationNear;
			}
			set
			{
				if( mAttenuationNear == value )
					return;
				mAttenuationNear = value;
				Light2.setAttenuation( nativeLight, mAttenuationNear, mAttenuationRange, mAttenuationPower,
					mAttenuationConstant, mAttenuationLinear, mAttenuationQuadric );
			}
		}

		public unsafe float AttenuationFar
		{
			get
			{
				return mAttenuationRange;
			}
			set
			{
				if( mAttenuationRange == value )
					return;
				mAttenuationRange = value;
				Light2.setAttenuation( nativeLight, mAttenuationNear, mAttenuationRange, mAttenuationPower,
					mAttenuationConstant, mAttenuationLinear, mAttenuationQuadric );
				normalizedClipPlanes = null;
			}
		}

		/// <summary>
		/// Gets the power factor in the light attenuation formula.
		/// </summary>
		/// <remarks>
		/// When used in a programmable (Material.Technique.Pass.VertexProgram) or fixed
		/// function (Material.Technique.Pass.TextureUnitState) effect, the attenuation can control
		/// the brightness of all materials used by the light based on their range.
		/// Typically the ranges used in games are quite short, e.g. less than 1000 world units,
		/// to ensure that the balance of colour and light in the scene is visually pleasing.
		/// </remarks>
		public unsafe float AttenuationPower
		{
			get
			{
				return mAttenuationPower;
			}
			set
			{
				if( mAttenuationPower == value )
					return;
				mAttenuationPower = value;
				Light2.setAttenuation( nativeLight, mAttenuationNear, mAttenuationRange, mAttenuationPower,
					mAttenuationConstant, mAttenuationLinear, mAttenuationQuadric );
			}
		}

		/// <summary>
		/// Gets the constant factor in the light attenuation formula.
		/// </summary>
		/// <remarks>
		/// When used in a programmable (Material.Technique.Pass.VertexProgram) or fixed
		/// function (Material.Technique.Pass.TextureUnitState) effect, the attenuation can control
		/// the brightness of all materials used by the light based on their range.
		/// Typically the ranges used in games are quite short, e.g. less than 1000 world units,
		/// to ensure that the balance of colour and light in the scene is visually pleasing.
		/// </remarks>
		public unsafe float FFPAttenuationConstant
		{
			get
			{
				return mAttenuationConstant;
			}
			set
			{
				if( mAttenuationConstant == value )
					return;
				mAttenuationConstant = value;
				Light2.setAttenuation( nativeLight, mAttenuationNear, mAttenuationRange, mAttenuationPower,
					mAttenuationConstant, mAttenuationLinear, mAttenuationQuadric );
			}
		}

		/// <summary>
		/// Gets the linear factor in the light attenuation formula.
		/// </summary>
		/// <remarks>
		/// When used in a programmable (Material.Technique.Pass.VertexProgram) or fixed
		/// function (Material.Technique.Pass.TextureUnitState) effect, the attenuation can control
		/// the brightness of all materials used by the light based on their range.
		/// Typically the ranges used in games are quite short, e.g. less than 1000 world units,
		/// to ensure that the balance of colour and light in the scene is visually pleasing.
		/// </remarks>
		public unsafe float FFPAttenuationLinear
		{
			get
			{
				return mAttenuationLinear;
			}
			set
			{
				if( mAttenuationLinear == value )
					return;
				mAttenuationLinear = value;
				Light2.setAttenuation( nativeLight, mAttenuationNear, mAttenuationRange, mAttenuationPower,
					mAttenuationConstant, mAttenuationLinear, mAttenuationQuadric );
			}
		}

		/// <summary>
		/// Gets the quadratic factor in the light attenuation formula.
		/// </summary>
		/// <remarks>
		/// When used in a programmable (Material.Technique.Pass.VertexProgram) or fixed
		/// function (Material.Technique.Pass.TextureUnitState) effect, the attenuation can control
		/// the brightness of all materials used by the light based on their range.
		/// Typically the ranges used in games are quite short, e.g. less than 1000 world units,
		/// to ensure that the balance of colour and light in the scene is visually pleasing.
		/// </remarks>
		public unsafe float FFPAttenuationQuadric
		{
			get
			{
				return mAttenuationQuadric;
			}
			set
			{
				if( mAttenuationQuadric == value )
					return;
				mAttenuationQuadric = value;
				Light2.setAttenuation( nativeLight, mAttenuationNear, mAttenuationRange, mAttenuationPower,
					mAttenuationConstant, mAttenuationLinear, mAttenuationQuadric );
			}
		}

		/// <summary>
		/// Sets the range of a spotlight, i.e. the angle of the inner, fully illuminated cone.
		/// </summary>
		/// <remarks>
		/// Spotlights are made up of a brighter inner cone, and a surrounding area
		/// which is not as bright. This outer cone fades to black & this helps
		/// to soften the hard edges of a traditional spotlight effect.
		/// <para>
		/// This value should be between 0 and 180 degrees,
		/// and less than or equal to the outer range. It's analogous to the 'hotspot'
		/// range in 3D studio Max.
		/// </para>
		/// </remarks>
		public unsafe Radian SpotlightInnerAngle
		{
			get
			{
				return mInner;
			}
			set
			{
				if( mInner == value )
					return;
				mInner = value;
				Light2.setSpotlightInnerAngle( nativeLight, (float)value );
			}
		}

		/// <summary>
		/// Sets the range of a spotlight, i.e. the angle of the outer cone which fades off to black.
		/// </summary>
		/// <remarks>
		/// Spotlights are made up of a brighter inner cone, and a surrounding area
		/// which is not as bright. This outer cone fades to black & this helps
		/// to soften the hard edges of a traditional spotlight effect.
		/// <para>
		/// This value should be between 0 and 180 degrees,
		/// and less than or equal to the outer range. It's analogous to the 'falloff'
		/// range in 3D studio Max.
		/// </para>
		/// <para>
		/// At the moment the inner and outer angles are only relevant for
		/// spotlights.
		/// </para>
		/// </remarks>
		public unsafe Radian SpotlightOuterAngle
		{
			get
			{
				return mOuter;
			}
			set
			{
				if( mOuter == value )
					return;
				mOuter = value;
				Light2.setSpotlightOuterAngle( nativeLight, (float)value );
				normalizedClipPlanes = null;
			}
		}

		/// <summary>
		/// Sets the amount by which the spotlight falls off between the inner and outer angles.
		/// </summary>
		/// <remarks>
		/// Think of this as the rate of falloff between the inner and outer cones
		/// of the spotlight. 1.0 means a linear falloff, less than 1.0 means slower falloff,
		/// greater than 1.0 means faster falloff.
		/// </remarks>
		public unsafe float SpotlightFalloff
		{
			get
			{
				return mFalloff;
			}
			set
			{
				if( mFalloff == value )
					return;
				mFalloff = value;
				Light2.setSpotlightFalloff( nativeLight, value );
			}
		}

		/// <summary>
		/// Sets whether this light should affect the shading of static objects; this
		/// allows you to switch off the effect of this light on all static objects.
		/// </summary>
		public unsafe bool AllowStaticLighting
		{
			get
			{
				return mGridShadeSkipCast;
			}
			set
			{
				if( mGridShadeSkipCast == value )
					return;
				mGridShadeSkipCast = value;
				Light2.setAllowStaticLighting( nativeLight, value );

				//refresh shading
				if( !value )
				{
					foreach( StaticMeshObject obj in SceneManager.Instance.staticMeshObjectSet )
						obj.RemoveLightFromIrradianceVolumes( this );

					foreach( MovableObject obj in SceneManager.Instance.MovableObjects )
						obj.OnLightAffecting( this );
				}
			}
		}

		/// <summary>
		/// Sets up a custom light parameter which is understood by some shaders.
		/// </summary>
		/// <remarks>
		/// Shaders can optionally take a custom light parameter in order to derive
		/// values at a pixel or vertex level, such as attenuation. This method sets
		/// up this value.
		/// </remarks>
		public unsafe Vec4 CustomShaderParameter
		{
			get
			{
				return customParams;
			}
			set
			{
				if( customParams == value )
					return;
				customParams = value;
				Light2.setCustomShaderParameter( nativeLight, ref customParams );
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe IntPtr _GetRealObject()
		{
			return (IntPtr)nativeLight;
		}

		public Plane[] SpotLightClipPlanes
		{
			get
			{
				if( normalizedClipPlanes == null )
				{
					normalizedClipPlanes = new Plane[ 10 ];

					//near
					normalizedClipPlanes[ 0 ] = Plane.FromPointAndNormal( mPosition, -mDirection );

					//far
					normalizedClipPlanes[ 1 ] = Plane.FromPointAndNormal( mPosition + mDirection * mAttenuationRange, mDirection );

					Mat3 rotCone = Quat.FromDirectionZAxisUp( mDirection ).ToMat3();
					Mat3 outerRot = Mat3.FromRotateByY( mOuter / 2 + new Radian( MathFunctions.HalfPI ) );

					for( int i = 0; i < 8; i++ )
					{
						float fraction = (float)i / 8.0f;
						float angle = MathFunctions.TwoPI * fraction;

						Mat3 m1;
						Mat3.FromRotateByX( new Radian( angle ), out m1 );

						Mat3 m2;
						Mat3.Multiply( ref rotCone, ref m1, out m2 );

						Mat3 outerMat;
						Mat3.Multiply( ref m2, ref outerRot, out outerMat );

						normalizedClipPlanes[ 2 + i ] = Plane.FromPointAndNormal( mPosition, outerMat * Vec3.XAxis );
					}
				}

				return normalizedClipPlanes;
			}
		}
	}
}
