/*
 * Wraps a native index-data object that pairs a hardware index buffer with a start offset and an
 * index count, and converts between managed int lists or arrays and that buffer. The factory
 * methods choose 16-bit or 32-bit storage from the data, create a buffer, attach it through
 * SetIndexBuffer and fill it while it is locked. The read methods lock the same buffer read-only
 * and widen each entry to int. The buffer wrapper is created lazily, and Dispose releases it and
 * the native object only where this instance owns them.
 */
using System;
using System.Collections.Generic;
using Engine.Utils;
using Engine.MathEx;
using System.Reflection;

namespace Engine.Renderer
{
	///<summary>Represents an index buffer in the rendering pipeline.</summary>
	///<remarks>This collection class is used by renderable objects to store triangle indexes. The indexes themselves 
	///are held in a hardware buffer which is optimised for use as vertex indices, and triangle lists in particular, 
	///allowing you to perform advanced operations like stripping and optimisation of triangles for the render system 
	///and card in use (see the OptimizeVertexCacheTriangleList method).</remarks>
	public sealed class IndexData : IDisposable
	{
		/// <summary>
		/// Handle to the native object; Dispose sets it to null, so a second Dispose call does
		/// nothing.
		/// </summary>
		internal unsafe OgreInterop.IndexDataInterop* NativePtr;
		/// <summary>
		/// When false, Dispose leaves the native object alive; the public constructor and Clone set
		/// it to true.
		/// </summary>
		internal bool OwnsNative;
		HardwareIndexBuffer indexBuffer;
		/// <summary>
		/// True when this instance must dispose the current wrapper: set for wrappers made by the
		/// IndexBuffer getter, or from the shouldDispose argument of SetIndexBuffer.
		/// </summary>
		bool disposeIndexBuffer;

		/// <summary>Creates a new index data.</summary>
		public unsafe IndexData()
		{
			// The native object is created against the renderer root, so the renderer must already
			// be initialized.
			NativePtr = (OgreInterop.IndexDataInterop*)OgreInterop.IndexDataInterop.New( RendererWorld.NativeRoot );
			OwnsNative = true;
		}

		/// <summary>
		/// Wraps an existing native object; ownsNative decides whether Dispose deletes it.
		/// </summary>
		internal unsafe IndexData( OgreInterop.IndexDataInterop* nativePtr, bool ownsNative )
		{
			this.NativePtr = nativePtr;
			this.OwnsNative = ownsNative;
		}

		#region dispose

		unsafe public void Dispose()
		{
			if( NativePtr != null )
			{
				//clean up unmanaged and managed resources

				//free the unmanaged resources
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

				// The buffer wrapper is released before the native object it is attached to is
				// deleted.
				if( indexBuffer != null && disposeIndexBuffer )
				{
					indexBuffer.Dispose();
					indexBuffer = null;
				}

				if( OwnsNative )
					OgreInterop.IndexDataInterop.Delete( NativePtr );

				NativePtr = null;
			}

			System.GC.SuppressFinalize( this );
		}

		#endregion

		/// <summary>
		/// Gets the index buffer used by the index data.
		/// </summary>
		unsafe public HardwareIndexBuffer IndexBuffer
		{
			get
			{
				// The wrapper is built on first access and cached; if the native side has no
				// buffer, the field stays null and the next access asks again.
				if( indexBuffer == null )
				{
					OgreInterop2.HardwareIndexBufferHandle* ptr = (OgreInterop2.HardwareIndexBufferHandle*)OgreInterop.IndexDataInterop.getIndexBuffer( NativePtr );
					if( ptr != null )
					{
						indexBuffer = new HardwareIndexBuffer( ptr );
						disposeIndexBuffer = true;
					}
				}
				return indexBuffer;
			}
		}

		/// <summary>
		/// Sets the index buffer to use to the data in this index data.
		/// </summary>
		unsafe public void SetIndexBuffer( HardwareIndexBuffer buffer, bool shouldDispose )
		{
			// The old buffer is disposed only if owned; a buffer passed in with shouldDispose
			// false stays alive for its caller.
			if( indexBuffer != null && disposeIndexBuffer )
			{
				indexBuffer.Dispose();
				indexBuffer = null;
			}

			indexBuffer = buffer;
			disposeIndexBuffer = shouldDispose;

			// A null buffer detaches the native buffer through reset instead of passing a null
			// pointer.
			if( indexBuffer != null )
				OgreInterop.IndexDataInterop.setIndexBuffer( NativePtr, indexBuffer.NativeIndexBuffer );
			else
				OgreInterop.IndexDataInterop.resetIndexBuffer( NativePtr );
		}

