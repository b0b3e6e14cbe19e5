/*
 * Wraps one native submesh of a parent Mesh. Submesh metadata is kept encoded inside the native
 * submesh name: an unwrapped texcoord index, a collision flag, a text user dictionary and, on
 * submesh 0, the parent mesh's data source. Init decodes the name once at construction, and every
 * setter that changes this metadata calls UpdateNativeName to rebuild and write the whole name.
 * Vertex and index wrappers are created lazily from native pointers. The geometry helpers read
 * from either the parent's shared vertex data or the submesh's own data, depending on
 * UseSharedVertices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using Interop;
using OgreInterop;
using OgreInterop2;

namespace Engine.Renderer
{
    /// <summary>
    /// Class represents a discrete mesh, which forms part of a Model.
    /// </summary>
    public sealed unsafe class SubMesh
    {
        /// <summary>
        /// Cleared by ReleaseNative, after which Parent returns null.
        /// </summary>
        Mesh parentMesh;
        int subMeshIndex;
        internal SubMeshInterop* nativeHandle;

        VertexData vertexData;
        IndexData indexData;
        /// <summary>
        /// Static and shared by every instance; returned by TextUserDictionary while no value has
        /// been set.
        /// </summary>
        static Dictionary<string, string> textUserDictionaryEmpty = new Dictionary<string, string>();
        /// <summary>
        /// -1 means no unwrapped texcoord set; Init also resets it to -1 when the declared index
        /// has no matching vertex element.
        /// </summary>
        int unwrappedTexCoordIndex = -1;
        bool allowCollision = true;
        /// <summary>
        /// Created on the first SetTextUserValue together with its read-only wrapper, so both are
        /// null or both set.
        /// </summary>
        Dictionary<string, string> textUserDictionary;
        ReadOnlyICollection<KeyValuePair<string, string>> textUserDictionaryReadOnly;

        /// <summary>
        /// Constructor for the class; used internally.
        /// </summary>
        /// <param name="nativeHandle">A pointer to an internal mesh that defines this submesh.</param>
        /// <param name="parent">A mesh, the parent of the given submesh.</param>
        /// <param name="parentIndex">The submesh's index within the parent mesh.</param>
        internal SubMesh( SubMeshInterop* nativeHandle, Mesh parent, int parentIndex )
        {
            this.nativeHandle = nativeHandle;
            this.parentMesh = parent;
            this.subMeshIndex = parentIndex;

            // Init reads the native name through Parent and subMeshIndex, so both must be assigned
            // before it runs.
            Init();
        }

        internal void ReleaseNative()
        {
            // Disposes only wrappers the getters actually created; the handle is then cleared so a
            // second call does nothing.
            if( nativeHandle != null )
            {
                if( RendererWorld.Instance == null )
                    Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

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

                parentMesh = null;
                nativeHandle = null;
            }
            GC.SuppressFinalize( this );
        }

        [LocalizedCategory( "General", "Mesh" )]
        [LocalizedDisplayName( "MaterialName", "Mesh" )]
        [Editor( typeof( EditorMaterialUITypeEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
        public string MaterialName
        {
            // Read from native on every access, with nothing cached.
            get { return NativeBridge.ReadOutString( SubMeshInterop.getMaterialName( nativeHandle ) ); }
            set
            {
                SubMeshInterop.setMaterialName( nativeHandle, value );
            }
        }

        public override string ToString()
        {
            int vertexCount = this.VertexData != null ? this.VertexData.VertexCount : 0;
            int indexCount = this.IndexData != null ? this.IndexData.IndexCount : 0;
            string template = ToolsLocalization.Translate( "Mesh", "SubMesh: {0} vertices, {1} faces" );
            // The face count is indices divided by 3 with integer division, so 10 indices report 3
            // faces. Counts come from this submesh's own VertexData, not from shared data.
            return string.Format( template, vertexCount.ToString(), ( indexCount / 3 ).ToString() );
        }

        /// <summary>
        /// Retrieves a pointer to the vertex data used by this submesh, if this submesh
        /// does not used shared vertices. 
        /// </summary>
        [Browsable( false )]
        public VertexData VertexData
        {
            get
            {
                // The wrapper is built on first access and reused afterwards; it stays null if
                // native reports no vertex data.
                if( vertexData == null )
                {
                    var ptr = (VertexDataInterop*)SubMeshInterop.getVertexData( nativeHandle );
                    if( ptr != null )
                        vertexData = new VertexData( ptr, false );
                }
                return vertexData;
            }
            set
            {
                // Reading through the getter may create a wrapper just to dispose it. The new
                // value has its ownsHandle cleared before its native handle is attached, so it
                // must not be null.
                if( VertexData != null )
                {
                    vertexData.Dispose();
                    vertexData = null;
                }
                vertexData = value;
                vertexData.ownsHandle = false;
                SubMeshInterop.setVertexData( nativeHandle, vertexData.nativeHandle );
            }
        }

        /// <summary>
        /// Retrieves a pointer to the IndexData required for rendering the submesh. 
        /// </summary>
        [Browsable( false )]
        public IndexData IndexData
        {
            get
            {
                if( indexData == null )
                {
                    var ptr = (IndexDataInterop*)SubMeshInterop.getIndexData( nativeHandle );
                    if( ptr != null )
                        indexData = new IndexData( ptr, false );
                }
                return indexData;
            }
            set
            {
                // Same replacement pattern as VertexData: the old wrapper is disposed and the new
                // one, which must not be null, is marked as not owning its native data.
                if( IndexData != null )
                {
                    indexData.Dispose();
                    indexData = null;
                }
                indexData = value;
                indexData.OwnsNative = false;
                SubMeshInterop.setIndexData( nativeHandle, indexData.NativePtr );
            }
        }

        [Browsable( false )]
        public bool UseSharedVertices
        {
            get { return SubMeshInterop.getUseSharedVertices( nativeHandle ); }
            set { SubMeshInterop.setUseSharedVertices( nativeHandle, value ); }
        }

        [Browsable( false )]
        public Mesh Parent
        {
            get { return parentMesh; }
        }

        [Browsable( false )]
        public int ParentIndex
        {
            get { return subMeshIndex; }
        }

        public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals, ref List<Vec2> texCoords0, ref List<int> indices )
        {
            // Vertices come from the parent's shared data or this submesh's own data, but indices
            // always come from this submesh's IndexData.
            if( UseSharedVertices )
                parentMesh.SharedVertexData.GetSomeGeometry( ref positions, ref normals, ref texCoords0 );
            else
                this.VertexData.GetSomeGeometry( ref positions, ref normals, ref texCoords0 );
            this.IndexData.GetIndices( ref indices );
        }

        public void GetSomeGeometry( ref List<Vec3> positions, ref List<Vec3> normals, ref List<int> indices )
        {
            if( UseSharedVertices )
                parentMesh.SharedVertexData.GetSomeGeometry( ref positions, ref normals );
            else
                this.VertexData.GetSomeGeometry( ref positions, ref normals );
            this.IndexData.GetIndices( ref indices );
        }

        public void GetSomeGeometry( ref List<Vec3> positions, ref List<int> indices )
        {
            if( UseSharedVertices )
                parentMesh.SharedVertexData.GetSomeGeometry( ref positions );
            else
                this.VertexData.GetSomeGeometry( ref positions );
            this.IndexData.GetIndices( ref indices );
        }

        public void GetSomeGeometry( out Vec3[] positions, out Vec3[] normals, out Vec2[] texCoords0, out int[] indices )
        {
            // Arrays are sized from the chosen vertex data's VertexCount and the IndexCount, then
            // filled from offset 0.
            VertexData vData = UseSharedVertices ? parentMesh.SharedVertexData : this.VertexData;
            positions = new Vec3[ vData.VertexCount ];
            normals = new Vec3[ vData.VertexCount ];
            texCoords0 = new Vec2[ vData.VertexCount ];

            indices = new int[ this.IndexData.IndexCount ];

            vData.FillGeometryArrays( positions, normals, texCoords0, 0 );

            this.IndexData.FillIndices( indices, 0, 0 );
        }

        public void GetSomeGeometry( out Vec3[] positions, out Vec3[] normals, out int[] indices )
        {
            VertexData vData = UseSharedVertices ? parentMesh.SharedVertexData : this.VertexData;
            positions = new Vec3[ vData.VertexCount ];
            normals = new Vec3[ vData.VertexCount ];

            indices = new int[ this.IndexData.IndexCount ];

            // Passing null for texture coordinates makes FillGeometryArrays skip that channel; the
            // positions-only overload below also passes null for normals.
            vData.FillGeometryArrays( positions, normals, null, 0 );

            this.IndexData.FillIndices( indices, 0, 0 );
        }

        public void GetSomeGeometry( out Vec3[] positions, out int[] indices )
        {
            VertexData vData = UseSharedVertices ? parentMesh.SharedVertexData : this.VertexData;
            positions = new Vec3[ vData.VertexCount ];

            indices = new int[ this.IndexData.IndexCount ];

            vData.FillGeometryArrays( positions, null, null, 0 );

            this.IndexData.FillIndices( indices, 0, 0 );
        }

        [Browsable( false )]
        public int UnwrappedTexCoordIndex
        {
            get { return unwrappedTexCoordIndex; }
            set
            {
                if( unwrappedTexCoordIndex == value )
                    return;
                unwrappedTexCoordIndex = value;
                UpdateNativeName();
            }
        }

        [LocalizedCategory( "General", "Mesh" )]
        [LocalizedDisplayName( "AllowCollision", "Mesh" )]
        [DefaultValue( true )]
        public bool AllowCollision
        {
            get { return allowCollision; }
            set
            {
                if( allowCollision == value )
                    return;
                allowCollision = value;
                UpdateNativeName();
            }
        }

        /// <summary>
        /// Each token is followed by its value and ends at the next underscore. For example, in
        /// "2_UNWRAPPED_TEXCOORD1_DISABLE_COLLISION_" the token starts at 2, the value starts at 20
        /// and the terminator is at 21, giving index 1. The search starts after the token because
        /// the token itself contains underscores.
        /// </summary>
        void Init()
        {
            string subMeshName = "";
            subMeshName = NativeBridge.ReadOutString( MeshPtrNative.getSubMeshName( Parent.NativeHandle, subMeshIndex ) );
            if( subMeshName == null )
                subMeshName = "";

            //unwrapped texcoord index
            {
                string item = "UNWRAPPED_TEXCOORD";
                int i = subMeshName.IndexOf( item );
                if( i != -1 )
                {
                    i += item.Length;
                    // A malformed number is swallowed, leaving the index at -1.
                    try
                    {
                        int endIndex = subMeshName.IndexOf( "_", i );
                        if( endIndex != -1 )
                            unwrappedTexCoordIndex = int.Parse( subMeshName.Substring( i, endIndex - i ) );
                    }
                    catch { }
                }
            }

            //allow collision
            if( subMeshName.Contains( "DISABLE_COLLISION" ) )
                allowCollision = false;

            //TEXT_USER_DICTIONARY
            {
                // The payload is base64, whose alphabet has no underscore, so the next underscore
                // safely ends it.
                string item = "TEXT_USER_DICTIONARY";
                int i = subMeshName.IndexOf( item );
                if( i != -1 )
                {
                    i += item.Length;
                    try
                    {
                        int endIndex = subMeshName.IndexOf( "_", i );
                        if( endIndex != -1 )
                        {
                            var base64Text = subMeshName.Substring( i, endIndex - i );
                            var base64Data = Convert.FromBase64String( base64Text );

                            List<string> items = new List<string>();

                            //split
                            {
                                // The bytes are split on zero bytes into UTF-8 strings, and
                                // anything after the last zero is dropped. For example, "a\0b\0"
                                // yields ["a","b"], which becomes key a with value b.
                                int stringBeginIndex = 0;
                                for( int c = 0; c < base64Data.Length; c++ )
                                {
                                    if( base64Data[ c ] == 0 )
                                    {
                                        var word = System.Text.Encoding.UTF8.GetString( base64Data, stringBeginIndex, c - stringBeginIndex );
                                        items.Add( word );

                                        //skip zero byte.
                                        stringBeginIndex = c + 1;
                                    }
                                }
                            }

                            // Items are taken as key/value pairs. With an odd count, items[n+1]
                            // throws on the last key; the catch swallows it after the earlier
                            // pairs are stored.
                            for( int n = 0; n < items.Count; n += 2 )
                            {
                                // Each SetTextUserValue rewrites the native name, while parsing
                                // continues from the local copy taken at the start.
                                SetTextUserValue( items[ n ], items[ n + 1 ] );
                            }
                        }
                    }
                    catch { }
                }
            }

            //data source
            {
                string item = "MESH_DATA_SOURCE";
                int i = subMeshName.IndexOf( item );
                if( i != -1 )
                {
                    i += item.Length;
                    try
                    {
                        int endIndex = subMeshName.IndexOf( "_", i );
                        if( endIndex != -1 )
                        {
                            var base64Text = subMeshName.Substring( i, endIndex - i );
                            var base64Data = Convert.FromBase64String( base64Text );

                            // Sets the data source on the parent mesh, not on this submesh.
                            // UpdateNativeName writes it back only for submesh 0.
                            parentMesh.DataSource = System.Text.Encoding.UTF8.GetString( base64Data );
                        }
                    }
                    catch { }
                }
            }

            // The parsed index is kept only if the vertex declaration has a texture coordinate
            // element with that index; otherwise it is reset to -1.
            if( unwrappedTexCoordIndex != -1 )
            {
                bool exists = false;
                var vd = UseSharedVertices ? Parent.SharedVertexData : this.VertexData;
                foreach( VertexElement element in vd.VertexDeclaration.Elements )
                {
                    if( element.Semantic == VertexElementSemantic.TextureCoordinates &&
                        element.Index == unwrappedTexCoordIndex )
                    {
                        exists = true;
                        break;
                    }
                }

                if( !exists )
                    unwrappedTexCoordIndex = -1;
            }
        }

        /// <summary>
        /// Rebuilds the full name in the same token order Init parses. For example, index 3 with
        /// texcoord 1 and collision disabled gives "3_UNWRAPPED_TEXCOORD1_DISABLE_COLLISION_".
        /// </summary>
        internal void UpdateNativeName()
        {
            string name = string.Format( "{0}_", subMeshIndex );

            //unwrapped texcoord index
            if( unwrappedTexCoordIndex != -1 )
                name += string.Format( "UNWRAPPED_TEXCOORD{0}_", unwrappedTexCoordIndex );

            //allow collision
            if( !allowCollision )
                name += "DISABLE_COLLISION_";

            if( TextUserDictionary.Count != 0 )
            {
                // Each key and value is written as UTF-8 followed by a zero byte, the layout that
                // Init splits on.
                List<byte> items = new List<byte>( 1024 );
                foreach( var pair in TextUserDictionary )
                {
                    var key = System.Text.Encoding.UTF8.GetBytes( pair.Key );
                    var value = System.Text.Encoding.UTF8.GetBytes( pair.Value );

                    items.AddRange( key );
                    items.Add( 0 );
                    items.AddRange( value );
                    items.Add( 0 );
                }

                var base64String = Convert.ToBase64String( items.ToArray() );

                name += "TEXT_USER_DICTIONARY" + base64String + "_";
            }

            // The mesh-wide data source is stored only on submesh 0.
            if( subMeshIndex == 0 )
            {
                //data source
                if( !string.IsNullOrEmpty( Parent.DataSource ) )
                {
                    var data = System.Text.Encoding.UTF8.GetBytes( Parent.DataSource );
                    var base64String = Convert.ToBase64String( data );

                    name += "MESH_DATA_SOURCE" + base64String + "_";
                }
            }

            //save
            MeshPtrNative.nameSubMesh( Parent.NativeHandle, name, subMeshIndex );
        }

        public void AddBoneAssignment( int vertexIndex, int boneIndex, float weight )
        {
            SubMeshInterop.addBoneAssignment( nativeHandle, vertexIndex, boneIndex, weight );
        }

        /// <summary>
        /// Native returns a buffer of count per-vertex records, each holding up to four bone/weight
        /// pairs. Record n becomes an array of items tagged with vertex index n. A record whose
        /// count is outside 1-4 leaves its array entries at default values.
        /// </summary>
        public Mesh.BoneAssignmentItem[][] GetBoneAssignments()
        {
            IntPtr ptr;
            int count;
            SubMeshInterop.getBoneAssignments( nativeHandle, out ptr, out count );

            Mesh.BoneAssignmentItem[][] resultData = new Mesh.BoneAssignmentItem[ count ][];

            Mesh.BoneAssignment* pp = (Mesh.BoneAssignment*)(void*)ptr;

            for( int n = 0; n < count; n++ )
            {
                Mesh.BoneAssignmentItem[] items = new Mesh.BoneAssignmentItem[ pp->count ];

                switch( pp->count )
                {
                case 1:
                    items[ 0 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex0, pp->weight0 );
                    break;
                case 2:
                    items[ 0 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex0, pp->weight0 );
                    items[ 1 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex1, pp->weight1 );
                    break;
                case 3:
                    items[ 0 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex0, pp->weight0 );
                    items[ 1 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex1, pp->weight1 );
                    items[ 2 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex2, pp->weight2 );
                    break;
                case 4:
                    items[ 0 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex0, pp->weight0 );
                    items[ 1 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex1, pp->weight1 );
                    items[ 2 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex2, pp->weight2 );
                    items[ 3 ] = new Mesh.BoneAssignmentItem( n, pp->boneIndex3, pp->weight3 );
                    break;
                }

                resultData[ n ] = items;

                pp++;
            }

            // The native buffer is freed after copying, so pp must not be used past this point.
            NativeUtils.Free( ptr );

            return resultData;
        }

        public void ClearBoneAssignments()
        {
            SubMeshInterop.clearBoneAssignments( nativeHandle );
        }

        [LocalizedCategory( "General", "Mesh" )]
        [LocalizedDisplayName( "TextUserDictionary", "Mesh" )]
        [TypeConverter( "Engine.Renderer.Editor.SubMeshTextUserDictionaryTypeConverter, Renderer.Editor" )]
        [Editor( "Engine.Renderer.Editor.SubMeshTextUserDictionaryCollectionEditor, Renderer.Editor", typeof( System.Drawing.Design.UITypeEditor ) )]
        public ICollection<KeyValuePair<string, string>> TextUserDictionary
        {
            // Returns a read-only view once any value has been set, otherwise the shared empty
            // dictionary.
            get
            {
                if( textUserDictionary != null )
                    return textUserDictionaryReadOnly;
                return textUserDictionaryEmpty;
            }
        }

        public string GetTextUserValue( string key )
        {
            string value;
            if( textUserDictionary != null && textUserDictionary.TryGetValue( key, out value ) )
                return value;
            return null;
        }

        /// <summary>
        /// An empty or null key only logs a warning. A null value is stored as an empty string, and
        /// every successful set rewrites the native name.
        /// </summary>
        public void SetTextUserValue( string key, string value )
        {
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
                textUserDictionaryReadOnly = new ReadOnlyICollection<KeyValuePair<string, string>>( textUserDictionary );
            }
            textUserDictionary[ key ] = value;

            UpdateNativeName();
        }

        public void RemoveTextUserValue( string key )
        {
            // The name is rebuilt even if the key was not present.
            if( textUserDictionary != null )
            {
                textUserDictionary.Remove( key );
                UpdateNativeName();
            }
        }

        public void RemoveAllTextUserValues()
        {
            if( textUserDictionary != null )
            {
                textUserDictionary.Clear();
                UpdateNativeName();
            }
        }

    }
}
