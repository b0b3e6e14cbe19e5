/*
 * Managed wrapper for a native billboard chain. It exposes the chain count, element limits,
 * texture-coordinate and colour options and the material as properties that call straight into the
 * native API. AttachNative must run before any property is used: it stores the chain pointer and
 * hands the movable-object view of the same native object to the base class under the given type.
 * Dispose drops the chain pointer and then runs the base disposal.
 */
#region Using directives

using System;
using Engine.MathEx;
using Engine.FileSystem;
using System.Drawing.Design;
using Interop;
using OgreInterop2;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Specifies a billboard chain.
	/// </summary>
	public class BillboardChain : MovableObject
	{
		internal unsafe BillboardChainApi* nativeChain;

		public BillboardChain()
		{
		}

		/// <summary>
		/// The chain-specific pointer and the cast movable-object pointer both refer to one native
		/// chain.
		/// </summary>
		internal unsafe void AttachNative( BillboardChainApi* ceBillboardChain2, MovableTypes type )
		{
			this.nativeChain = ceBillboardChain2;
			base.Attach( (NativeMovableObject*)BillboardChainApi.castToMovableObject(
				(void*)ceBillboardChain2 ), type );
		}

		public override unsafe void Dispose()
		{
			// Disposing after the renderer world is gone is logged as fatal. Nulling the pointer
			// makes a second Dispose skip this block.
			if( nativeChain != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()",
						System.Reflection.MethodBase.GetCurrentMethod().Name );

				nativeChain = null;
			}

			base.Dispose();
		}

		public enum TexCoordDirection
		{
			U,
			V,
		}

		public unsafe int MaxChainElements
		{
			get { return BillboardChainApi.getMaxChainElements( (void*)nativeChain ); }
			set { BillboardChainApi.setMaxChainElements( (void*)nativeChain, value ); }
		}

		public virtual unsafe int ChainCount
		{
			get { return BillboardChainApi.getNumberOfChains( (void*)nativeChain ); }
			set { BillboardChainApi.setNumberOfChains( (void*)nativeChain, value ); }
		}

		public unsafe bool UseTextureCoords
		{
			get { return BillboardChainApi.getUseTextureCoords( (void*)nativeChain ); }
			set { BillboardChainApi.setUseTextureCoords( (void*)nativeChain, value ); }
		}

		public unsafe TexCoordDirection TextureCoordDirection
		{
			get
			{
				return BillboardChainApi.getTextureCoordDirection( (void*)nativeChain );
			}
			set
			{
				BillboardChainApi.setTextureCoordDirection( (void*)nativeChain, value );
			}
		}

		public unsafe Range OtherTextureCoordRange
		{
			// Dereferencing returns a copy of the native range.
			get { return *BillboardChainApi.getOtherTextureCoordRange( (void*)nativeChain ); }
			set { BillboardChainApi.setOtherTextureCoordRange( (void*)nativeChain, ref value ); }
		}

		public unsafe bool UseVertexColors
		{
			get { return BillboardChainApi.getUseVertexColours( (void*)nativeChain ); }
			set { BillboardChainApi.setUseVertexColours( (void*)nativeChain, value ); }
		}

		public unsafe bool Dynamic
		{
			get { return BillboardChainApi.getDynamic( (void*)nativeChain ); }
			set { BillboardChainApi.setDynamic( (void*)nativeChain, value ); }
		}

		public unsafe string MaterialName
		{
			get
			{
				// The native string is converted into a new managed string on every read.
				return NativeBridge.ReadOutString( BillboardChainApi.getMaterialName( (void*)nativeChain ) );
			}
			set
			{
				BillboardChainApi.setMaterialName( (void*)nativeChain, value );
			}
		}

	}
}