		/// <summary>
		/// Gets/sets the start offset in the IndexBuffer to start reading is
		/// </summary>
		unsafe public int IndexStart
		{
			get { return OgreInterop.IndexDataInterop.getIndexStart( NativePtr ); }
			set { OgreInterop.IndexDataInterop.setIndexStart( NativePtr, value ); }
		}

		/// <summary>
		/// Gets/sets the number of indexes to use from the buffer
		/// </summary>
		unsafe public int IndexCount
		{
			get { return OgreInterop.IndexDataInterop.getIndexCount( NativePtr ); }
			set { OgreInterop.IndexDataInterop.setIndexCount( NativePtr, value ); }
		}

		/// <summary>
		/// Optimises triangle lists to give a better vertex cache hit ratio.
		/// </summary>
		unsafe public void OptimizeVertexCacheTriangleList()
		{
			OgreInterop.IndexDataInterop.optimiseVertexCacheTriList( NativePtr );
		}

		/// <summary>Used to clone the index data.</summary>
		unsafe public IndexData Clone( bool copyData )
		{
			// The native clone is wrapped as owned, so disposing the clone deletes it; the
			// parameterless overload passes true.
			OgreInterop.IndexDataInterop* dePtr = (OgreInterop.IndexDataInterop*)OgreInterop.IndexDataInterop.clone( NativePtr, copyData );

			return new IndexData( dePtr, true );
		}
		public IndexData Clone()
		{
			return Clone( true );
		}

		/// <summary>
		/// Appends IndexCount entries to the list, each widened to int plus offset, and keeps the
		/// existing items. It requires IndexStart to be 0 and a non-null buffer.
		/// </summary>
		unsafe internal void AppendIndices( List<int> indices, int offset )
		{
			if( IndexStart != 0 )
				Log.Fatal( "IndexData.GetIndices: IndexStart != 0 is not supported." );

			HardwareIndexBuffer indexBuffer = IndexBuffer;

			indexBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );

			// The lock pointer is read after Lock and points at the first entry.
			byte* pIndexes = (byte*)indexBuffer.GetUnmanagedLockPointer().ToPointer();

			int count = IndexCount;

			// Entry width follows the buffer type: 4 bytes for 32-bit, otherwise 2-byte unsigned.
			// A 16-bit entry of 65535 with offset 10 gives 65545.
			if( indexBuffer.Type == HardwareIndexBuffer.IndexType._32Bit )
			{
				for( int i = 0; i < count; i++ )
				{
					indices.Add( offset + *(int*)pIndexes );
					pIndexes += 4;
				}
			}
			else
			{
				for( int i = 0; i < count; i++ )
				{
					indices.Add( offset + *(ushort*)pIndexes );
					pIndexes += 2;
				}
			}

			indexBuffer.Unlock();
		}

		/// <summary>
		/// Writes IndexCount values into the array from startIndex on, so the array needs at least
		/// startIndex + IndexCount slots.
		/// </summary>
		unsafe internal void FillIndices( int[] indices, int startIndex, int offset )
		{
			if( IndexStart != 0 )
				Log.Fatal( "IndexData.GetIndices: IndexStart != 0 is not supported." );

			HardwareIndexBuffer indexBuffer = IndexBuffer;

			// Here the pointer comes from the return value of Lock.
			byte* pIndexes = (byte*)indexBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly ).ToPointer();

			int count = IndexCount;
			int currentIndex = startIndex;

			if( indexBuffer.Type == HardwareIndexBuffer.IndexType._32Bit )
			{
				for( int i = 0; i < count; i++ )
				{
					indices[ currentIndex++ ] = *(int*)pIndexes + offset;
					pIndexes += 4;
				}
			}
			else
			{
				for( int i = 0; i < count; i++ )
				{
					indices[ currentIndex++ ] = *(ushort*)pIndexes + offset;
					pIndexes += 2;
				}
			}

