/*
 * Tests pin down engine utility types through their public calls: an array allocator that changes
 * arrays by reference and hands cleared arrays back out, and a bit-level writer and reader for
 * variable-length integers and raw bytes. They also cover a data block tree whose parser must
 * refuse dumps that are cut short or padded, text-to-value conversion, and a selection sort driven
 * by a comparison delegate. Each test builds its own objects.
 */
using System;
using System.Collections.Generic;
using Engine.Utils;
using Xunit;

namespace Renderer.Tests
{
	public class UtilsTests
	{
		[Fact]
		public void ArrayAllocatorKeepsOrderAndReusesClearedArrays()
		{
			ArrayAllocator<string> allocator = new ArrayAllocator<string>( 4, true, 2 );
			// AddElement and RemoveElementAt replace the variable through ref, so the array
			// reference changes with each call.
			string[] array = allocator.ZeroArray;
			allocator.AddElement( ref array, "a" );
			allocator.AddElement( ref array, "b" );
			allocator.AddElement( ref array, "c" );
			// Removing index 1 keeps the remaining order: a, c.
			allocator.RemoveElementAt( ref array, 1 );
			Assert.Equal( new[] { "a", "c" }, array );

			// Keeps the old array, which must come back nulled and be the very array the next
			// Alloc(2) returns.
			string[] freed = array;
			allocator.RemoteAllElements( ref array );
			Assert.Same( allocator.ZeroArray, array );
			Assert.Equal( new string[] { null, null }, freed );
			Assert.Same( freed, allocator.Alloc( 2 ) );
		}

		[Fact]
		public void VariableIntegersReadBackAndOverflowAtTheEnd()
		{
			int[] values = { 0, 1, -1, 63, -64, 64, 300, int.MaxValue, int.MinValue };
			SendDataWriter writer = new SendDataWriter();
			writer.WriteVariableInt32( 5 );
			// Two raw bytes from offset 1 (8 and 9) sit between integers, so the reader must stay
			// aligned across them.
			writer.Write( new byte[] { 7, 8, 9 }, 1, 2 );
			foreach( int value in values )
				writer.WriteVariableInt32( value );

			ReceiveDataReader reader = new ReceiveDataReader();
			// The reader is bounded by BitLength, and reading past the end sets Overflow instead
			// of throwing.
			reader.Init( writer.Data, 0, writer.BitLength );
			Assert.Equal( 5, reader.ReadVariableInt32() );
			byte[] buffer = new byte[ 2 ];
			reader.ReadBuffer( buffer );
			Assert.Equal( new byte[] { 8, 9 }, buffer );
			foreach( int value in values )
				Assert.Equal( value, reader.ReadVariableInt32() );
			Assert.False( reader.Overflow );
			reader.ReadVariableInt32();
			Assert.True( reader.Overflow );
		}

		[Fact]
		public void DataBlockRejectsCutBuffers()
		{
			DataBlock root = new DataBlock();
			DataBlock child = root.AddChild( "child" );
			child.SetAttribute( "value", new ArraySegment<byte>( new byte[] { 1, 2, 3 } ), false );
			child.AddChild( "grandchild" );
			ArraySegment<byte> dump = root.DumpToBuffer();

			string error;
			// Every shorter prefix and one extra trailing byte must all fail, so Parse only
			// accepts input that is consumed exactly.
			for( int length = 0; length < dump.Count; length++ )
			{
				byte[] cut = new byte[ length ];
				Array.Copy( dump.Array, dump.Offset, cut, 0, length );
				Assert.Null( DataBlock.Parse( cut, false, out error ) );
			}
			byte[] longer = new byte[ dump.Count + 1 ];
			Array.Copy( dump.Array, dump.Offset, longer, 0, dump.Count );
			Assert.Null( DataBlock.Parse( longer, false, out error ) );
		}

		[Fact]
		public void SimpleTypeValuesFromText()
		{
			Assert.Equal( 1.5f, SimpleTypesUtils.GetSimpleTypeValue( typeof( float ), "1.5" ) );
			Assert.Equal( DayOfWeek.Friday, SimpleTypesUtils.GetSimpleTypeValue( typeof( DayOfWeek ), "Friday" ) );
			Assert.Equal( new Version( 1, 2 ), SimpleTypesUtils.GetSimpleTypeValue( typeof( Version ), "1.2" ) );
			Assert.Null( SimpleTypesUtils.GetSimpleTypeValue( typeof( int ), "one" ) );
			Assert.Null( SimpleTypesUtils.GetSimpleTypeValue( typeof( List<int> ), "1" ) );
		}

		[Fact]
		public void SelectionSortOrdersByComparison()
		{
			List<int> list = new List<int> { 5, 3, 9, 1, 3 };
			// The comparison is reversed, so the list is expected in descending order.
			ListUtils.SelectionSort( list, ( a, b ) => b.CompareTo( a ) );
			Assert.Equal( new[] { 9, 5, 3, 3, 1 }, list );
		}
	}
}
