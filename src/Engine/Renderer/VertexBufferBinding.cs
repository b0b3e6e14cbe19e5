/*
 * Tracks which hardware vertex buffer is bound to each numbered source of a native binding, along
 * with the C# buffer wrapper and whether this object must dispose it. The buffers array is indexed
 * by source number and grows on demand, and a slot with a null buffer counts as empty. Every path
 * that replaces or clears a slot first disposes the old buffer if it was marked for disposal.
 */
#region Using directives
using System;
#endregion

namespace Engine.Renderer
{
	public sealed class VertexBufferBinding
    {
		unsafe RenderSystemNative.VertexBufferBinding* nativeObject;

		struct BufferItem
		{
			public HardwareVertexBuffer buffer;
			/// <summary>
			/// True when this binding owns the buffer and disposes it once the slot is replaced or
			/// cleared.
			/// </summary>
			public bool shouldDispose;
		}

		/// <summary>
		/// Starts with one slot, and SetBuffer enlarges it when a higher source number is stored.
		/// </summary>
		BufferItem[] buffers = new BufferItem[ 1 ];

		//

		internal unsafe VertexBufferBinding( RenderSystemNative.VertexBufferBinding* nativeObject )
		{
			this.nativeObject = nativeObject;
		}

		public unsafe void SetBinding( int source, HardwareVertexBuffer buffer, bool shouldDispose )
		{
			BufferItem oldBuffer;
			// Rebinding the same buffer with the same flag returns at once, so an owned buffer is
			// not disposed and then bound again.
			if( GetBuffer( source, out oldBuffer ) )
			{
				//is same
				if( oldBuffer.buffer == buffer && oldBuffer.shouldDispose == shouldDispose )
					return;

				//dispose
				if( oldBuffer.shouldDispose )
					oldBuffer.buffer.Dispose();

				buffers[ source ] = new BufferItem();
				SetBuffer( source, new BufferItem() );
			}

			if( buffer != null )
			{
				// The native binding is replaced before the slot records the new buffer.
				RenderSystemNative.VertexBufferBinding.setBinding( nativeObject, source, buffer.nativeObject );

				//set new
				BufferItem newBuffer;
				newBuffer.buffer = buffer;
				newBuffer.shouldDispose = shouldDispose;
				SetBuffer( source, newBuffer );
			}
			else
			{
				// A null buffer leaves the slot empty, and the native binding is unset only if the
				// native side reports a buffer bound there.
				if( RenderSystemNative.VertexBufferBinding.isBufferBound( nativeObject, source ) )
					RenderSystemNative.VertexBufferBinding.unsetBinding( nativeObject, source );
			}
		}

		public unsafe void UnsetBinding( int source )
		{
			// The native bound state decides, so a source with no native binding is left
			// untouched.
			if( !IsBufferBound( source ) )
				return;

			BufferItem oldBuffer;
			if( GetBuffer( source, out oldBuffer ) )
			{
				//dispose
				if( oldBuffer.shouldDispose )
					oldBuffer.buffer.Dispose();

				SetBuffer( source, new BufferItem() );
			}

			RenderSystemNative.VertexBufferBinding.unsetBinding( nativeObject, source );
		}

		public unsafe void UnsetAllBindings()
		{
			for( int n = 0; n < buffers.Length; n++ )
			{
				BufferItem oldBuffer;
				if( GetBuffer( n, out oldBuffer ) )
				{
					//dispose
					if( oldBuffer.shouldDispose )
						oldBuffer.buffer.Dispose();

					SetBuffer( n, new BufferItem() );
				}
			}

			// The native bindings are cleared in one call after every tracked slot has been
			// emptied.
			RenderSystemNative.VertexBufferBinding.unsetAllBindings( nativeObject );
		}

		public unsafe HardwareVertexBuffer GetBuffer( int source )
		{
			BufferItem item;
			if( !GetBuffer( source, out item ) )
			{
				// A buffer bound natively but not tracked here is wrapped, cached with
				// shouldDispose true, and returned. After that, replacing or clearing the slot
				// disposes that wrapper.
				RenderSystemNative.HardwareVertexBuffer* ptr = RenderSystemNative.VertexBufferBinding.getBuffer( nativeObject, source );

				if( ptr != null )
				{
					item = new BufferItem();
					item.buffer = new HardwareVertexBuffer( ptr );
					item.shouldDispose = true;
					SetBuffer( source, item );
				}
				else
					return null;
			}
			return item.buffer;
		}

		public unsafe bool IsBufferBound( int source )
		{
			return RenderSystemNative.VertexBufferBinding.isBufferBound( nativeObject, source );
		}

		public unsafe int GetBufferCount()
		{
			return RenderSystemNative.VertexBufferBinding.getBufferCount( nativeObject );
		}

		internal unsafe void Dispose()
		{
			if( nativeObject != null )
			{
				// Reports through Log.Fatal when the renderer world is already gone.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				for( int n = 0; n < buffers.Length; n++ )
				{
					BufferItem oldBuffer;
					if( GetBuffer( n, out oldBuffer ) )
					{
						//dispose
						if( oldBuffer.shouldDispose )
							oldBuffer.buffer.Dispose();

						SetBuffer( n, new BufferItem() );
					}
				}

				// Nulling nativeObject makes a second Dispose skip the cleanup.
				nativeObject = null;
			}

			GC.SuppressFinalize( this );
		}

		bool GetBuffer( int source, out BufferItem item )
		{
			// A source past the end of the array is treated as an empty slot, not as an error.
			if( source < buffers.Length && buffers[ source ].buffer != null )
			{
				item = buffers[ source ];
				return true;
			}
			item = new BufferItem();
			return false;
		}

		void SetBuffer( int source, BufferItem item )
		{
			if( source >= buffers.Length )
				Array.Resize( ref buffers, source + 1 );
			buffers[ source ] = item;
		}
	}
}
