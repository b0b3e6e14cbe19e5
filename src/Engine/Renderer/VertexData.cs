/*
 * Wraps a native vertex-data object that pairs a vertex declaration (the per-vertex layout) with
 * buffer bindings (which hardware buffer feeds each source index), plus a vertex start and count.
 * The declaration and binding wrappers are created lazily and cached, and the methods that
 * reorganize buffers drop those caches so the next access rebuilds them from the native object.
 * The factory methods build a new instance by copying a declaration and filling one static buffer
 * bound to source 0. The GetSomeGeometry family locks buffers read-only and copies positions,
 * normals and first texture coordinates out, stepping by the buffer's vertex size.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	/// <summary>
	/// Identifies how the data in the vertex buffer is layed out.
	/// </summary>
	/// <remarks>
	/// The OGRE engine supports to indexed geometry: vertex data declaration and
	/// vertex data (see the class <see cref="VertexData"/>).
	/// 
	/// Vertex data declaration identifies the structure of individual vertices in a vertex buffer (e.g. position,
	/// 	normals & texture coordinates). Vertex definitions can either be based on a set of standard
	/// arrangements, defined by the VertexFormat and VertexFormatType enumerated types, 
	/// or can be built using the addElement method.
	/// The latter approach is slower, but more flexible for when you have non-standard vertex formats.
	/// 
	/// Note that the elements in the declaration have an explicit ordering, meaning
	/// that the order you add elements using addElement may not be the order they are
	/// laid out actually in the buffer. The getElements() method allows you to retrieve
	/// them in the order they appear related to a given source. 
	/// </remarks>
	public sealed class VertexData : IDisposable
	{
		/// <summary>
		/// Native object pointer. Dispose sets it to null, and the wrapper must not be used after
		/// that.
		/// </summary>
		unsafe internal b.bS* __native;
		/// <summary>
		/// When true, Dispose deletes the native object. Instances made by the public constructor
		/// or by Clone own theirs, while the internal constructor lets a caller wrap an object it
		/// does not hand over.
		/// </summary>
		internal bool __ownsNativeInstance;

		/// <summary>
		/// Lazily built wrapper cache. Only _ReorganizeBuffers resets it.
		/// </summary>
		VertexDeclaration _vertexDeclaration;
		/// <summary>
		/// Lazily built wrapper cache. Dispose, RemoveUnusedBuffers and _ReorganizeBuffers destroy
		/// and clear it, so it is rebuilt on the next access.
		/// </summary>
		VertexBufferBinding _vertexBufferBinding;

		public unsafe VertexData()
		{
			// The native object is created against the renderer world's native pointer, so
			// RendererWorld must be set up before any VertexData is constructed.
			__native = (b.bS*)b.bS.New( RendererWorld.NativePtr );
			__ownsNativeInstance = true;
		}

		internal unsafe VertexData( b.bS* __native, bool __ownsNativeInstance )
		{
			this.__native = __native;
			this.__ownsNativeInstance = __ownsNativeInstance;
		}

		public unsafe void Dispose()
		{
			if( __native != null )
			{
				// Disposing after the renderer world is gone is reported through Log.Fatal.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// Only the cached binding wrapper is destroyed and cleared here; the cached
				// declaration wrapper is left as it is.
				if( _vertexBufferBinding != null )
				{
					_vertexBufferBinding.Destroy();
					_vertexBufferBinding = null;
				}

				if( __ownsNativeInstance )
					b.bS.Delete( __native );

				// Nulling the pointer turns a second Dispose call into a no-op apart from
				// SuppressFinalize.
				__native = null;
			}

			GC.SuppressFinalize( this );
		}

		public unsafe VertexDeclaration VertexDeclaration
		{
			get
			{
				// The wrapper is built once on first access, and the same one is returned until
				// _ReorganizeBuffers clears it.
				if( _vertexDeclaration == null )
				{
					b.bR* p = ( b.bR* )b.bS.getVertexDeclaration( ( void* )__native );
					_vertexDeclaration = new VertexDeclaration( p );
				}
				return _vertexDeclaration;
			}
		}

		public unsafe VertexBufferBinding VertexBufferBinding
		{
			get
			{
				// The wrapper is built once on first access, and the same one is returned until
				// one of the reorganizing methods destroys it.
				if( _vertexBufferBinding == null )
				{
					b.br* p = ( b.br* )b.bS.getVertexBufferBinding( ( void* )__native );
					_vertexBufferBinding = new VertexBufferBinding( p );
				}
				return _vertexBufferBinding;
			}
		}

		public unsafe int VertexStart
		{
			get { return b.bS.getVertexStart( ( void* )__native ); }
			set { b.bS.setVertexStart( ( void* )__native, value ); }
		}

		public unsafe int VertexCount
		{
			get { return b.bS.getVertexCount( ( void* )__native ); }
			set { b.bS.setVertexCount( ( void* )__native, value ); }
		}

		public unsafe VertexData Clone( bool copyData )
		{
			// copyData is passed straight to the native clone call. The result is wrapped as
			// owning, so disposing the clone deletes its native object independently of this
			// instance.
			b.bS* p = ( b.bS* )b.bS.clone( ( void* )__native, copyData );
			return new VertexData( p, true );
		}

		public VertexData Clone()
		{
			// Defaults to copying the data.
			return Clone( true );
		}

		public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals, ref List<Vec2> texCoords0 )
		{
			// Each list is created if null, emptied, and grown to at least VertexCount so the
			// reads append without reallocating. An existing list is reused, so its earlier
			// contents are lost.
			if( positions == null )
				positions = new List<Vec3>( VertexCount );
			positions.Clear();
			if( positions.Capacity < VertexCount )
				positions.Capacity = VertexCount;

			if( normals == null )
				normals = new List<Vec3>( VertexCount );
			normals.Clear();
			if( normals.Capacity < VertexCount )
				normals.Capacity = VertexCount;

			if( texCoords0 == null )
				texCoords0 = new List<Vec2>( VertexCount );
			texCoords0.Clear();
			if( texCoords0.Capacity < VertexCount )
				texCoords0.Capacity = VertexCount;

			// All three channels are requested, so a declaration lacking any of them makes the
			// call throw.
			GetSomeGeometry( positions, normals, texCoords0 );
		}

		public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals )
		{
			if( positions == null )
				positions = new List<Vec3>( VertexCount );
			positions.Clear();
			if( positions.Capacity < VertexCount )
				positions.Capacity = VertexCount;

			if( normals == null )
				normals = new List<Vec3>( VertexCount );
			normals.Clear();
			if( normals.Capacity < VertexCount )
				normals.Capacity = VertexCount;

			// Texture coordinates are skipped by passing null, so the declaration need not contain
			// them.
			GetSomeGeometry( positions, normals, null );
		}

		public void GetSomeGeometry( ref List<Vec3> positions )
		{
			if( positions == null )
				positions = new List<Vec3>( VertexCount );
			positions.Clear();
			if( positions.Capacity < VertexCount )
				positions.Capacity = VertexCount;

			// Only positions are read; normals and texture coordinates may be absent from the
			// declaration.
			GetSomeGeometry( positions, null, null );
		}

		public static unsafe VertexData CreateFromList( VertexDeclaration vertexDeclaration, List<byte[]> vertices )
		{
			//size of one value in bytes
			int vertexSize = vertexDeclaration.GetVertexSizeInBytes( 0 );

			// The stride comes from source 0 only, so the declaration is expected to describe a
			// single interleaved source. Every element is copied into the new instance's own
			// declaration with its source, offset, type, semantic and index.
			VertexData vData = new VertexData();

			vData.VertexCount = vertices.Count;

			foreach( VertexElement e in vertexDeclaration.GetElements() )
				vData.VertexDeclaration.AddElement( e.Source, e.Offset, e.Type, e.Semantic, e.Index );

			// One static write-only buffer holds VertexCount vertices of vertexSize bytes; for
			// example, 4 vertices of 20 bytes give an 80-byte buffer.
			HardwareVertexBuffer vBuffer = HardwareBufferManager.Instance.CreateVertexBuffer( vertexSize,
			  vData.VertexCount, HardwareBuffer.Usage.StaticWriteOnly );
			vBuffer.Lock( HardwareBuffer.LockOptions.Normal );

			// Bytes are copied in list order with nothing inserted between vertices. Each array
			// must therefore be exactly vertexSize long for the vertices to line up with the
			// declared offsets.
			byte* vptr = ( byte* )vBuffer.GetUnmanagedLockPointer().ToPointer();

			foreach( byte[] vertex in vertices )
			{
				foreach( byte b in vertex )
				{
					*vptr = b;
					vptr++;
				}
			}

			// The buffer is unlocked before it is bound to source 0 of the new instance.
			vBuffer.Unlock();

			vData.VertexBufferBinding.SetBinding( 0, vBuffer, true );

			return vData;
		}

		public static VertexData CreateFromArray( VertexDeclaration vertexDeclaration, System.IntPtr vertices, int bufferSize )
		{
			//size of one value in bytes
			int vertexSize = vertexDeclaration.GetVertexSizeInBytes( 0 );

			VertexData vData = new VertexData();

			// The vertex count is the byte size divided by the stride; for example, 96 bytes at 32
			// bytes per vertex give 3 vertices.
			vData.VertexCount = bufferSize / vertexSize;

			foreach( VertexElement e in vertexDeclaration.GetElements() )
				vData.VertexDeclaration.AddElement( e.Source, e.Offset, e.Type, e.Semantic, e.Index );

			HardwareVertexBuffer vBuffer = HardwareBufferManager.Instance.CreateVertexBuffer( vertexSize,
			  vData.VertexCount, HardwareBuffer.Usage.StaticWriteOnly );
			{
				System.IntPtr data = vBuffer.Lock( HardwareBuffer.LockOptions.Normal );
				// Copies bufferSize bytes from the caller's memory into the locked buffer in one
				// block.
				NativeUtils.CopyMemory( data, vertices, bufferSize );

				vBuffer.Unlock();

				vData.VertexBufferBinding.SetBinding( 0, vBuffer, true );

				return vData;
			}
		}

		public static unsafe VertexData CreateFromArray( VertexDeclaration vertexDeclaration, byte[] vertices )
		{
			// Pins the array for the duration of the copy so its address stays valid. The array
			// length is used as the buffer size.
			fixed( byte* pv = vertices )
			{
				VertexData vData = CreateFromArray( vertexDeclaration, ( System.IntPtr )pv, vertices.Length );
				return vData;
			}
		}

		///<summary>
		///Closes any unused gaps in the source buffer index bindings.
		///</summary>
		/// <remarks>
		/// Binding indexes may, after index buffers are unbound, end up with gaps in
		/// the list of used indexes. This method closes any such gaps, updating any
		/// VertexDeclaration using those bindings (don't call this while buffer
		/// not part of vertex declaration!) and also the index linkage in this object.
		/// Call this method if you've been manipulating the contents of this object
		/// directly (not typically the normal situation).
		///</remarks>
		public unsafe void CloseGapsInBindings()
		{
			b.bS.closeGapsInBindings( ( void* )__native );
		}

		///<summary>
		///Removes any contiguous unused buffers at the start of the buffer bindings.
		///</summary>
		///<remarks>
		///Unused buffers in between other buffers are not taken out, and neither
		///are unused buffers at the end. This method is used to remove unused
		///vertex buffers after manipulating the vertex assembly; you should
		///certainly call closeGapsInBindings before calling this.
		///</remarks>
		public unsafe void RemoveUnusedBuffers()
		{
			// Afterwards the cached binding wrapper is destroyed so the next access to
			// VertexBufferBinding wraps the native binding afresh. The declaration cache is kept.
			b.bS.removeUnusedBuffers( ( void* )__native );

			//recreate VertexBufferBinding
			if( _vertexBufferBinding != null )
			{
				_vertexBufferBinding.Destroy();
				_vertexBufferBinding = null;
			}
		}

		/// <summary>
		/// Appends each requested (non-null) channel to its list, one channel at a time. For each
		/// channel it finds the element by semantic, gets the buffer bound to that element's
		/// source, locks it read-only, starts at the element's offset and steps by the buffer's
		/// vertex size. For example, a 32-byte stride with the normal at offset 12 reads normals at
		/// bytes 12, 44, 76 and so on. Channels may come from different buffers.
		/// </summary>
		internal unsafe void GetSomeGeometry( List<Vec3> aPositions, List<Vec3> aNormals, List<Vec2> aTexCoords0 )
		{
			int vertexCount = VertexCount;

			//func not implemented
			if( VertexStart != 0 )
				Log.Fatal( "VertexData.GetSomeGeometry: VertexStart != 0 is not supported." );

			if( aPositions != null )
			{
				// Matches the first Position element, whatever its semantic index.
				int positionElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Position );
				if( positionElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.",
						VertexElementSemantic.Position ) );

				VertexElement positionElement = this.VertexDeclaration.GetElement( positionElementIndex );
				HardwareVertexBuffer vBuffer = this.VertexBufferBinding.GetBuffer( positionElement.Source );
				vBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				byte* ptr = ( byte* )vBuffer.GetUnmanagedLockPointer().ToPointer();

				ptr += positionElement.Offset;

				int vertexSize = vBuffer.VertexSizeInBytes;
				for( int i = 0; i < vertexCount; i++ )
				{
					// The bytes at the element's offset are reinterpreted as a Vec3, so the
					// element is expected to store three floats.
					aPositions.Add( *( Vec3* )ptr );
					ptr += vertexSize;
				}

				// Each buffer is unlocked after its channel is read, so a buffer shared by several
				// channels is locked again for each of them.
				vBuffer.Unlock();
			}

			if( aNormals != null )
			{
				// Matches the first Normal element, whatever its semantic index.
				int normalElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Normal );
				if( normalElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.",
						VertexElementSemantic.Normal ) );

				VertexElement normalElement = this.VertexDeclaration.GetElement( normalElementIndex );
				HardwareVertexBuffer vBuffer = this.VertexBufferBinding.GetBuffer( normalElement.Source );
				vBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				byte* ptr = ( byte* )vBuffer.GetUnmanagedLockPointer().ToPointer();

				ptr += normalElement.Offset;

				int vertexSize = vBuffer.VertexSizeInBytes;
				for( int i = 0; i < vertexCount; i++ )
				{
					aNormals.Add( *( Vec3* )ptr );
					ptr += vertexSize;
				}

				vBuffer.Unlock();
			}

			if( aTexCoords0 != null )
			{
				// Only texture coordinate set 0 is read; any other sets are ignored.
				int texCoordElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.TextureCoordinates, 0 );
				if( texCoordElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.",
						VertexElementSemantic.TextureCoordinates ) );

				VertexElement texCoordElement = this.VertexDeclaration.GetElement( texCoordElementIndex );
				HardwareVertexBuffer vBuffer = this.VertexBufferBinding.GetBuffer( texCoordElement.Source );
				vBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				byte* ptr = ( byte* )vBuffer.GetUnmanagedLockPointer().ToPointer();

				ptr += texCoordElement.Offset;

				int vertexSize = vBuffer.VertexSizeInBytes;
				for( int i = 0; i < vertexCount; i++ )
				{
					// The bytes at the element's offset are reinterpreted as a Vec2, so the
					// element is expected to store two floats.
					aTexCoords0.Add( *( Vec2* )ptr );
					ptr += vertexSize;
				}

				vBuffer.Unlock();
			}

		}

		/// <summary>
		/// Reads the same way as the list overload but writes into arrays starting at
		/// startDestinationPos, so several vertex data objects can be packed into one array. Each
		/// array needs startDestinationPos + VertexCount slots; for example, a start of 100 with 24
		/// vertices fills indices 100 to 123, and a shorter array throws IndexOutOfRangeException.
		/// </summary>
		internal unsafe void GetSomeGeometry( Vec3[] aPositions, Vec3[] aNormals, Vec2[] aTexCoords0, int startDestinationPos )
		{
			int vertexCount = VertexCount;

			//func not implemented
			if( VertexStart != 0 )
				Log.Fatal( "VertexData.GetSomeGeometry: VertexStart != 0 is not supported." );

			if( aPositions != null )
			{
				int positionElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Position );
				if( positionElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.",
						VertexElementSemantic.Position ) );

				VertexElement positionElement = this.VertexDeclaration.GetElement( positionElementIndex );
				HardwareVertexBuffer vBuffer = this.VertexBufferBinding.GetBuffer( positionElement.Source );
				vBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );

				byte* ptr = ( byte* )vBuffer.GetUnmanagedLockPointer().ToPointer();

				ptr += positionElement.Offset;

				int vertexSize = vBuffer.VertexSizeInBytes;

				// Each channel restarts at startDestinationPos, so the same array index holds the
				// same vertex across the positions, normals and texture coordinate arrays.
				int dest = startDestinationPos;
				for( int i = 0; i < vertexCount; i++ )
				{
					aPositions[dest++] = *( Vec3* )ptr;
					ptr += vertexSize;
				}

				vBuffer.Unlock();
			}

			if( aNormals != null )
			{
				int normalElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Normal );
				if( normalElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.",
						VertexElementSemantic.Normal ) );

				VertexElement normalElement = this.VertexDeclaration.GetElement( normalElementIndex );
				HardwareVertexBuffer vBuffer = this.VertexBufferBinding.GetBuffer( normalElement.Source );
				vBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );

				byte* ptr = ( byte* )vBuffer.GetUnmanagedLockPointer().ToPointer();

				ptr += normalElement.Offset;

				int vertexSize = vBuffer.VertexSizeInBytes;

				int dest = startDestinationPos;
				for( int i = 0; i < vertexCount; i++ )
				{
					aNormals[dest++] = *( Vec3* )ptr;
					ptr += vertexSize;
				}

				vBuffer.Unlock();
			}

			if( aTexCoords0 != null )
			{
				int texCoordElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.TextureCoordinates, 0 );
				if( texCoordElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.",
						VertexElementSemantic.TextureCoordinates ) );

				VertexElement texCoordElement = this.VertexDeclaration.GetElement( texCoordElementIndex );
				HardwareVertexBuffer vBuffer = this.VertexBufferBinding.GetBuffer( texCoordElement.Source );
				vBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );

				byte* ptr = ( byte* )vBuffer.GetUnmanagedLockPointer().ToPointer();

				ptr += texCoordElement.Offset;

				int vertexSize = vBuffer.VertexSizeInBytes;

				int dest = startDestinationPos;
				for( int i = 0; i < vertexCount; i++ )
				{
					aTexCoords0[dest++] = *( Vec2* )ptr;
					ptr += vertexSize;
				}

				vBuffer.Unlock();
			}
		}

		public unsafe void _ReorganizeBuffers( bool hasSkeletalAnimation, bool hasVertexAnimation )
		{
			// After the native reorganization both cached wrappers are dropped, so the next
			// property access wraps whatever the native object now holds.
			b.bS._reorganizeBuffers( ( void* )__native, hasSkeletalAnimation, hasVertexAnimation );

			//reset VertexDeclaration cache
			_vertexDeclaration = null;

			//recreate VertexBufferBinding
			if( _vertexBufferBinding != null )
			{
				_vertexBufferBinding.Destroy();
				_vertexBufferBinding = null;
			}
		}
	}
}
