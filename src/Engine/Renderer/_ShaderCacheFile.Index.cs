/*
 * Rebuilds the shader cache's lookup tables from its stored index. LoadIndex reads the index block
 * and copies included source texts and program source indices out of attributes. It then passes
 * the "programs" data to IndexLoadFromBuffer. A writable cache also loads every value container
 * and records each distinct value's bytes. Any missing index or malformed entry makes the load
 * return false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Engine.Utils;

namespace Engine.Renderer
{
	//The index side of the shader cache file: reading the "index" entry back into the dictionaries
	//that WriteIndexFileToBuffer writes out, and the key comparer.
	unsafe public partial class _ShaderCacheFile
	{
		partial class ByteBufferEqualityComparer
		{
			/// <summary>
			/// Two segments are equal when their windows hold the same bytes, whatever arrays or
			/// offsets back them. Segments of different lengths are rejected before any byte is
			/// read.
			/// </summary>
			public bool Equals( ArraySegment<byte> x, ArraySegment<byte> y )
			{
				if( x.Count != y.Count )
					return false;
				byte[] xArray = x.Array;
				byte[] yArray = y.Array;
				int xOffset = x.Offset;
				int yOffset = y.Offset;
				for( int n = 0; n < x.Count; n++ )
				{
					if( xArray[ xOffset + n ] != yArray[ yOffset + n ] )
						return false;
				}
				return true;
			}
		}

		bool LoadIndex()
		{
			DataBlock index = ReadIndexFile();
			if( index == null )
				return false;

			//sources
			DataBlock sources = index.FindChild( "includedSourceFiles" );
			if( sources != null )
			{
				foreach( DataBlock.Attribute attribute in sources.Attributes )
				{
					ArraySegment<byte> value = attribute.Value;
					includedSourceFilesDictionary[ attribute.Name ] = Encoding.UTF8.GetString( value.Array, value.Offset,
						value.Count );
				}
			}

			//programSources
			DataBlock programSources = index.FindChild( "programSourcesDictionary" );
			if( programSources != null )
			{
				foreach( DataBlock.Attribute attribute in programSources.Attributes )
				{
					ArraySegment<byte> value = attribute.Value;
					// A program source index must be exactly four bytes, and one bad entry fails
					// the whole load.
					if( value.Count != 4 )
					{
						Log.Warning( string.Format( "Invalid index file \"{0}\".", cacheFileName ) );
						return false;
					}
					int sourceIndex;
					// The array is pinned so the four bytes at the segment's offset can be read as
					// one int in machine byte order.
					fixed( byte* pb = value.Array ) { sourceIndex = *(int*)( pb + value.Offset ); }
					programSourcesDictionary[ attribute.Name ] = sourceIndex;
				}
			}

			//programs
			DataBlock programs = index.FindChild( "programs" );
			if( programs != null )
			{
				ArraySegment<byte> data = programs.GetAttribute( "data" );
				int containerCount;
				// When "data" is absent, GetAttribute returns a segment whose array is null, which
				// counts as an invalid index.
				if( data.Array == null || !IndexLoadFromBuffer( data, out containerCount ) )
				{
					Log.Warning( string.Format( "Invalid index file \"{0}\".", cacheFileName ) );
					return false;
				}

				//a writable cache holds all values in memory, to find equal programs and to save them again
				if( !_readOnly )
				{
					valueDataStorage.LoadAllContainers( containerCount );

					foreach( KeyDictionaryValueItem item in keysDictionary.Values )
					{
						ArraySegment<byte> valueBuffer = valueDataStorage.GetData( item.containerIndex, item.valueOffset,
							item.valueSize );
						IList<ValueDictionaryValueItem> values;
						// Only the first item seen with given value bytes is registered, so keys
						// sharing identical bytes map to one stored value.
						if( !valuesMultiDictionaryByContent.GetValues( valueBuffer, out values ) )
						{
							valuesMultiDictionaryByContent.Add( valueBuffer, new ValueDictionaryValueItem( item.containerIndex,
								item.valueOffset ) );
						}
					}
				}
			}

			return true;
		}
	}
}
