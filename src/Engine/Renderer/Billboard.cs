/*
 * Thin managed view over one native billboard pointer. Every property and method forwards straight
 * to the native object, and no managed copy of position, colour, size, rotation or texture
 * coordinates is kept. The nested enums name the origin, orientation and rotation modes that
 * billboard sets and the particle renderer also use.
 */
#region Using directives

using System;
using System.Drawing.Design;
using Engine.MathEx;
using Engine.FileSystem;
using OgreInterop2;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Specifies a primitive element.
	/// </summary>
	/// <remarks>
	/// Billboards are a group of rectangles which are always oriented to face the specified camera.
	/// </remarks>
	public sealed class Billboard
	{
		#region Types

		public enum Origin
		{
			TopLeft,
			TopCenter,
			TopRight,
			CenterLeft,
			Center,
			CenterRight,
			BottomLeft,
			BottomCenter,
			BottomRight,
		}

		public enum Type
		{
			Point,
			OrientedCommon,
			OrientedSelf,
			PerpendicularCommon,
			PerpendicularSelf,
		}

		public enum RotationType
		{
			Vertex,
			Texcoord,
		}

		#endregion

		/// <summary>
		/// The wrapper only stores this pointer and never frees it, so the object is usable only
		/// while the native billboard exists.
		/// </summary>
		unsafe BillboardNative* ceBillboard;

		internal unsafe Billboard( BillboardNative* billboard )
		{
			ceBillboard = billboard;
		}

		public unsafe Radian Rotation
		{
			get
			{
				// The native rotation is a raw float, wrapped in Radian on the way out and cast
				// back to float on the way in.
				float v = BillboardNative.getRotation( (void*)ceBillboard );
				return new Radian( v );
			}
			set
			{
				BillboardNative.setRotation( (void*)ceBillboard, (float)value );
			}
		}

		public unsafe Vec3 Position
		{
			// Dereferencing the returned pointer copies the native vector, so changing the result
			// does not move the billboard.
			get { return *(Vec3*)BillboardNative.getPosition( (void*)ceBillboard ); }
			set { BillboardNative.setPosition( (void*)ceBillboard, ref value ); }
		}

		public unsafe void SetDimensions( Vec2 size )
		{
			BillboardNative.setDimensions( (void*)ceBillboard, ref size );
		}

		public unsafe void ResetDimensions()
		{
			BillboardNative.resetDimensions( (void*)ceBillboard );
		}

		public unsafe bool HasOwnDimensions()
		{
			return BillboardNative.hasOwnDimensions( (void*)ceBillboard );
		}

		public unsafe Vec2 GetOwnDimensions()
		{
			Vec2 v;
			BillboardNative.getOwnDimensions( (void*)ceBillboard, out v );
			return v;
		}

		public unsafe ColorValue Color
		{
			get { return *BillboardNative.getColour( (void*)ceBillboard ); }
			set { BillboardNative.setColour( (void*)ceBillboard, ref value ); }
		}

		public unsafe int TexCoordIndex
		{
			get { return BillboardNative.getTexcoordIndex( (void*)ceBillboard ); }
			set { BillboardNative.setTexcoordIndex( (void*)ceBillboard, value ); }
		}

		/// <summary>
		/// Returns a copy of the native rectangle; to change it, call SetTexCoordRect.
		/// </summary>
		public unsafe Rect GetTexCoordRect()
		{
			return *(Rect*)BillboardNative.getTexcoordRect( (void*)ceBillboard );
		}

		public unsafe void SetTexCoordRect( Rect rect )
		{
			BillboardNative.setTexcoordRect( (void*)ceBillboard, ref rect );
		}

		public unsafe bool IsUseTexCoordRect()
		{
			return BillboardNative.isUseTexcoordRect( (void*)ceBillboard );
		}
	}
}
