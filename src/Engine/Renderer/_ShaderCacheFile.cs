/*
 * Stores compiled shader programs in a zip archive. The "index" entry holds three parts: the text
 * of included source files, a table from program source file names to numbers, and a binary table.
 * The binary table maps each key "sourceIndex;target;defines;entryPoint" to a container, offset
 * and size. Program bytes live in entries named "valueContainerN", each at most 1 MB, and are read
 * only when first needed. A writable cache also keeps a content index, so identical binaries added
 * under different keys share one stored copy. Save writes the index and then every container back
 * out.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using Engine.Utils;
using Engine.FileSystem;

namespace Engine.Renderer
{

	unsafe public partial class _ShaderCacheFile
	{
		/// <summary>
		/// Virtual path of the zip; set by Load or Save, and reopened for every entry that is read.
		/// </summary>
		String cacheFileName = "";

		/// <summary>
		/// When true, AddShaderProgram does nothing, there is no content index, and loaded
		/// containers are sized exactly to their contents.
		/// </summary>
		bool _readOnly;

		/// <summary>
		/// 1048576 bytes; a key or value container is reused only while the new bytes still fit
		/// within this size.
		/// </summary>
		const int maxContainerSize = 1024 * 1024;

		/////////////////////////////////////////
		// "sources"

		Dictionary<string, string> includedSourceFilesDictionary;

		/////////////////////////////////////////
		// "programSources"

		Dictionary<string, int> programSourcesDictionary;

		/////////////////////////////////////////
		// "programs"

		Dictionary<ArraySegment<byte>, KeyDictionaryValueItem> keysDictionary;
		/// <summary>
		/// Owns the key bytes; keysDictionary keys are segments pointing into its containers.
		/// </summary>
		KeyDataStorage keyDataStorage;

		ValueDataStorage valueDataStorage;
		/// <summary>
		/// Created only for writable caches; maps binary contents to where they are stored so
		/// duplicates can be found.
		/// </summary>
		MultiDictionary<ArraySegment<byte>, ValueDictionaryValueItem> valuesMultiDictionaryByContent;

		/////////////////////////////////////////

		struct KeyDictionaryValueItem
		{
			/// <summary>
			/// Location of one program's bytes in valueDataStorage: container, start and length.
			/// </summary>
			public int containerIndex;
			public int valueOffset;
			public int valueSize;

			public KeyDictionaryValueItem( int containerIndex, int valueOffset, int valueSize )
			{
				this.containerIndex = containerIndex;
				this.valueOffset = valueOffset;
				this.valueSize = valueSize;
			}
		}

		partial class ByteBufferEqualityComparer : IEqualityComparer<ArraySegment<byte>>
		{
			/// <summary>
			/// Hashes only the bytes the segment covers, so equal contents in different arrays or
			/// at different offsets hash alike.
			/// </summary>
			unsafe public int GetHashCode( ArraySegment<byte> s )
			{
				byte[] array = s.Array;
				fixed( byte* pointer = array )
				{
					return NativeUtils.CalculateHash( (IntPtr)( pointer + s.Offset ), s.Count );
				}
			}
		}

		//

		class KeyDataStorage
		{
			class KeyContainer
			{
				public byte[] data;
				public int dataSize;
			}

			List<KeyContainer> containers = new List<KeyContainer>();

			public KeyDataStorage()
			{
			}

			/// <summary>
			/// Appends to the last container if the bytes fit, otherwise opens a new 1 MB one. The
			/// returned segment shares the container's array, so no copy is made per key. Example:
			/// with 1048000 bytes used, adding 600 gives 1048600, which is over 1048576, so a new
			/// container starts and the old tail stays unused.
			/// </summary>
			public ArraySegment<byte> AddData( byte[] data )
			{
				KeyContainer container = null;

				//if last container have enough space, then use it
				if( containers.Count != 0 )
				{
					KeyContainer c = containers[ containers.Count - 1 ];
					if( c.dataSize + data.Length <= maxContainerSize )
						container = c;
				}

				//create new container
				if( container == null )
				{
					container = new KeyContainer();
					container.data = new byte[ maxContainerSize ];
					container.dataSize = 0;
					containers.Add( container );
				}

				//write data
				ArraySegment<byte> r = new ArraySegment<byte>( container.data, container.dataSize, data.Length );
				Array.Copy( data, 0, container.data, container.dataSize, data.Length );
				container.dataSize += data.Length;

				return r;
			}
		}

		//

		class ValueDataStorage
		{
			/// <summary>
			/// Used to read container entries from the zip and to check read-only mode.
			/// </summary>
			_ShaderCacheFile owner;

			class ValueContainer
			{
				public byte[] data;
				public int dataSize;
			}

			List<ValueContainer> containers = new List<ValueContainer>();

			public ValueDataStorage( _ShaderCacheFile owner )
			{
				this.owner = owner;
			}

			static string GetContainerZipEntryName( int index )
			{
				return string.Format( "valueContainer{0}", index );
			}

			/// <summary>
			/// Pads the list with nulls up to the index, then loads the container from its zip
			/// entry on first use and keeps it.
			/// </summary>
			ValueContainer GetContainerByIndex( int index )
			{
				while( index >= containers.Count )
					containers.Add( null );

				ValueContainer container = containers[ index ];
				if( container == null )
				{
					container = new ValueContainer();

					string shaderCacheFileName = GetContainerZipEntryName( index );

					byte[] content;
					owner.ReadFileFromFile( shaderCacheFileName, out content );
					if( content == null )
						Log.Fatal( string.Format( "Unable to read file \"{0}\" from shader cache.", shaderCacheFileName ) );

					// Writable caches get the full 1 MB so AddData can append; e.g. a 300000-byte
					// entry still gets a 1048576-byte array, while read-only gets exactly 300000.
					int maxSize = owner._readOnly ? content.Length : maxContainerSize;

					container.data = new byte[ maxSize ];
					Array.Copy( content, container.data, content.Length );
					container.dataSize = content.Length;

					containers[ index ] = container;
				}
				return container;
			}

			/// <summary>
			/// Loads containers 0 through containerCount - 1.
			/// </summary>
			public void LoadAllContainers( int containerCount )
			{
				for( int n = 0; n < containerCount; n++ )
					GetContainerByIndex( n );
			}

			/// <summary>
			/// Writes one entry per container, containing only its used bytes, named by its list
			/// position.
			/// </summary>
			public void WriteToFile( ZipOutputStream zipStream )
			{
				for( int n = 0; n < containers.Count; n++ )
				{
					ValueContainer container = containers[ n ];

					ZipEntry zipEntry = new ZipEntry( GetContainerZipEntryName( n ) );
					zipEntry.Size = container.dataSize;
					zipStream.PutNextEntry( zipEntry );
					zipStream.Write( container.data, 0, container.dataSize );
				}
			}

			/// <summary>
			/// Returns a view into the container array; no bytes are copied.
			/// </summary>
			public ArraySegment<byte> GetData( int containerIndex, int valueOffset, int valueSize )
			{
				ValueContainer container = GetContainerByIndex( containerIndex );
				return new ArraySegment<byte>( container.data, valueOffset, valueSize );
			}

			/// <summary>
			/// Same fit-or-new-container rule as KeyDataStorage.AddData, but reports the container
			/// index and start offset instead of a segment.
			/// </summary>
			public void AddData( byte[] data, out int containerIndex, out int valueOffset )
			{
				ValueContainer container = null;

				//if last container have enough space, then use it
				if( containers.Count != 0 )
				{
					ValueContainer c = containers[ containers.Count - 1 ];
					if( c.dataSize + data.Length <= maxContainerSize )
						container = c;
				}

				//create new container
				if( container == null )
				{
					container = new ValueContainer();
					container.data = new byte[ maxContainerSize ];
					container.dataSize = 0;
					containers.Add( container );
				}

				//write data
				containerIndex = containers.Count - 1;
				valueOffset = container.dataSize;
				Array.Copy( data, 0, container.data, container.dataSize, data.Length );
				container.dataSize += data.Length;
			}
		}

		//

		struct ValueDictionaryValueItem
		{
			public int containerIndex;
			public int valueOffset;

			public ValueDictionaryValueItem( int containerIndex, int valueOffset )
			{
				this.containerIndex = containerIndex;
				this.valueOffset = valueOffset;
			}
		}

		/////////////////////////////////////////

		class MultiDictionary<TKey, TValue>
		{
			struct Item
			{
				public int nextIndex;
				public TKey key;
				public TValue value;
			}


			/// <summary>
			/// Maps a hash to the index of the first item with it; nextIndex on each item links to
			/// the next item with the same hash, and -1 ends the chain.
			/// </summary>
			Dictionary<int, int> hashTable = new Dictionary<int, int>();
			List<Item> itemsList = new List<Item>();
			IEqualityComparer<TKey> comparer;

			public MultiDictionary( IEqualityComparer<TKey> comparer )
			{
				this.comparer = comparer;
			}

			/// <summary>
			/// Always appends, even for an equal key, then links the new item at the tail of its
			/// hash chain. Example: items with one hash at indexes 0, 4 and 7 form 0→4→7.
			/// </summary>
			public void Add( TKey key, TValue value )
			{
				int hk = comparer.GetHashCode( key );

				Item newItem;
				newItem.nextIndex = -1;
				newItem.key = key;
				newItem.value = value;

				itemsList.Add( newItem );
				int newItemIndex = itemsList.Count - 1;

				int itemIndex;
				if( hashTable.TryGetValue( hk, out itemIndex ) )
				{
					//iterate all items with same hash
					while( true )
					{
						Item i = itemsList[ itemIndex ];
						if( i.nextIndex == -1 )
						{
							//last item
							i.nextIndex = newItemIndex;
							itemsList[ itemIndex ] = i;
							break;
						}

						itemIndex = i.nextIndex;
					}
				}
				else
					hashTable.Add( hk, newItemIndex );
			}

			/// <summary>
			/// Walks the whole chain for the key's hash and keeps only items the comparer calls
			/// equal; with no match, values is null and the result is false.
			/// </summary>
			public bool GetValues( TKey key, out IList<TValue> values )
			{
				int hk = comparer.GetHashCode( key );

				List<TValue> result = null;

				int itemIndex;
				if( hashTable.TryGetValue( hk, out itemIndex ) )
				{
					//iterate all items with same hk
					do
					{
						Item item = itemsList[ itemIndex ];

						if( comparer.Equals( item.key, key ) )
						{
							//the different items can have same hash.
							//so check item.Equals(key), then return matched items only.
							if( result == null )
								result = new List<TValue>();
							result.Add( item.value );
						}

						itemIndex = item.nextIndex;
					} while( itemIndex != -1 );
				}

				values = result;
				return result != null;
			}
		}

		/////////////////////////////////////////

		public static _ShaderCacheFile Create()
		{
			_ShaderCacheFile c = new _ShaderCacheFile( false );
			return c;
		}

		public string CacheFileName
		{
			get { return cacheFileName; }
		}

		/// <summary>
		/// Opens the zip anew on every call. data stays null if the entry is missing, or if a
		/// single Read does not fill the whole entry.
		/// </summary>
		void ReadFileFromFile( string inFilename, out byte[] data )
		{
			data = null;

			if( RuntimeFramework.Runtime == RuntimeFramework.RuntimeType.Mono )
			{
				//fix zip exception: getBytes is not supported for code page
				//http://forum.codecall.net/csharp-tutorials/4799-dotnet-zip-mono-fix.html
				//http://stackoverflow.com/questions/853359/sharpziplib-how-to-use-with-mono-framework

				ZipConstants.DefaultCodePage = 0;
			}

			using( Stream stream = VirtualFile.Open( cacheFileName ) )
			{
				ZipFile zipFile = new ZipFile( stream );


				ZipEntry entry = zipFile.GetEntry( inFilename );
				if( entry != null )
				{
					Stream entryData = zipFile.GetInputStream( entry );
					data = new byte[ entry.Size ];
					if( entryData.Read( data, 0, data.Length ) != data.Length )
					{
						Log.Warning( string.Format( "Reading from zip file failed \"{0}\".", cacheFileName ) );
						data = null;
					}
					entryData.Close();
				}
				else
				{
					Log.Warning( string.Format( "ShaderCache: Unable to found entry \"{0}\" in zip file \"{1}\". You need recompile shaders by ShaderCacheCompiler tool.", inFilename, cacheFileName ) );
				}

				zipFile.Close();
			}
		}

		/// <summary>
		/// Returns -1 for a source name not yet registered.
		/// </summary>
		int GetProgramSourceFile( string fileName )
		{
			int index;
			if( programSourcesDictionary.TryGetValue( fileName, out index ) )
				return index;
			return -1;
		}

		/// <summary>
		/// Takes the largest existing number plus one, so the first source gets 1; e.g. existing
		/// {1, 2, 5} gives 6.
		/// </summary>
		int GetNewProgramSourceFileIndex( string fileName )
		{
			int maxIndex = 0;
			foreach( int i in programSourcesDictionary.Values )
			{
				if( i > maxIndex )
					maxIndex = i;
			}

			int index = maxIndex + 1;
			programSourcesDictionary.Add( fileName, index );
			return index;
		}

		/// <summary>
		/// Builds the same key as AddShaderProgram. On a hit it copies the stored bytes into a new
		/// native block from NativeUtils.Alloc. Otherwise data is IntPtr.Zero and dataSize is 0,
		/// including when the source was never registered.
		/// </summary>
		public void GetShaderProgram( string source, string target, string preprocessorDefines, string entryPoint,
								 out IntPtr data, out int dataSize )
		{
			string keyName = null;
			//get string key for dictionary
			{
				// Example: source number 3, target "vs_3_0", defines " -DX", entry "main_vp" gives
				// "3;vs_3_0; -DX;main_vp".
				int sourceIndex = GetProgramSourceFile( source );
				if( sourceIndex != -1 )
					keyName = string.Format( "{0};{1};{2};{3}", sourceIndex, target, preprocessorDefines, entryPoint );
			}

			if( keyName != null )
			{
				//get key as array
				byte[] keyBytes = Encoding.UTF8.GetBytes( keyName );

				//find item
				KeyDictionaryValueItem value;
				// A temporary segment over fresh bytes finds the stored key because hashing works
				// on contents.
				if( keysDictionary.TryGetValue( new ArraySegment<byte>( keyBytes ), out value ) )
				{
					ArraySegment<byte> valueBuffer = valueDataStorage.GetData( value.containerIndex, value.valueOffset, value.valueSize );

					data = NativeUtils.Alloc( NativeMemoryAllocationType.Program, value.valueSize );
					Marshal.Copy( valueBuffer.Array, valueBuffer.Offset, data, valueBuffer.Count );
					dataSize = value.valueSize;

					return;
				}
			}

			data = IntPtr.Zero;
			dataSize = 0;
		}

		public int ProgramCount
		{
			get { if( keysDictionary != null ) return keysDictionary.Count; return 0; }
		}

		/// <summary>
		/// Returns the parsed "index" entry, or null if it cannot be read or parsed; parse failures
		/// are logged.
		/// </summary>
		DataBlock ReadIndexFile()
		{
			DataBlock index = null;

			string shaderCacheFileName = "index";

			byte[] content;
			ReadFileFromFile( shaderCacheFileName, out content );
			if( content == null )
				return null;

			string error;
			index = DataBlock.Parse( content, false, out error );
			if( index == null )
			{
				Log.Warning( string.Format( "Parsing index file failed \"{0}\" ({1}).", cacheFileName, error ) );
				return null;
			}

			return index;
		}

		/// <summary>
		/// The content index is created only when writable; read-only caches never add programs.
		/// </summary>
		private _ShaderCacheFile( bool readOnly )
		{
			_readOnly = readOnly;

			includedSourceFilesDictionary = new Dictionary<string, string>();

			programSourcesDictionary = new Dictionary<string, int>();

			keysDictionary = new Dictionary<ArraySegment<byte>, KeyDictionaryValueItem>( new ByteBufferEqualityComparer() );
			keyDataStorage = new KeyDataStorage();

			valueDataStorage = new ValueDataStorage( this );
			if( !readOnly )
				valuesMultiDictionaryByContent = new MultiDictionary<ArraySegment<byte>, ValueDictionaryValueItem>( new ByteBufferEqualityComparer() );
		}

		/// <summary>
		/// Returns null when LoadIndex reports failure.
		/// </summary>
		public static _ShaderCacheFile Load( string fileName, bool readOnly )
		{
			_ShaderCacheFile cacheFile = new _ShaderCacheFile( readOnly );

			cacheFile.cacheFileName = fileName;

			if( !cacheFile.LoadIndex() )
				return null;

			return cacheFile;
		}

		/// <summary>
		/// Writes the "index" zip entry from a DataBlock with children for included sources,
		/// program source numbers and, when present, the binary key table.
		/// </summary>
		unsafe void WriteIndexFileToBuffer( ZipOutputStream stream )
		{
			DataBlock index = new DataBlock();

			//sources
			{
				DataBlock sources = index.AddChild( "includedSourceFiles" );

				foreach( KeyValuePair<string, string> p in includedSourceFilesDictionary )
				{
					string key = p.Key;

					byte[] value = Encoding.UTF8.GetBytes( p.Value );
					sources.SetAttribute( key, new ArraySegment<byte>( value ), false );
				}
			}

			//programSources
			{
				DataBlock programSources = index.AddChild( "programSourcesDictionary" );

				foreach( KeyValuePair<string, int> p in programSourcesDictionary )
				{
					string key = p.Key;
					int value = p.Value;

					// Each source number is stored as its 4 raw bytes in the machine's byte order.
					byte[] bs = new byte[ 4 ];
					fixed( byte* pb = bs ) { *(int*)pb = value; }

					programSources.SetAttribute( key, new ArraySegment<byte>( bs ), false );
				}
			}

			//programs
			if( keysDictionary != null )
			{
				DataBlock programs = index.AddChild( "programs" );

				// Binary record table produced by IndexDumpToBuffer and read by
				// IndexLoadFromBuffer.
				ArraySegment<byte> indexBuffer = IndexDumpToBuffer();
				programs.SetAttribute( "data", indexBuffer, false );
			}

			//save index file
			{
				ArraySegment<byte> b = index.DumpToBuffer();
				ZipEntry entry = new ZipEntry( "index" );
				entry.Size = b.Count;
				stream.PutNextEntry( entry );
				stream.Write( b.Array, b.Offset, b.Count );
			}
		}

		/// <summary>
		/// cacheFileName becomes the saved file's virtual path. Level 9 compresses and 0 stores,
		/// and the index is written before the containers.
		/// </summary>
		public void Save( string realFileName, bool compress )
		{
			//store original virtual path
			cacheFileName = VirtualFileSystem.GetVirtualPathByReal( realFileName );

			using( FileStream file = File.Create( realFileName ) )
			{
				using( ZipOutputStream stream = new ZipOutputStream( file ) )
				{
					stream.SetLevel( compress ? 9 : 0 );

					WriteIndexFileToBuffer( stream );
					valueDataStorage.WriteToFile( stream );

					stream.Finish();
					stream.Close();
				}
			}
		}

		/// <summary>
		/// For each line containing "#include", takes the text between the first quote or '&lt;'
		/// and the next quote or '&gt;'. It lowercases the name and turns '/' into '\\', so
		/// "Common/Fog.h" becomes "common\\fog.h". Each new name is added to the set before
		/// recursing into its file, so a file is read at most once even when includes form a cycle.
		/// </summary>
		void GetIncludedFilesRecursive( string text, Set<string> includedFiles )
		{
			string[] lines = text.Split( new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries );
			foreach( string line in lines )
			{
				if( line.Contains( "#include" ) )
				{
					// "some\file.h"
					int index = line.IndexOf( '\"' );
					if( index == -1 )
						index = line.IndexOf( '<' );
					if( index != -1 )
					{
						int index2 = line.IndexOf( '\"', index + 1 );
						if( index2 == -1 )
							index2 = line.IndexOf( '>', index + 1 );

						if( index2 != -1 )
						{
							string name = line.Substring( index + 1, index2 - index - 1 );

							string lowerCaseFileName = name.ToLower().Replace( '/', '\\' );

							if( !includedFiles.Contains( lowerCaseFileName ) )
							{
								includedFiles.Add( lowerCaseFileName );

								if( !VirtualFile.Exists( lowerCaseFileName ) )
									Log.Fatal( "File not found \"{0}\".", lowerCaseFileName );

								using( VirtualFileStream stream = VirtualFile.Open( name ) )
								{
									StreamReader reader = new StreamReader( stream );
									string t = reader.ReadToEnd();

									GetIncludedFilesRecursive( t, includedFiles );
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the location of the first stored binary equal to these bytes, or false with
		/// zeros.
		/// </summary>
		bool GetValuesLikeInMemoryDictionary( byte[] bufferKeys, out int containerIndex, out int valueOffset )
		{
			IList<ValueDictionaryValueItem> values;
			if( valuesMultiDictionaryByContent.GetValues( new ArraySegment<byte>( bufferKeys ), out values ) )
			{
				containerIndex = values[ 0 ].containerIndex;
				valueOffset = values[ 0 ].valueOffset;
				return true;
			}

			containerIndex = 0;
			valueOffset = 0;
			return false;
		}

		/// <summary>
		/// Registers the source if new and builds the key; if the key already exists, the first
		/// stored binary is kept. It then copies the native bytes and reuses an identical stored
		/// binary or appends a new one, and finally records the key. For a new source it also
		/// stores the text of each included file not yet recorded.
		/// </summary>
		public void AddShaderProgram( string source, string target, string preprocessorDefines, string entryPoint,
			IntPtr data, int dataSize )
		{
			if( _readOnly )
				return;

			string keyName;
			bool newSource = false;
			{
				int sourceIndex = GetProgramSourceFile( source );
				if( sourceIndex == -1 )
				{
					sourceIndex = GetNewProgramSourceFileIndex( source );
					newSource = true;
				}

				keyName = string.Format( "{0};{1};{2};{3}", sourceIndex, target, preprocessorDefines, entryPoint );
			}

			byte[] keyBytes = Encoding.UTF8.GetBytes( keyName );

			if( keysDictionary.ContainsKey( new ArraySegment<byte>( keyBytes ) ) )
				return;

			byte[] valueBytes = new byte[ dataSize ];
			Marshal.Copy( data, valueBytes, 0, dataSize );

			int containerIndex;
			int valueOffset;
			// Two keys with identical binaries end up with the same container and offset; each key
			// item stores its own size.
			if( !GetValuesLikeInMemoryDictionary( valueBytes, out containerIndex, out valueOffset ) )
			{

				valueDataStorage.AddData( valueBytes, out containerIndex, out valueOffset );

				//add value dictionary item
				{
					// The content index is keyed by the stored copy, not valueBytes, so its keys
					// point into container memory.
					ArraySegment<byte> valueBuffer = valueDataStorage.GetData( containerIndex, valueOffset, dataSize );

					ValueDictionaryValueItem valueDictionaryValueItem = new ValueDictionaryValueItem( containerIndex, valueOffset );
					valuesMultiDictionaryByContent.Add( valueBuffer, valueDictionaryValueItem );
				}
			}

			ArraySegment<byte> keyBuffer = keyDataStorage.AddData( keyBytes );
			keysDictionary.Add( keyBuffer, new KeyDictionaryValueItem( containerIndex, valueOffset, dataSize ) );

			if( newSource )
			{
				Set<string> allSourceFiles = new Set<string>();
				GetIncludedFilesRecursive( source, allSourceFiles );

				foreach( string sourceFile in allSourceFiles )
				{
					// Each included file's text is read and stored once, under its lowercased
					// path.
					if( !includedSourceFilesDictionary.ContainsKey( sourceFile ) )
					{
						using( VirtualFileStream stream = VirtualFile.Open( sourceFile ) )
						{
							StreamReader reader = new StreamReader( stream );
							string contains = reader.ReadToEnd();

							includedSourceFilesDictionary.Add( sourceFile, contains );
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads records in the layout IndexDumpToBuffer writes. The reader works in bits, hence
		/// offset and count times 8. It stops at a zero key length and returns false on overflow,
		/// keeping any records added before that. containerCount is the highest container index
		/// plus one, so items in containers 0 and 2 give 3.
		/// </summary>
		public bool IndexLoadFromBuffer( ArraySegment<byte> data, out int containerCount )
		{
			containerCount = 0;

			ReceiveDataReader reader = new ReceiveDataReader();
			reader.Init( data.Array, data.Offset * 8, data.Count * 8 );

			while( true )
			{
				int keyBufferSize = reader.ReadVariableInt32();
				if( reader.Overflow )
					return false;

				if( keyBufferSize == 0 )
					break;

				byte[] keyBuffer = new byte[ keyBufferSize ];
				reader.ReadBuffer( keyBuffer );
				if( reader.Overflow )
					return false;

				int itemContainerIndex = reader.ReadVariableInt32();
				int itemValueOffset = reader.ReadVariableInt32();
				int itemValueSize = reader.ReadVariableInt32();
				if( reader.Overflow )
					return false;

				ArraySegment<byte> keyBufferStored = keyDataStorage.AddData( keyBuffer );
				keysDictionary.Add( keyBufferStored, new KeyDictionaryValueItem( itemContainerIndex, itemValueOffset, itemValueSize ) );

				if( itemContainerIndex + 1 > containerCount )
					containerCount = itemContainerIndex + 1;
			}

			return true;
		}

		/// <summary>
		/// Each record is a key length, the key bytes, then container, offset and size as
		/// variable-length ints; a 0 length ends the list. Keys always contain three semicolons, so
		/// a real key is never empty and the terminator cannot be mistaken for one.
		/// </summary>
		public ArraySegment<byte> IndexDumpToBuffer()
		{
			SendDataWriter writer = new SendDataWriter();

			foreach( KeyValuePair<ArraySegment<byte>, KeyDictionaryValueItem> p in keysDictionary )
			{
				ArraySegment<byte> key = p.Key;
				KeyDictionaryValueItem valueItem = p.Value;

				writer.WriteVariableInt32( key.Count );
				writer.Write( key.Array, key.Offset, key.Count );

				writer.WriteVariableInt32( valueItem.containerIndex );
				writer.WriteVariableInt32( valueItem.valueOffset );
				writer.WriteVariableInt32( valueItem.valueSize );
			}
			writer.WriteVariableInt32( 0 );

			// Converts the writer's bit length into the byte count of the returned segment.
			return new ArraySegment<byte>( writer.Data, 0, writer.BitLength / 8 );
		}
	}

}
