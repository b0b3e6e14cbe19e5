/*
 * Wraps one native sub mesh of a Mesh. It gives lazy managed views of the part's vertex, index and
 * level-of-detail face data, copies its geometry into lists or arrays, and reads and writes its
 * bone weights. Its editable settings live only in the native sub mesh name: the unwrapped texture
 * coordinate index, the collision flag, user text pairs and, for part 0, the parent's data source
 * and custom data. The constructor decodes that name once while the parent's internalCreatingMesh
 * flag is raised, and every later setter re-encodes the whole name through NameCodeValues.
 * Wrappers fetched here are cached and disposed by Destroy.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing.Design;
using C = Engine.Renderer.RendererNative;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	/// <summary>
	/// A parent of vertex and index data for sub meshes.
	/// </summary>
	public sealed class SubMesh
	{
		/// <summary>
		/// Destroy clears this. NameCodeValues, NameDecodeValues and the shared-vertex geometry
		/// paths all read it, so they need a part that has not been destroyed.
		/// </summary>
		Mesh parent;
		/// <summary>
		/// This is the part's position in the parent mesh. It picks the native name slot and is
		/// written as the leading number of the encoded name.
		/// </summary>
		int indexInParent;

		internal unsafe RendererNative.SubMesh* nativePointer;

		VertexData vertexData;
		IndexData indexData;

		/// <summary>
		/// -1 means no unwrapped texture coordinate is set. Any other value survives decoding only
		/// if the vertex declaration has a texture coordinate element with that index.
		/// </summary>
		int unwrappedTexCoordIndex = -1;
		bool allowCollision = true;

		/// <summary>
		/// This is created on the first SetTextUserValue call. Until then, TextUserDictionary
		/// returns a shared empty dictionary.
		/// </summary>
		Dictionary<string, string> textUserDictionary;
		/// <summary>
		/// TextUserDictionary hands out this read-only view, so every change goes through the Set
		/// and Remove methods, which re-encode the name.
		/// </summary>
		ReadOnlyICollection<KeyValuePair<string, string>> textUserDictionaryWrapper;

		/// <summary>
		/// Lazy cache of LOD face wrappers, indexed by LOD level and sized to the native count on
		/// the first GetLodFaceList call.
		/// </summary>
		IndexData[] lodFaceLists;

		//

		internal unsafe SubMesh( RendererNative.SubMesh* subMesh, Mesh parent, int indexInParent )
		{
			nativePointer = subMesh;
			this.parent = parent;
			this.indexInParent = indexInParent;

			// With the flag raised, NameCodeValues returns at once. The SetTextUserValue calls
			// made during decoding therefore don't rewrite the name that is being parsed.
			parent.internalCreatingMesh = true;
			NameDecodeValues();
			parent.internalCreatingMesh = false;
		}

		internal unsafe void Destroy()
		{
			// A second call finds nativePointer null and only suppresses finalization.
			if( nativePointer != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// Cached wrappers are disposed before the references are dropped. The native sub
				// mesh itself is not deleted here.
				DestroyLODFaceLists();

				if( vertexData != null )
				{
					vertexData.Dispose();
					vertexData = null;
				}

				if( indexData != null )
				{
					indexData.Dispose();
					indexData = null;
				}

				parent = null;
				nativePointer = null;
			}

			GC.SuppressFinalize( this );
		}

		internal void DestroyLODFaceLists()
		{
			if( lodFaceLists != null )
			{
				foreach( var item in lodFaceLists )
				{
					if( item != null )
						item.Dispose();
				}
				lodFaceLists = null;
			}
		}

		[LocalizedCategory( "General", "Mesh" )]
		[Editor( typeof( EditorMaterialUITypeEditor ), typeof( UITypeEditor ) )]
		[LocalizedDisplayName( "MaterialName", "Mesh" )]
		public unsafe String MaterialName
		{
			get
			{
				// The native getter returns an allocated string, which ToStringAndDelete converts
				// and frees.
				return RendererNative._StringUtils.ToStringAndDelete( RendererNative.SubMesh.getMaterialName( nativePointer ) );
			}
			set
			{
				RendererNative.SubMesh.setMaterialName( nativePointer, value );
			}
		}

		public override string ToString()
		{
			// The face count assumes triangle lists, so 36 indices give 12 faces; a missing buffer
			// counts as zero.
			var numVertices = VertexData != null ? VertexData.VertexCount : 0;
			var numFaces = IndexData != null ? IndexData.IndexCount : 0;

			var template = ToolsLocalization.Translate( "Mesh", "SubMesh: {0} vertices, {1} faces" );
			return string.Format( template, numVertices.ToString(), ( numFaces / 3 ).ToString() );
		}

		[Browsable( false )]
		public unsafe VertexData VertexData
		{
			get
			{
				// The wrapper is created on the first read and then cached. If the native pointer
				// is null, the getter returns null and tries again on the next read.
				if( vertexData == null )
				{
					RendererNative.VertexData* p = RendererNative.SubMesh.getVertexData( nativePointer );
					if( p != null )
						vertexData = new VertexData( p, false );
				}
				return vertexData;
			}
			set
			{
				// Reading the property first forces the lazy wrapper to exist, so the wrapper for
				// the current native data is disposed before the new value replaces it.
				if( VertexData != null )
				{
					vertexData.Dispose();
					vertexData = null;
				}

				vertexData = value;
				// The new data is marked as not owned by the mesh before its native pointer is
				// handed to the sub mesh.
				vertexData.ownerIsMesh = false;
				RendererNative.SubMesh.setVertexData( nativePointer, vertexData.nativePointer );
			}
		}

		[Browsable( false )]
		public unsafe IndexData IndexData
		{
			get
			{
				if( indexData == null )
				{
					RendererNative.IndexData* p = RendererNative.SubMesh.getIndexData( nativePointer );
					if( p != null )
						indexData = new IndexData( p, false );
				}
				return indexData;
			}
			set
			{
				// This follows the same dispose-then-replace order as the VertexData setter.
				if( IndexData != null )
				{
					indexData.Dispose();
					indexData = null;
				}

				indexData = value;
				indexData.ownerIsMesh = false;
				RendererNative.SubMesh.setIndexData( nativePointer, indexData.nativePointer );
			}
		}

		[Browsable( false )]
		public unsafe bool UseSharedVertices
		{
			get { return RendererNative.SubMesh.getUseSharedVertices( nativePointer ); }
			set { RendererNative.SubMesh.setUseSharedVertices( nativePointer, value ); }
		}

		[Browsable( false )]
		public Mesh Parent
		{
			get { return parent; }
		}

		[Browsable( false )]
		public int ParentIndex
		{
			get { return indexInParent; }
		}

		public void GetSomeGeometry(
			ref List<Vec3> positions,
			ref List<Vec3> normals,
			ref List<Vec2> texCoords0,
			ref List<int> indices )
		{
			// A shared-vertex part reads its vertices from the parent mesh, while indices always
			// come from this part's own index data.
			if( UseSharedVertices )
				parent.SharedVertexData.GetSomeGeometry( ref positions, ref normals, ref texCoords0 );
			else
				VertexData.GetSomeGeometry( ref positions, ref normals, ref texCoords0 );
			IndexData.GetIndices( ref indices );
		}

		public void GetSomeGeometry(
			ref List<Vec3> positions,
			ref List<Vec3> normals,
			ref List<int> indices )
		{
			if( UseSharedVertices )
				parent.SharedVertexData.GetSomeGeometry( ref positions, ref normals );
			else
				VertexData.GetSomeGeometry( ref positions, ref normals );
			IndexData.GetIndices( ref indices );
		}

		public void GetSomeGeometry(
			ref List<Vec3> positions,
			ref List<int> indices )
		{
			if( UseSharedVertices )
				parent.SharedVertexData.GetSomeGeometry( ref positions );
			else
				VertexData.GetSomeGeometry( ref positions );
			IndexData.GetIndices( ref indices );
		}

		public void GetSomeGeometry(
			out Vec3[] positions,
			out Vec3[] normals,
			out Vec2[] texCoords0,
			out int[] indices )
		{
			// The arrays are sized from the chosen vertex data's count. With UseSharedVertices
			// set, positions cover the whole shared buffer and the indices point into it.
			var vertexData = UseSharedVertices ? parent.SharedVertexData : VertexData;

			positions = new Vec3[ vertexData.VertexCount ];
			normals = new Vec3[ vertexData.VertexCount ];
			texCoords0 = new Vec2[ vertexData.VertexCount ];
			indices = new int[ IndexData.IndexCount ];

			vertexData.GetSomeGeometry( positions, normals, texCoords0, 0 );
			IndexData.GetIndices( indices, 0, 0 );
		}

		public void GetSomeGeometry(
			out Vec3[] positions,
			out Vec3[] normals,
			out int[] indices )
		{
			VertexData vertexData = UseSharedVertices ? parent.SharedVertexData : VertexData;

			positions = new Vec3[ vertexData.VertexCount ];
			normals = new Vec3[ vertexData.VertexCount ];
			indices = new int[ IndexData.IndexCount ];

			vertexData.GetSomeGeometry( positions, normals, null, 0 );

			IndexData.GetIndices( indices, 0, 0 );
		}

		public void GetSomeGeometry(
			out Vec3[] positions,
			out int[] indices )
		{
			VertexData vertexData = UseSharedVertices ? parent.SharedVertexData : VertexData;

			positions = new Vec3[ vertexData.VertexCount ];
			indices = new int[ IndexData.IndexCount ];

			vertexData.GetSomeGeometry( positions, null, null, 0 );
			IndexData.GetIndices( indices, 0, 0 );
		}

		[Browsable( false )]
		public int UnwrappedTexCoordIndex
		{
			get { return unwrappedTexCoordIndex; }
			set
			{
				// An unchanged value returns early, so the native name is only rewritten on a real
				// change.
				if( unwrappedTexCoordIndex == value )
					return;
				unwrappedTexCoordIndex = value;

				NameCodeValues();
			}
		}

		[LocalizedDisplayName( "AllowCollision", "Mesh" )]
		[DefaultValue( true )]
		[LocalizedCategory( "General", "Mesh" )]
		public bool AllowCollision
		{
			get { return allowCollision; }
			set
			{
				if( allowCollision == value )
					return;
				allowCollision = value;

				// Every change rewrites the whole native name, because all settings share that one
				// string.
				NameCodeValues();
			}
		}

		//

		unsafe void NameDecodeValues()
		{
			string name = "";
			// A missing native name is treated as empty, so no tag matches and every setting keeps
			// its default.
			name = RendererNative._StringUtils.ToStringAndDelete( RendererNative.Mesh.getSubMeshName( Parent.nativePointer, indexInParent ) );
			if( name == null )
				name = "";

			//UNWRAPPED_TEXCOORD
			{
				string searchTag = "UNWRAPPED_TEXCOORD";
				int tagPos = name.IndexOf( searchTag );
				if( tagPos != -1 )
				{
					// The value runs from the end of the tag to the next underscore, so
					// "0_UNWRAPPED_TEXCOORD2_" gives 2. If no underscore follows, the default
					// stays. Text that is not a number throws inside the try, and the swallowed
					// exception keeps -1.
					tagPos += searchTag.Length;
					try
					{
						int nextLength = name.IndexOf( "_", tagPos );
						if( nextLength != -1 )
							unwrappedTexCoordIndex = int.Parse( name.Substring( tagPos, nextLength - tagPos ) );
					}
					catch { }
				}
			}

			//DISABLE_COLLISION
			{
				// This is a plain substring test: the tag's presence alone turns collision off.
				if( name.Contains( "DISABLE_COLLISION" ) )
					allowCollision = false;
			}

			//TEXT_USER_DICTIONARY
			{
				string searchTag = "TEXT_USER_DICTIONARY";
				int tagPos = name.IndexOf( searchTag );
				if( tagPos != -1 )
				{
					tagPos += searchTag.Length;
					try 
					{
						// Base64 text never contains an underscore, so the next underscore ends
						// the encoded block.
						int nextLength = name.IndexOf( "_", tagPos );
						if( nextLength != -1 )
						{
							var text = name.Substring( tagPos, nextLength - tagPos );

							var bytes = Convert.FromBase64String( text );
							List<string> strings = new List<string>();
							int start = 0;
							// The decoded bytes are split at each zero byte into UTF-8 strings.
							// Bytes after the last zero are dropped.
							for( int n = 0; n < bytes.Length; n++ )
							{
								if( bytes[ n ] == 0 )
								{
									string s = Encoding.UTF8.GetString( bytes, start, n - start );
									strings.Add( s );
									start = n + 1;
								}
							}

							// The strings alternate key and value. With an odd count, reading the
							// last key's value throws, and the catch swallows it after the earlier
							// pairs are stored.
							for( int nPos = 0; nPos < strings.Count; nPos += 2 )
								SetTextUserValue( strings[ nPos ], strings[ nPos + 1 ] );
						}
					}
					catch { }
				}
			}


			//Decode values from the first submesh

			if( indexInParent == 0 )
			{

				//MESH_DATA_SOURCE
				{
					// The data source and custom data belong to the whole mesh, so they are read
					// only from the first part's name.
					string searchTag = "MESH_DATA_SOURCE";
					int tagPos = name.IndexOf( searchTag );
					if( tagPos != -1 )
					{
						tagPos += searchTag.Length;
						try
						{
							int nextLength = name.IndexOf( "_", tagPos );
							if( nextLength != -1 )
							{
								var text = name.Substring( tagPos, nextLength - tagPos );
								var bytes = Convert.FromBase64String( text );
								// The data source is a single base64-encoded UTF-8 string with no
								// zero separators.
								parent.DataSource = Encoding.UTF8.GetString( bytes );
							}
						}
						catch { }
					}
				}

				//CUSTOM_MESH_DATA
				{
					string searchTag = "CUSTOM_MESH_DATA";
					int tagPos = name.IndexOf( searchTag );
					if( tagPos != -1 )
					{
						tagPos += searchTag.Length;
						try
						{
							int nextLength = name.IndexOf( "_", tagPos );
							if( nextLength != -1 )
							{
								var text = name.Substring( tagPos, nextLength - tagPos );

								var bytes = Convert.FromBase64String( text );
								List<string> strings = new List<string>();
								int start = 0;
								for( int n = 0; n < bytes.Length; n++ )
								{
									if( bytes[ n ] == 0 )
									{
										string s = Encoding.UTF8.GetString( bytes, start, n - start );
										strings.Add( s );
										start = n + 1;
									}
								}

								// This block uses the same zero-separated key and value layout as
								// the user text block, but stores each pair on the parent mesh.
								for( int nPos = 0; nPos < strings.Count; nPos += 2 )
									parent.SetCustomData( strings[ nPos ], strings[ nPos + 1 ] );
							}
						}
						catch { }
					}
				}
			}

			//
			// check values
			//

			if( unwrappedTexCoordIndex != -1 )
			{
				//check exists passed texture coordinates index

				VertexData vd = UseSharedVertices ? Parent.SharedVertexData : VertexData;
				// An index with no matching TextureCoordinates element in the vertex declaration
				// is reset to -1, so the setting survives only if the geometry actually has that
				// channel.
				if( vd.VertexDeclaration.FindElementBySemantic( VertexElementSemantic.TextureCoordinates, unwrappedTexCoordIndex ) == -1 )
					unwrappedTexCoordIndex = -1;
			}
		}

		internal unsafe void NameCodeValues()
		{
			// This is skipped while the constructor decodes, so parsing never overwrites the name
			// it is reading.
			if( parent.internalCreatingMesh )
				return;

			// The name is rebuilt from scratch: the index first, then each non-default setting
			// followed by an underscore. For example, part 1 with unwrapped index 2 and collision
			// off gives "1_UNWRAPPED_TEXCOORD2_DISABLE_COLLISION_".
			string name = string.Format( "{0}_", indexInParent );

			if( unwrappedTexCoordIndex != -1 )
				name += string.Format( "UNWRAPPED_TEXCOORD{0}_", unwrappedTexCoordIndex );

			if( !allowCollision )
				name += "DISABLE_COLLISION_";

			if( TextUserDictionary.Count != 0 )
			{
				//encode
				List<byte> bytes = new List<byte>( 1024 );
				// Each key and value is written as UTF-8 bytes followed by a zero byte, which is
				// the layout NameDecodeValues splits on. The whole block is then base64-encoded.
				foreach( var pair in TextUserDictionary )
				{
					byte[] keyBytes = Encoding.UTF8.GetBytes( pair.Key );
					byte[] valueBytes = Encoding.UTF8.GetBytes( pair.Value );
					bytes.AddRange( keyBytes );
					bytes.Add( 0 );//zero terminated string
					bytes.AddRange( valueBytes );
					bytes.Add( 0 );//zero terminated string
				}

				string text = Convert.ToBase64String( bytes.ToArray() );
				name += "TEXT_USER_DICTIONARY" + text + "_";
			}

			//encode values only for the first submesh

			if( indexInParent == 0 )
			{
				// Only part 0 carries mesh-wide data, matching the decode side.
				if( !string.IsNullOrEmpty( parent.DataSource ) )
				{
					//Data about mesh as a one string. used for editor
					byte[] bytes = Encoding.UTF8.GetBytes( parent.DataSource );
					string text = Convert.ToBase64String( bytes );
					name += "MESH_DATA_SOURCE" + text + "_";
				}

				if( parent.CustomData.Count != 0 )
				{
					//encode
					List<byte> bytes = new List<byte>( 1024 );
					foreach( var pair in parent.CustomData )
					{
						byte[] keyBytes = Encoding.UTF8.GetBytes( pair.Key );
						byte[] valueBytes = Encoding.UTF8.GetBytes( pair.Value );
						bytes.AddRange( keyBytes );
						bytes.Add( 0 );
						bytes.AddRange( valueBytes );
						bytes.Add( 0 );
					}

					string text = Convert.ToBase64String( bytes.ToArray() );
					name += "CUSTOM_MESH_DATA" + text + "_";
				}
			}


			// The rebuilt string replaces the native name at this part's index.
			RendererNative.Mesh.nameSubMesh( Parent.nativePointer, name, indexInParent );
		}

		//bone assignments

		public unsafe void AddBoneAssignment( int vertexIndex, int boneIndex, float weight )
		{
			RendererNative.SubMesh.addBoneAssignment( nativePointer, vertexIndex, boneIndex, weight );
		}

		public unsafe Mesh.BoneAssignmentItem[][] GetBoneAssignments()
		{
			IntPtr assignmentListPtr;
			int listCount;
			// The native call returns a pointer to listCount consecutive records, one per vertex,
			// each holding a count and up to four bone index and weight pairs.
			RendererNative.SubMesh.getBoneAssignments( nativePointer, out assignmentListPtr, out listCount );

			Mesh.BoneAssignmentItem[][] result = new Mesh.BoneAssignmentItem[ listCount ][];
			Mesh.BoneAssignment* list = (Mesh.BoneAssignment*)(void*)assignmentListPtr;
			for( int n = 0; n < listCount; n++ )
			{
				// Each record becomes an array of count items tagged with the record index n. A
				// count outside 1 to 4 leaves the array's slots unset.
				Mesh.BoneAssignmentItem[] items = new Mesh.BoneAssignmentItem[ list->count ];
				switch( list->count )
				{
				case 1:
					items[ 0 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex0, list->weight0 );
					break;
				case 2:
					items[ 0 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex0, list->weight0 );
					items[ 1 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex1, list->weight1 );
					break;
				case 3:
					items[ 0 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex0, list->weight0 );
					items[ 1 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex1, list->weight1 );
					items[ 2 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex2, list->weight2 );
					break;
				case 4:
					items[ 0 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex0, list->weight0 );
					items[ 1 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex1, list->weight1 );
					items[ 2 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex2, list->weight2 );
					items[ 3 ] = new Mesh.BoneAssignmentItem( n, list->boneIndex3, list->weight3 );
					break;
				}
				result[ n ] = items;

				// The pointer increment steps forward by one whole BoneAssignment record.
				list++;
			}

			// The native buffer is freed after copying, so the returned arrays don't depend on it.
			NativeUtils.Free( assignmentListPtr );
			return result;
		}

		public unsafe void ClearBoneAssignments()
		{
			RendererNative.SubMesh.clearBoneAssignments( nativePointer );
		}

		//text user as a dictonary

		static Dictionary<string, string> textUserNull = new Dictionary<string, string>();

		[LocalizedDisplayName( "TextUserDictionary", "Mesh" )]
		[LocalizedCategory( "General", "Mesh" )]
		[Editor( "Engine.Renderer.Editor.SubMeshTextUserDictionaryCollectionEditor, Renderer.Editor", typeof( UITypeEditor ) )]
		[TypeConverter( "Engine.Renderer.Editor.SubMeshTextUserDictionaryTypeConverter, Renderer.Editor" )]
		public ICollection<KeyValuePair<string, string>> TextUserDictionary
		{
			get
			{
				if( textUserDictionary != null )
					return textUserDictionaryWrapper;
				// Before any value is set, this returns a shared static empty dictionary.
				return textUserNull;
			}
		}

		public string GetTextUserValue( string key )
		{
			string result;
			if( textUserDictionary != null && textUserDictionary.TryGetValue( key, out result ) )
				return result;
			return null;
		}

		public bool GetTextUserValue( string key, out string value )
		{
			value = GetTextUserValue( key );
			return ( value != null );
		}

		public void SetTextUserValue( string key, string value )
		{
			// A null or empty key is logged and ignored, and a null value is stored as an empty
			// string.
			if( string.IsNullOrEmpty( key ) )
			{
				Log.Warning( "SubMesh: SetTextUserValue: Key is null or empty." );
				return;
			}
			if( value == null )
				value = "";

			if( textUserDictionary == null )
			{
				textUserDictionary = new Dictionary<string, string>();
				textUserDictionaryWrapper = new ReadOnlyICollection<KeyValuePair<string, string>>( textUserDictionary );
			}

			// An existing key is overwritten, and every set re-encodes the native name.
			textUserDictionary[ key ] = value;
			NameCodeValues();
		}

		public void RemoveTextUserValue( string key )
		{
			if( textUserDictionary != null )
			{
				// Removing re-encodes the name even when the key was absent. If the dictionary was
				// never created, nothing happens.
				textUserDictionary.Remove( key );
				NameCodeValues();
			}
		}

		public void RemoveAllTextUserValues()
		{
			if( textUserDictionary != null )
			{
				textUserDictionary.Clear();
				NameCodeValues();
			}
		}

		//

		public unsafe int GetLodFaceCount()
		{
			return RendererNative.SubMesh.getLodFaceList_size( nativePointer );
		}

		public unsafe IndexData GetLodFaceList( int lodIndex )
		{
			int count = RendererNative.SubMesh.getLodFaceList_size( nativePointer );
			// The method returns null when the part has no LOD lists or the index is out of range.
			if( count == 0 )
				return null;
			if( lodIndex < 0 || lodIndex >= count )
				return null;

			if( lodFaceLists == null )
				lodFaceLists = new IndexData[ count ];

			// Wrappers are created on demand and kept until DestroyLODFaceLists disposes them.
			if( lodFaceLists[ lodIndex ] == null )
			{
				RendererNative.IndexData* p = RendererNative.SubMesh.getLodFaceList_item( nativePointer, lodIndex );
				if( p != null )
					lodFaceLists[ lodIndex ] = new IndexData( p, false );
			}
			return lodFaceLists[ lodIndex ];
		}
	}
}
