/*
 * Exposes the billboard settings of a native particle-system renderer as editor-visible
 * properties, each read and written directly on the native object. The constructor casts the
 * generic renderer pointer to its billboard renderer view once. The Description and DefaultValue
 * attributes only describe each setting to property grids and do not set any value.
 */
#region Using directives

using System;
using System.ComponentModel;
using Engine.MathEx;
using Engine.FileSystem;
using System.Drawing.Design;
using System.Drawing;
using OgreInterop;

#endregion

namespace Engine.Renderer
{
	public sealed class BillboardParticleRenderer : ParticleSystemRenderer
	{

		/// <summary>
		/// Points at the same native object as the base renderer, seen through its billboard
		/// interface.
		/// </summary>
		unsafe NativeBillboardParticleRenderer* ceObject;

		internal unsafe BillboardParticleRenderer( NativeParticleRenderer* particleSystemRenderer)
			: base( particleSystemRenderer )
		{
			ceObject = (NativeBillboardParticleRenderer*)
				NativeBillboardParticleRenderer.castFromParticleSystemRenderer( (void*)particleSystemRenderer );
		}

		/// <summary>
		/// With the default of false, facing uses the camera direction alone rather than a
		/// per-billboard vector to the camera.
		/// </summary>
		[Description( "Whether or not billboards should use an 'accurate' facing model based on the vector from each billboard to the camera, rather than an optimised version using just the camera direction." )]
		[DefaultValue( false )]
		public unsafe bool AccurateFacing
		{
			get { return NativeBillboardParticleRenderer.getUseAccurateFacing( (void*)ceObject ); }
			set { NativeBillboardParticleRenderer.setUseAccurateFacing( (void*)ceObject, value ); }
		}

		/// <summary>
		/// DefaultValue is metadata only: editors compare against it to decide whether a value
		/// differs from its default, but it is never applied to the native renderer.
		/// </summary>
		[DefaultValue( Billboard.Type.Point )]
		[Description( "The type of billboard to render." )]
		public unsafe Billboard.Type BillboardType
		{
			get { return NativeBillboardParticleRenderer.getBillboardType( (void*)ceObject ); }
			set { NativeBillboardParticleRenderer.setBillboardType( (void*)ceObject, value ); }
		}

		[DefaultValue( Billboard.Origin.Center )]
		[Description( "The point which acts as the origin point for all billboards in this set." )]
		public unsafe Billboard.Origin BillboardOrigin
		{
			get { return NativeBillboardParticleRenderer.getBillboardOrigin( (void*)ceObject ); }
			set { NativeBillboardParticleRenderer.setBillboardOrigin( (void*)ceObject, value ); }
		}

		[DefaultValue( Billboard.RotationType.Texcoord )]
		[Description( "Billboard rotation type." )]
		public unsafe Billboard.RotationType BillboardRotation
		{
			get { return NativeBillboardParticleRenderer.getBillboardRotationType( (void*)ceObject ); }
			set { NativeBillboardParticleRenderer.setBillboardRotationType( (void*)ceObject, value ); }
		}

		[DefaultValue( typeof( Vec3 ), "0 0 1" )]
		[Description( "Specify the common direction given to billboards of type OrientedCommon." )]
		public unsafe Vec3 CommonDirection
		{
			// The getter dereferences a native pointer and returns a copy, so changing the result
			// has no effect until it is assigned back; CommonUpVector behaves the same way.
			get { return *(Vec3*)NativeBillboardParticleRenderer.getCommonDirection( (void*)ceObject ); }
			set { NativeBillboardParticleRenderer.setCommonDirection( (void*)ceObject, ref value ); }
		}

		[DefaultValue( typeof( Vec3 ), "0 1 0" )]
		[Description( "Specify the common up-vector given to billboards of type PerpendicularSelf." )]
		public unsafe Vec3 CommonUpVector
		{
			get { return *(Vec3*)NativeBillboardParticleRenderer.getCommonUpVector( (void*)ceObject ); }
			set { NativeBillboardParticleRenderer.setCommonUpVector( (void*)ceObject, ref value ); }
		}

		[Description( "Whether point rendering is enabled." )]
		[DefaultValue( false )]
		public unsafe bool PointRendering
		{
			get { return NativeBillboardParticleRenderer.isPointRenderingEnabled( (void*)ceObject ); }
			set { NativeBillboardParticleRenderer.setPointRenderingEnabled( (void*)ceObject, value ); }
		}
	}
}
