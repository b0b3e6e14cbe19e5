/*
 * Wraps a native billboard set and keeps a managed Billboard wrapper for each billboard created
 * through it. CreateBillboard asks the native set for a new billboard, wraps the returned pointer
 * and appends it to the billboards array through a shared allocator. Dispose destroys the movable
 * object, asks the scene manager to destroy the native set, and then hands the wrapper array back
 * to the allocator. The remaining properties forward straight to the native set.
 */
#region Using directives

using System;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Utils;
using System.Drawing.Design;
using Interop;
using OgreInterop2;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Specifies a set of billboards, whose properties are handled centrally to save memory.
	/// </summary>
	public sealed class BillboardSet : MovableObject
	{
		internal unsafe BillboardSetNative* nativeSet;
		/// <summary>
		/// One allocator is shared by every set. The array starts as the allocator's ZeroArray, so
		/// Billboards returns an empty array rather than null before any billboard is created.
		/// </summary>
		static ArrayAllocator<Billboard> arrayAllocator = new ArrayAllocator<Billboard>( 4, true, 2 );
		Billboard[] billboards = arrayAllocator.ZeroArray;

		internal unsafe BillboardSet( BillboardSetNative* billboardSet )
		{
			this.nativeSet = billboardSet;
			Attach( (NativeMovableObject*)BillboardSetNative.castToMovableObject( (void*)billboardSet ),
				MovableTypes.BillboardSet );
		}

		public override unsafe void Dispose()
		{
			// Disposing after the renderer world is gone is logged as fatal. Nulling nativeSet at
			// the end makes a repeated Dispose skip the native teardown.
			if( nativeSet != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()",
						System.Reflection.MethodBase.GetCurrentMethod().Name );

				Destroy();
				SceneManagerNative.destroyBillboardSet( (void*)SceneManager.nativeSceneManager,
					(void*)nativeSet );
				arrayAllocator.RemoteAllElements( ref billboards );
				nativeSet = null;
			}

			base.Dispose();
		}

		/////////////////////////////////////////

		public unsafe Billboard CreateBillboard( Vec3 position, ColorValue color )
		{
			BillboardNative* billboard = (BillboardNative*)
				BillboardSetNative.createBillboard( (void*)nativeSet, ref position,
					ref color );
			Billboard result = new Billboard( billboard );
			// The wrapper is recorded so Billboards lists it; this class offers no way to remove a
			// single billboard.
			arrayAllocator.AddElement( ref billboards, result );
			return result;
		}

		public Billboard CreateBillboard( Vec3 position )
		{
			// This overload uses white as the colour.
			return CreateBillboard( position, new ColorValue( 1f, 1f, 1f ) );
		}

		/////////////////////////////////////////

		public unsafe bool Sorting
		{
			get { return BillboardSetNative.getSortingEnabled( (void*)nativeSet ); }
			set { BillboardSetNative.setSortingEnabled( (void*)nativeSet, value ); }
		}

		public Billboard[] Billboards
		{
			// Returns the live array, not a copy. Because AddElement receives it by reference, a
			// later CreateBillboard may replace it, so callers should fetch it again rather than
			// keep it.
			get { return billboards; }
		}

		/////////////////////////////////////////

		public unsafe Billboard.Origin Origin
		{
			get { return BillboardSetNative.getBillboardOrigin( (void*)nativeSet ); }
			set { BillboardSetNative.setBillboardOrigin( (void*)nativeSet, value ); }
		}

		public unsafe Billboard.RotationType RotationType
		{
			get { return BillboardSetNative.getBillboardRotationType( (void*)nativeSet ); }
			set { BillboardSetNative.setBillboardRotationType( (void*)nativeSet, value ); }
		}

		public unsafe Vec2 DefaultSize
		{
			get { Vec2 result; BillboardSetNative.getDefaultSize( (void*)nativeSet, out result ); return result; }
			set { BillboardSetNative.setDefaultSize( (void*)nativeSet, ref value ); }
		}

		public unsafe string MaterialName
		{
			get
			{
				return NativeBridge.ReadOutString( BillboardSetNative.getMaterialName( (void*)nativeSet ) );
			}
			set
			{
				// An unknown material name is swapped for BaseWhite before it reaches the native
				// set. For example, setting "Missing" when no such material exists sends
				// "BaseWhite", and reading MaterialName afterwards reflects the native value, not
				// "Missing".
				if( MaterialManager.Instance.GetByName( value ) == null )
					value = "BaseWhite";
				BillboardSetNative.setMaterialName( (void*)nativeSet, value );
			}
		}

		public unsafe void SetCustomGpuParameter( int index, Vec4 value )
		{
			// The index and vector go to the native set unchecked.
			BillboardSetNative.setCustomParameter( (void*)nativeSet, index, ref value );
		}

		/////////////////////////////////////////

		public unsafe bool CullIndividually
		{
			get { return BillboardSetNative.getCullIndividually( (void*)nativeSet ); }
			set { BillboardSetNative.setCullIndividually( (void*)nativeSet, value ); }
		}

		public unsafe Billboard.Type BillboardType
		{
			get { return BillboardSetNative.getBillboardType( (void*)nativeSet ); }
			set { BillboardSetNative.setBillboardType( (void*)nativeSet, value ); }
		}

		public unsafe Vec3 CommonDirection
		{
			get
			{
				return *(Vec3*)BillboardSetNative.getCommonDirection( (void*)nativeSet );
			}
			set { BillboardSetNative.setCommonDirection( (void*)nativeSet, ref value ); }
		}

		public unsafe Vec3 CommonUpVector
		{
			get
			{
				return *(Vec3*)BillboardSetNative.getCommonUpVector( (void*)nativeSet );
			}
			set { BillboardSetNative.setCommonUpVector( (void*)nativeSet, ref value ); }
		}

		public unsafe bool AccurateFacing
		{
			get { return BillboardSetNative.getUseAccurateFacing( (void*)nativeSet ); }
			set { BillboardSetNative.setUseAccurateFacing( (void*)nativeSet, value ); }
		}
	}
}
