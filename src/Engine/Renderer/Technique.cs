/*
 * Wraps a native technique and mirrors its passes in a managed array that is built from the native
 * list on first access. The array comes from a shared pooled allocator and is kept index-aligned
 * with the native passes: CreatePass appends to both, RemovePass takes the same index out of both,
 * and Destroy destroys every Pass wrapper and returns the array to the pool.
 */
using System;
using Engine.Utils;
using C = Engine.Renderer.RendererNative;

namespace Engine.Renderer
{
	/// <summary>
	/// A Technique defines a single method of rendering an object.
	/// </summary>
	/// <remarks>
	/// A Material is composed of one or more Technique objects. 
	/// A Technique defines one way of rendering an object. Depending on hardware, there really is no 
	/// limit to the number of Techniques, only hardware resource limitations.  A Technique then breaks down 
	/// into an array of Pass objects, which break down even further into texture layers, which break down 
	/// further into TextureUnitState objects. 
	/// </remarks>
	public sealed class Technique
	{
		internal unsafe RendererNative.Technique* nativePointer;
		Pass[] passes;

		//

		internal unsafe Technique( RendererNative.Technique* technique )
		{
			nativePointer = technique;
		}

		internal unsafe void Destroy()
		{
			if( nativePointer != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// The array exists only if the passes were ever accessed. Its passes are destroyed
				// before it goes back to the shared allocator.
				if( passes != null )
				{
					foreach( var pass in passes )
						pass.Destroy();
					passesAllocator.Free( passes );
					passes = null;
				}

				nativePointer = null;
			}

			GC.SuppressFinalize( this );
		}

		public unsafe string Name
		{
			get { return RendererNative._StringUtils.ToStringAndDelete( RendererNative.Technique.getName( nativePointer ) ); }
			set { RendererNative.Technique.setName( nativePointer, value ); }
		}

		static ArrayAllocator<Pass> passesAllocator = new ArrayAllocator<Pass>( 16, true, 4 );

		unsafe void CreatePasses()
		{
			if( passes == null )
			{
				// The array is built only once. After that, native pass changes are reflected only
				// through CreatePass and RemovePass.
				int num = RendererNative.Technique.getNumPasses( nativePointer );
				passes = passesAllocator.Alloc( num );

				for( int n = 0; n < num; n++ )
				{
					RendererNative.Pass* p = RendererNative.Technique.getPass( nativePointer, n );
					Pass item = new Pass( p, this );
					passes[ n ] = item;
				}
			}
		}

		public Pass[] Passes
		{
			get
			{
				CreatePasses();
				return passes;
			}
		}

		public unsafe Pass CreatePass()
		{
			// The array is built first so the new pass lands after the existing ones, at the same
			// index in the managed and native lists.
			CreatePasses();

			RendererNative.Pass* p = (RendererNative.Pass*)RendererNative.Technique.createPass( nativePointer );
			Pass item = new Pass( p, this );
			passesAllocator.AddElement( ref passes, item );
			return item;
		}

		public unsafe void RemovePass( int index )
		{
			Pass item = Passes[ index ];
			// The managed entry is removed and destroyed before the native pass at the same index,
			// which keeps both lists aligned.
			passesAllocator.RemoveElementAt( ref passes, index );
			item.Destroy();

			RendererNative.Technique.removePass( nativePointer, index );
		}

		public void RemovePass( Pass pass )
		{
			RemovePass( System.Array.IndexOf( passes, pass ) );
		}

		public void RemoveAllPasses()
		{
			// Removing from the end means the remaining passes never shift index.
			while( Passes.Length != 0 )
				RemovePass( Passes.Length - 1 );
		}

		public unsafe bool IsSupported()
		{
			return RendererNative.Technique.isSupported( nativePointer );
		}

		public unsafe String SchemeName
		{
			get { return RendererNative._StringUtils.ToStringAndDelete( RendererNative.Technique.getSchemeName( nativePointer ) ); }
			set { RendererNative.Technique.setSchemeName( nativePointer, value ); }
		}
	}
}
