using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Engine.Utils
{
	/// <summary>
	/// The binary counterpart of TextBlock: a block with named binary attributes and named child
	/// blocks, stored in a buffer by DumpToBuffer and read back by Parse.
	/// </summary>
	/// <remarks>
	/// Buffer layout, with counts and lengths written as SendDataWriter.WriteVariableInt32 writes
	/// them and names as a length and UTF-8 bytes: attribute count, then per attribute its name,
	/// value length and value bytes; child count, then per child its name and content in the same
	/// layout. The root block's name is not stored.
	/// </remarks>
	public class DataBlock
	{
		string name = "";
		List<DataBlock> children = new List<DataBlock>();
		ReadOnlyCollection<DataBlock> childrenReadOnly;
		List<Attribute> attributes = new List<Attribute>();
		ReadOnlyCollection<Attribute> attributesReadOnly;

		////////////////////////////////////////////

		public sealed class Attribute
		{
			internal string name;
			internal ArraySegment<byte> value;

			internal Attribute( string name, ArraySegment<byte> value )
			{
				this.name = name;
				this.value = value;
			}

			public string Name
			{
				get { return name; }
			}

			public ArraySegment<byte> Value
			{
				get { return value; }
			}
		}

		////////////////////////////////////////////

		public DataBlock()
		{
			childrenReadOnly = new ReadOnlyCollection<DataBlock>( children );
			attributesReadOnly = new ReadOnlyCollection<Attribute>( attributes );
		}

		public string Name
		{
			get { return name; }
		}

		public IList<DataBlock> Children
		{
			get { return childrenReadOnly; }
		}

		public IList<Attribute> Attributes
		{
			get { return attributesReadOnly; }
		}

		public DataBlock AddChild( string name )
		{
			DataBlock child = new DataBlock();
			child.name = name ?? "";
			children.Add( child );
			return child;
		}

		/// <summary>
		/// Returns the first child block with the name, or null.
		/// </summary>
		public DataBlock FindChild( string name )
		{
			foreach( DataBlock child in children )
			{
				if( child.name == name )
					return child;
			}
			return null;
		}

		Attribute FindAttribute( string name )
		{
			foreach( Attribute attribute in attributes )
			{
				if( attribute.name == name )
					return attribute;
			}
			return null;
		}

		/// <summary>
		/// Returns the value of the attribute; a segment with a null array when there is no such attribute.
		/// </summary>
		public ArraySegment<byte> GetAttribute( string name )
		{
			Attribute attribute = FindAttribute( name );
			if( attribute == null )
				return default( ArraySegment<byte> );
			return attribute.value;
		}

		/// <summary>
		/// Sets the value of the attribute, adding the attribute when the block does not have it yet.
		/// </summary>
		/// <param name="copyData">Whether the block keeps a copy of the bytes; otherwise it keeps the
		/// segment, whose bytes must then stay unchanged.</param>
		public void SetAttribute( string name, ArraySegment<byte> value, bool copyData )
		{
			if( copyData )
			{
				byte[] copy = new byte[ value.Count ];
				Buffer.BlockCopy( value.Array, value.Offset, copy, 0, value.Count );
				value = new ArraySegment<byte>( copy );
			}
			Attribute attribute = FindAttribute( name );
			if( attribute != null )
				attribute.value = value;
			else
				attributes.Add( new Attribute( name, value ) );
		}

		////////////////////////////////////////////

		static void WriteString( SendDataWriter writer, string text )
		{
			byte[] bytes = Encoding.UTF8.GetBytes( text );
			writer.WriteVariableInt32( bytes.Length );
			writer.Write( bytes, 0, bytes.Length );
		}

		void WriteContent( SendDataWriter writer )
		{
			writer.WriteVariableInt32( attributes.Count );
			foreach( Attribute attribute in attributes )
			{
				WriteString( writer, attribute.name );
				writer.WriteVariableInt32( attribute.value.Count );
				writer.Write( attribute.value.Array, attribute.value.Offset, attribute.value.Count );
			}
			writer.WriteVariableInt32( children.Count );
			foreach( DataBlock child in children )
			{
				WriteString( writer, child.name );
				child.WriteContent( writer );
			}
		}

		/// <summary>
		/// Writes the attributes and child blocks of this block into a buffer that Parse reads back.
		/// </summary>
		public ArraySegment<byte> DumpToBuffer()
		{
			SendDataWriter writer = new SendDataWriter();
			WriteContent( writer );
			return new ArraySegment<byte>( writer.Data, 0, writer.BitLength / 8 );
		}

		//reads a length that must fit in what is left of the buffer
		static int ReadLength( ReceiveDataReader reader, int endBitPosition )
		{
			int length = reader.ReadVariableInt32();
			if( reader.Overflow || length < 0 || (long)length * 8 > endBitPosition - reader.BitPosition )
				return -1;
			return length;
		}

		static bool ReadString( ReceiveDataReader reader, int endBitPosition, out string text )
		{
			text = null;
			int length = ReadLength( reader, endBitPosition );
			if( length < 0 )
				return false;
			byte[] bytes = new byte[ length ];
			reader.ReadBuffer( bytes );
			text = Encoding.UTF8.GetString( bytes );
			return !reader.Overflow;
		}

		bool ReadContent( ReceiveDataReader reader, byte[] data, int endBitPosition, bool copyData )
		{
			int attributeCount = ReadLength( reader, endBitPosition );
			if( attributeCount < 0 )
				return false;
			for( int n = 0; n < attributeCount; n++ )
			{
				string attributeName;
				if( !ReadString( reader, endBitPosition, out attributeName ) )
					return false;
				int length = ReadLength( reader, endBitPosition );
				if( length < 0 )
					return false;
				ArraySegment<byte> value;
				if( copyData )
				{
					byte[] bytes = new byte[ length ];
					reader.ReadBuffer( bytes );
					value = new ArraySegment<byte>( bytes );
				}
				else
				{
					value = new ArraySegment<byte>( data, reader.BitPosition / 8, length );
					reader.SkipBytes( length );
				}
				attributes.Add( new Attribute( attributeName, value ) );
			}

			int childCount = ReadLength( reader, endBitPosition );
			if( childCount < 0 )
				return false;
			for( int n = 0; n < childCount; n++ )
			{
				string childName;
				if( !ReadString( reader, endBitPosition, out childName ) )
					return false;
				DataBlock child = AddChild( childName );
				if( !child.ReadContent( reader, data, endBitPosition, copyData ) )
					return false;
			}
			return !reader.Overflow;
		}

		/// <summary>
		/// Reads a buffer written by DumpToBuffer. Returns the root block, or null with the reason in error.
		/// </summary>
		/// <param name="copyData">Whether attribute values are copies; otherwise they are segments of
		/// the buffer, which must then stay unchanged.</param>
		public static DataBlock Parse( byte[] data, bool copyData, out string error )
		{
			ReceiveDataReader reader = new ReceiveDataReader();
			int endBitPosition = data.Length * 8;
			reader.Init( data, 0, endBitPosition );

			DataBlock root = new DataBlock();
			if( !root.ReadContent( reader, data, endBitPosition, copyData ) )
			{
				error = "Invalid data block: the data ends too early.";
				return null;
			}
			if( reader.BitPosition != endBitPosition )
			{
				error = "Invalid data block: data after the end of the root block.";
				return null;
			}
			error = null;
			return root;
		}
	}
}
