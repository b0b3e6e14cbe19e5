/*
 * Maps binding source slots to vertex buffers, mirroring the native binding in a managed array
 * that records, per slot, the buffer wrapper and whether this object must dispose it. SetBinding,
 * UnsetBinding, UnsetAllBindings and Release dispose owned buffers before clearing a slot, while
 * GetBuffer fills slots on demand from the native side. TryGetItem and SetItem are the only
 * readers and writers of the array.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Interop;
using OgreInterop;


namespace Engine.Renderer
{
	public sealed class VertexBufferBinding
	{

		struct BufferItem
		{
			public HardwareVertexBuffer buffer;
			public bool shouldDispose;
		}

		unsafe VertexBufferBindingNative* binding;
		/// <summary>
		/// Indexed by source. A slot whose buffer is null counts as empty, and SetItem grows the
		/// array when needed.
		/// </summary>
		BufferItem[] bindings = new BufferItem[ 1 ];

		internal unsafe VertexBufferBinding( VertexBufferBindingNative* nativeBinding )
		{ 
			binding = nativeBinding;
		}

		public unsafe void SetBinding( int source, HardwareVertexBuffer buffer, bool shouldDispose )
		{
			BufferItem oldItem;
			// Returning early for an identical buffer and flag keeps an owned buffer from being
			// disposed while it stays bound.
			if( TryGetItem( source, out oldItem ) )
			{
				//check equal with old binding 
				if( oldItem.buffer == buffer && oldItem.shouldDispose == shouldDispose )
					return;

				//dispose old
				if( oldItem.shouldDispose )
					oldItem.buffer.Dispose();

				bindings[ source ] = new BufferItem();
				SetItem( source, new BufferItem() );
			}

			if( buffer != null )
			{
				VertexBufferBindingNative.setBinding( binding, source, buffer.NativeVertexBuffer );

				BufferItem newItem;
				newItem.buffer = buffer;
				newItem.shouldDispose = shouldDispose;
				SetItem( source, newItem );
			}
			else
			{
				// A null buffer acts as an unset, and the native side is only asked to unset a
				// source that is still bound.
				if( VertexBufferBindingNative.isBufferBound( binding, source ) )
					VertexBufferBindingNative.unsetBinding( binding, source );
			}
		}


		public unsafe void UnsetBinding( int source )
		{
			// An unbound source returns before any disposal, so a cached entry for it is left as
			// it is.
			if( !IsBufferBound( source ) )
				return; // not bound, skip


			//Dispose
			BufferItem oldItem;
			if( TryGetItem( source, out oldItem ) )
			{
				if( oldItem.shouldDispose )
					oldItem.buffer.Dispose();

				SetItem( source, new BufferItem() );
			}

			VertexBufferBindingNative.unsetBinding( binding, source );
		}

		public unsafe void UnsetAllBindings()
		{
			for( int n = 0; n < bindings.Length; n++ )
			{
				//Dispose
				BufferItem oldItem;
				if( TryGetItem( n, out oldItem ) )
				{
					if( oldItem.shouldDispose )
						oldItem.buffer.Dispose();

					SetItem( n, new BufferItem() );
				}
			}

			VertexBufferBindingNative.unsetAllBindings( binding );
		}

		public unsafe HardwareVertexBuffer GetBuffer( int source )
		{
			BufferItem item;
			if( !TryGetItem( source, out item ) )
			{
				var buffer = (HardwareVertexBufferPtrNative*)VertexBufferBindingNative.getBuffer( binding, source );
				if( buffer != null )
				{
					item = new BufferItem();
					// A buffer that was not set through SetBinding is wrapped here and marked to
					// be disposed, so later unsets and Release dispose this wrapper.
					item.buffer = new HardwareVertexBuffer( buffer );
					item.shouldDispose = true;
					SetItem( source, item );
				}
				else
					return null;
			}

			return item.buffer;
		}

		public unsafe bool IsBufferBound( int source )
		{
			return VertexBufferBindingNative.isBufferBound( binding, source );
		}

		public unsafe int GetBufferCount()
		{
			return VertexBufferBindingNative.getBufferCount( binding );
		}

		internal unsafe void Release()
		{
			if( binding != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );


				//dispose buffers
				for( int n = 0; n < bindings.Length; n++ )
				{
					BufferItem oldItem;
					if( TryGetItem( n, out oldItem ) )
					{
						if( oldItem.shouldDispose )
							oldItem.buffer.Dispose();

						SetItem( n, new BufferItem() );
					}
				}

				// Only the managed wrappers are disposed here; the native bindings themselves are
				// not unset.
				binding = null;
			}

			GC.SuppressFinalize( this );
		}



		bool TryGetItem( int source, out BufferItem item )
		{
			if( source < bindings.Length && bindings[ source ].buffer != null )
			{
				item = bindings[ source ];
				return true;
			}

			item = new BufferItem();
			return false;
		}

		void SetItem( int source, BufferItem item )
		{
			// For example, source 3 with a one-slot array resizes it to four slots, leaving slots
			// 1 and 2 empty.
			if( source >= bindings.Length )
				Array.Resize( ref bindings, source + 1 );

			bindings[ source ] = item;

		}

	}
}