			indexBuffer.Unlock();
		}

		/// <summary>
		/// Replaces the list's contents. It creates the list if it is null and raises its capacity
		/// to IndexCount before appending with offset 0.
		/// </summary>
		public void GetIndices( ref List<int> indices )
		{
			if( indices == null )
				indices = new List<int>( IndexCount );

			indices.Clear();

			if( indices.Capacity < IndexCount )
				indices.Capacity = IndexCount;

			AppendIndices( indices, 0 );
		}

		public int[] GetIndices()
		{
			int[] indices = new int[ IndexCount ];
			FillIndices( indices, 0, 0 );
			return indices;
		}

		public unsafe static IndexData CreateFromList( List<int> indices, bool optimizeVertexCache )
		{
			IndexData data = new IndexData();
			// The count is stored on the native object before any buffer exists.
			data.IndexCount = indices.Count;

			//create index buffer
			HardwareIndexBuffer.IndexType type;
			// maxIndex starts at 0, so negative values never affect the type choice.
			int maxIndex = 0;
			foreach( int index in indices )
				if( index > maxIndex )
					maxIndex = index;
			// 16-bit storage only when both the count and the largest index are below 0xffff
			// (65535). For example, 1000 indexes with a largest index of 70000 select 32-bit.
			if( indices.Count < 0xffff && maxIndex < 0xffff )
				type = HardwareIndexBuffer.IndexType._16Bit;
			else
				type = HardwareIndexBuffer.IndexType._32Bit;
			HardwareIndexBuffer indexBuffer = HardwareBufferManager.Instance.CreateIndexBuffer( type,
				indices.Count, HardwareBuffer.Usage.StaticWriteOnly );
			// Attached with shouldDispose true, so the buffer is freed together with the returned
			// data.
			data.SetIndexBuffer( indexBuffer, true );

			//Fill the index buffer
			indexBuffer.Lock( HardwareBuffer.LockOptions.Normal );
			if( type == HardwareIndexBuffer.IndexType._32Bit )
			{
				int* pIndexes = (int*)indexBuffer.GetUnmanagedLockPointer().ToPointer();
				foreach( int i in indices )
				{
					*pIndexes = i;
					pIndexes++;
				}
			}
			else
			{
				// The cast to ushort keeps the low 16 bits; the type check above keeps
				// non-negative values below 0xffff on this path.
				ushort* pIndexes = (ushort*)indexBuffer.GetUnmanagedLockPointer().ToPointer();
				foreach( int i in indices )
				{
					*pIndexes = (ushort)i;
					pIndexes++;
				}
			}
			indexBuffer.Unlock();

			// Optimization runs after Unlock, on the filled buffer.
			if( optimizeVertexCache )
				data.OptimizeVertexCacheTriangleList();

			return data;
		}

		unsafe public static IndexData CreateFromArray( int* indices, int length, bool optimizeVertexCache )
		{
			// length must be positive, and the pointer must reference at least length ints.
			if( length <= 0 )
				Log.Fatal( "IndexData: CreateFromArray: length <= 0." );

			IndexData data = new IndexData();
			data.IndexCount = length;

			//create index buffer
			HardwareIndexBuffer.IndexType type;
			int maxIndex = 0;
			for( int index = 0; index < length; index++ )
				if( indices[ index ] > maxIndex )
					maxIndex = indices[ index ];
			if( length < 0xffff && maxIndex < 0xffff )
				type = HardwareIndexBuffer.IndexType._16Bit;
			else
				type = HardwareIndexBuffer.IndexType._32Bit;
			HardwareIndexBuffer indexBuffer = HardwareBufferManager.Instance.CreateIndexBuffer( type,
				length, HardwareBuffer.Usage.StaticWriteOnly );
			data.SetIndexBuffer( indexBuffer, true );

			//Fill the index buffer
			indexBuffer.Lock( HardwareBuffer.LockOptions.Normal );
			if( type == HardwareIndexBuffer.IndexType._32Bit )
			{
				int* pIndexes = (int*)indexBuffer.GetUnmanagedLockPointer().ToPointer();
				int i = 0;
				// n counts down the remaining entries while i walks forward through the source.
				for( int n = length; n > 0; n-- )
				{
					*pIndexes = indices[ i ];
					pIndexes++;
					i++;
				}
			}
			else
			{
				ushort* pIndexes = (ushort*)indexBuffer.GetUnmanagedLockPointer().ToPointer();
				int i = 0;
				for( int n = length; n > 0; n-- )
				{
					*pIndexes = (ushort)indices[ i ];
					pIndexes++;
					i++;
				}
			}
			indexBuffer.Unlock();

			if( optimizeVertexCache )
				data.OptimizeVertexCacheTriangleList();

			return data;
		}

		unsafe public static IndexData CreateFromArray( int[] indices, int startIndex, int length, bool optimizeVertexCache )
		{
			if( length <= 0 )
				Log.Fatal( "IndexData: CreateFromArray: length <= 0." );

			// Rejects a range past the array's end; for example, startIndex 8 with length 4 on a
			// 10-element array fails because 12 > 10.
			if( startIndex + length > indices.Length )
				Log.Fatal( "IndexData: CreateFromArray: startIndex + length > indices.Length." );

			// The array is pinned only while the pointer overload runs, and that overload copies
			// the data into the hardware buffer before it returns.
			fixed( int* pIndices = indices )
			{
				IndexData data = CreateFromArray( pIndices + startIndex, length, optimizeVertexCache );
				return data;
			}
		}
	}
}
