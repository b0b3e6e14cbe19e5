/*
 * Wraps a native vertex data object. It lazily creates managed wrappers for its vertex declaration
 * and buffer binding, builds new instances from raw vertex bytes, and reads positions, normals and
 * first texture coordinates back out of locked vertex buffers. The binding wrapper owns the
 * buffers it was told to dispose, so Dispose, RemoveUnusedBuffers and _ReorganizeBuffers release
 * it and drop the cached reference; the next access then rebuilds it from the native state.
 * Dispose deletes the native handle only when ownsHandle is set, which the public constructor and
 * Clone set and the internal constructor takes from its caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Interop;


namespace Engine.Renderer
{
	public sealed class VertexData : IDisposable
	{
		internal unsafe VertexDataInterop* nativeHandle;
		/// <summary>
		/// False for handles this object only borrows; Dispose then leaves the native object alone.
		/// </summary>
		internal bool ownsHandle;

		/// <summary>
		/// Both wrappers are created on first access from the native handle and cached, and some
		/// methods reset them to null.
		/// </summary>
		VertexDeclaration vertexDeclaration;
		VertexBufferBinding vertexBufferBinding;

		public unsafe VertexData()
		{
			nativeHandle = (VertexDataInterop*)VertexDataInterop.New( RendererWorld.NativeRoot );
			ownsHandle = true;
		}

		internal unsafe VertexData( VertexDataInterop* handle, bool ownsHandle )
		{
			nativeHandle = handle;
			this.ownsHandle = ownsHandle;
		}

		public unsafe void Dispose()
		{
			if( nativeHandle != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );


				//dispose at first
				if( vertexBufferBinding != null )
				{
					vertexBufferBinding.Release();
					vertexBufferBinding = null;
				}

				if( ownsHandle )
					VertexDataInterop.Delete( nativeHandle );
				// Nulling the handle makes a second Dispose do nothing apart from
				// GC.SuppressFinalize.
				nativeHandle = null;
			}

			GC.SuppressFinalize( this );
		}

		public unsafe VertexDeclaration VertexDeclaration
		{
			get
			{
				// The declaration wrapper caches its element list, so keeping one wrapper per
				// VertexData shares that cache among all callers.
				if( vertexDeclaration == null )
				{
					var decl = (VertexDeclarationInterop*)VertexDataInterop.getVertexDeclaration( nativeHandle );
					vertexDeclaration = new VertexDeclaration( decl );
				}

				return vertexDeclaration;
			}
		}

		public unsafe VertexBufferBinding VertexBufferBinding
		{
			get
			{
				if( vertexBufferBinding == null )
				{
					var binding = (VertexBufferBindingNative*)VertexDataInterop.getVertexBufferBinding( nativeHandle );
					vertexBufferBinding = new VertexBufferBinding( binding );
				}

				return vertexBufferBinding;
			}
		}

		public unsafe int VertexStart
		{
			get { return VertexDataInterop.getVertexStart( nativeHandle ); }
			set { VertexDataInterop.setVertexStart( nativeHandle, value ); }
		}

		public unsafe int VertexCount
		{
			get { return VertexDataInterop.getVertexCount( nativeHandle ); }
			set { VertexDataInterop.setVertexCount( nativeHandle, value ); }
		}


		public unsafe VertexData Clone( bool copyData )
		{
			var handle = (VertexDataInterop*)VertexDataInterop.clone( nativeHandle, copyData );
			// The clone gets a new native handle that this wrapper owns, so it must be disposed
			// separately from the original.
			return new VertexData( handle, true );
		}

		public VertexData Clone()
		{
			return Clone( true );
		}

		/// <summary>
		/// Get some geometry data from vertex buffers.
		/// </summary>
		unsafe public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals, ref List<Vec2> texCoords0 )
		{
			// Each list passed in is reused: it is created if null, emptied, and grown to
			// VertexCount capacity so filling does not reallocate. Only the lists passed on are
			// filled.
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

			FillGeometryLists( positions, normals, texCoords0 );
		}

		unsafe public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals )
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

			// Passing null for texture coordinates makes FillGeometryLists skip that channel, so
			// this overload needs no texture coordinate element.
			FillGeometryLists( positions, normals, null );
		}

		unsafe public void GetSomeGeometry( ref List<Vec3> positions )
		{
			if( positions == null )
				positions = new List<Vec3>( VertexCount );
			positions.Clear();
			if( positions.Capacity < VertexCount )
				positions.Capacity = VertexCount;

			// Only positions are read, so the declaration needs just a position element.
			FillGeometryLists( positions, null, null );
		}


		public static unsafe VertexData CreateFromList( VertexDeclaration vertexDeclaration, List<byte[]> vertices )
		{
			// Only source 0 is sized and given a buffer; elements on other sources are copied into
			// the declaration but left with no bound buffer.
			int vertexSize = vertexDeclaration.GetVertexSizeInBytes( 0 );


			var vertexData = new VertexData();
			vertexData.VertexCount = vertices.Count;

			// Elements are copied into the new object's own native declaration, and the given
			// declaration serves only as a template.
			foreach( var element in vertexDeclaration.Elements )
				vertexData.VertexDeclaration.AddElement( element.Source, element.Offset, element.Type, element.Semantic, element.Index );


			//Vertices
			var vertexBuffer = HardwareBufferManager.Instance.CreateVertexBuffer( vertexSize, vertexData.VertexCount, HardwareBuffer.Usage.StaticWriteOnly );
			vertexBuffer.Lock( HardwareBuffer.LockOptions.Normal );
			{
				byte* pBaseData = (byte*)vertexBuffer.GetUnmanagedLockPointer().ToPointer();

				// The byte arrays are written back to back, so each should hold exactly vertexSize
				// bytes. For example, 3 vertices of 12 bytes give the buffer 36 bytes, in list
				// order.
				foreach( var vertex in vertices )
				{
					foreach( var b in vertex )
					{
						*pBaseData = b;
						pBaseData++;
					}
				}

				vertexBuffer.Unlock();

				//vertex buffer binding
				vertexData.VertexBufferBinding.SetBinding( 0, vertexBuffer, true );
			}

			return vertexData;
		}

		public static VertexData CreateFromArray( VertexDeclaration vertexDeclaration, IntPtr vertices, int bufferSize )
		{
			int vertexSize = vertexDeclaration.GetVertexSizeInBytes( 0 );


			var vertexData = new VertexData();
			// Integer division gives the vertex count; for example, 96 bytes with 32-byte vertices
			// yields 3.
			vertexData.VertexCount = bufferSize / vertexSize;

			foreach( var element in vertexDeclaration.Elements )
				vertexData.VertexDeclaration.AddElement( element.Source, element.Offset, element.Type, element.Semantic, element.Index );


			//Vertices
			var vertexBuffer = HardwareBufferManager.Instance.CreateVertexBuffer( vertexSize, vertexData.VertexCount, HardwareBuffer.Usage.StaticWriteOnly );
			{
				IntPtr verticesPointer = vertexBuffer.Lock( HardwareBuffer.LockOptions.Normal );
				// The pointer returned by Lock is the destination, and all bufferSize bytes are
				// copied from the caller's memory before unlocking.
				NativeUtils.CopyMemory( verticesPointer, vertices, bufferSize );
				vertexBuffer.Unlock();

				//vertex buffer binding
				vertexData.VertexBufferBinding.SetBinding( 0, vertexBuffer, true );
			}

			return vertexData;
		}

		public static unsafe VertexData CreateFromArray( VertexDeclaration vertexDeclaration, byte[] vertices )
		{
			// Pinning keeps the array from moving while the pointer overload copies from it, and
			// the copy finishes before the fixed block ends.
			fixed( byte* v = vertices )
			{
				var vertexData = CreateFromArray( vertexDeclaration, new IntPtr( v ), vertices.Length );
				return vertexData;
			}
		}

		/// <summary>
		/// Close the gaps in the buffer bindings which can occur if you unset buffers.
		/// </summary>
		/// <remarks>
		/// If you don't mind gaps in the bindings, then you don't need to call this method. However, if
		/// you unset a binding but there are still bindings beyond that point, you should call this method
		/// if you want to make it possible to add other buffers and fill the gap.
		/// If you didn't do this, then adding new buffers would still succeed but they would not get used
		/// because the vertex declaration other buffers contained references to still uses the original 
		/// buffer index.
		/// Before you call this method, you must adjust the vertex declaration yourself.
		/// </remarks>
		public unsafe void CloseGapsInBindings()
		{
			// Only the native bindings change here; the cached binding wrapper keeps its slot
			// entries as they were.
			VertexDataInterop.closeGapsInBindings( nativeHandle );
		}

		/// <summary>
		/// Remove buffers which are not referenced by the VertexDeclaration.
		/// </summary>
		/// <remarks>
		/// Sometimes buffers are referenced in bindings which are no longer referenced from
		/// the vertex declaration; this can happen because it's quicker to rebind an existing
		/// vertex buffer to an alternative source than set it unbound then have to create
		/// and bind a new buffer. This method removes those bindings which are not needed.
		/// Note that if you've removed elements from the vertex declaration, this can make
		/// some buffer bindings unnecessary as well.
		/// Note that this has a cost because it has to scan the vertex declaration for
		/// references.
		/// </remarks>
		public unsafe void RemoveUnusedBuffers()
		{
			VertexDataInterop.removeUnusedBuffers( nativeHandle );
			// The native call may drop bindings that the cached wrapper still lists, so the
			// wrapper is released and rebuilt on the next access.
			if( vertexBufferBinding != null )
			{
				vertexBufferBinding.Release();
				vertexBufferBinding = null;
			}
		}

		internal unsafe void FillGeometryLists( List<Vec3> positions, List<Vec3> normals, List<Vec2> texCoords0 )
		{
			// Reading starts at the beginning of each buffer, so a non-zero VertexStart is
			// reported as fatal.
			if( VertexStart != 0 )
				Log.Fatal( "VertexData.GetSomeGeometry: VertexStart != 0 is not supported." );

			//positions
			if( positions != null )
			{
				// Finds the first element with the position semantic, whatever its index, and
				// throws if the declaration has none.
				int positionElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Position );
				if( positionElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.", VertexElementSemantic.Position ) );
				var element = this.VertexDeclaration.Elements[ positionElementIndex ];
				var vertexBuffer = this.VertexBufferBinding.GetBuffer( element.Source );

				vertexBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					IntPtr vertices = vertexBuffer.GetUnmanagedLockPointer();

					byte* pBaseData = (byte*)vertices.ToPointer();
					// Each attribute is read by striding: start at the element's offset and step
					// by the buffer's vertex size. For example, with 32-byte vertices and a normal
					// at offset 12, the normal of vertex 2 is read at byte 76.
					pBaseData = pBaseData + element.Offset;

					// The loop count is the buffer's own vertex count rather than VertexCount.
					int vertexCount = vertexBuffer.VertexCount;
					int vertexSize = vertexBuffer.VertexSizeInBytes;

					for( int n = 0; n < vertexCount; n++ )
					{
						positions.Add( *(Vec3*)pBaseData );
						pBaseData += vertexSize;
					}
				}
				// The buffer is unlocked once its channel is read. Each channel locks its own
				// buffer, found through its element's source, so channels stored on different
				// sources are read the same way.
				vertexBuffer.Unlock();
			}

			//normals
			if( normals != null )
			{
				int normalElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Normal );
				if( normalElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.", VertexElementSemantic.Normal ) );
				var element = this.VertexDeclaration.Elements[ normalElementIndex ];
				var vertexBuffer = this.VertexBufferBinding.GetBuffer( element.Source );

				vertexBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					IntPtr vertices = vertexBuffer.GetUnmanagedLockPointer();

					byte* pBaseData = (byte*)vertices.ToPointer();
					pBaseData = pBaseData + element.Offset;

					int vertexCount = vertexBuffer.VertexCount;
					int vertexSize = vertexBuffer.VertexSizeInBytes;

					for( int n = 0; n < vertexCount; n++ )
					{
						normals.Add( *(Vec3*)pBaseData );
						pBaseData += vertexSize;
					}
				}
				vertexBuffer.Unlock();
			}

			//texCoords0
			if( texCoords0 != null )
			{
				// Texture coordinates must be index 0 of their semantic, while positions and
				// normals match on the semantic alone.
				int texCoord0ElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.TextureCoordinates, 0 );
				if( texCoord0ElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.", VertexElementSemantic.TextureCoordinates ) );
				var element = this.VertexDeclaration.Elements[ texCoord0ElementIndex ];
				var vertexBuffer = this.VertexBufferBinding.GetBuffer( element.Source );

				vertexBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					IntPtr vertices = vertexBuffer.GetUnmanagedLockPointer();

					byte* pBaseData = (byte*)vertices.ToPointer();
					pBaseData = pBaseData + element.Offset;

					int vertexCount = vertexBuffer.VertexCount;
					int vertexSize = vertexBuffer.VertexSizeInBytes;

					for( int n = 0; n < vertexCount; n++ )
					{
						texCoords0.Add( *(Vec2*)pBaseData );
						pBaseData += vertexSize;
					}
				}
				vertexBuffer.Unlock();
			}
		}

		/// <summary>
		/// Does the same reads as FillGeometryLists but writes into preallocated arrays starting at
		/// startIndex, so several VertexData objects can fill one array in turn. Each array must
		/// hold startIndex plus the buffer's vertex count; for example, startIndex 100 and 50
		/// vertices write slots 100 to 149.
		/// </summary>
		internal unsafe void FillGeometryArrays( Vec3[] positions, Vec3[] normals, Vec2[] texCoords0, int startIndex )
		{
			if( VertexStart != 0 )
				Log.Fatal( "VertexData.GetSomeGeometry: VertexStart != 0 is not supported." );

			//positions
			if( positions != null )
			{
				int positionElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Position );
				if( positionElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.", VertexElementSemantic.Position ) );
				var element = this.VertexDeclaration.Elements[ positionElementIndex ];
				var vertexBuffer = this.VertexBufferBinding.GetBuffer( element.Source );

				vertexBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					IntPtr vertices = vertexBuffer.GetUnmanagedLockPointer();

					byte* pBaseData = (byte*)vertices.ToPointer();
					pBaseData = pBaseData + element.Offset;

					int vertexCount = vertexBuffer.VertexCount;
					int vertexSize = vertexBuffer.VertexSizeInBytes;

					// Each channel restarts at startIndex, so all channels of one vertex land at
					// the same array index.
					int dstIndex = startIndex;

					for( int n = 0; n < vertexCount; n++ )
					{
						positions[ dstIndex ] = *(Vec3*)pBaseData;
						dstIndex++;
						pBaseData += vertexSize;
					}
				}
				vertexBuffer.Unlock();
			}

			//normals
			if( normals != null )
			{
				int normalElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.Normal );
				if( normalElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.", VertexElementSemantic.Normal ) );
				var element = this.VertexDeclaration.Elements[ normalElementIndex ];
				var vertexBuffer = this.VertexBufferBinding.GetBuffer( element.Source );

				vertexBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					IntPtr vertices = vertexBuffer.GetUnmanagedLockPointer();

					byte* pBaseData = (byte*)vertices.ToPointer();
					pBaseData = pBaseData + element.Offset;

					int vertexCount = vertexBuffer.VertexCount;
					int vertexSize = vertexBuffer.VertexSizeInBytes;

					int dstIndex = startIndex;

					for( int n = 0; n < vertexCount; n++ )
					{
						normals[ dstIndex ] = *(Vec3*)pBaseData;
						dstIndex++;
						pBaseData += vertexSize;
					}
				}
				vertexBuffer.Unlock();
			}

			//texCoords0
			if( texCoords0 != null )
			{
				int texCoord0ElementIndex = this.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.TextureCoordinates, 0 );
				if( texCoord0ElementIndex == -1 )
					throw new Exception( string.Format( "Element with semantic {0} are not exists.", VertexElementSemantic.TextureCoordinates ) );
				var element = this.VertexDeclaration.Elements[ texCoord0ElementIndex ];
				var vertexBuffer = this.VertexBufferBinding.GetBuffer( element.Source );

				vertexBuffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
				{
					IntPtr vertices = vertexBuffer.GetUnmanagedLockPointer();

					byte* pBaseData = (byte*)vertices.ToPointer();
					pBaseData = pBaseData + element.Offset;

					int vertexCount = vertexBuffer.VertexCount;
					int vertexSize = vertexBuffer.VertexSizeInBytes;

					int dstIndex = startIndex;

					for( int n = 0; n < vertexCount; n++ )
					{
						texCoords0[ dstIndex ] = *(Vec2*)pBaseData;
						dstIndex++;
						pBaseData += vertexSize;
					}
				}
				vertexBuffer.Unlock();
			}
		}

		public unsafe void _ReorganizeBuffers( bool hasSkeletalAnimation, bool hasVertexAnimation )
		{
			// The native reorganisation can change both layout and buffers, so both cached
			// wrappers are dropped and rebuilt from the native handle on the next access.
			VertexDataInterop._reorganizeBuffers( nativeHandle, hasSkeletalAnimation, hasVertexAnimation );
			vertexDeclaration = null;
			if( vertexBufferBinding != null )
			{
				vertexBufferBinding.Release();
				vertexBufferBinding = null;
			}
		}

	}
}
