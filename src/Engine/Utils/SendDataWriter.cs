using System;

namespace Engine.Utils
{
	/// <summary>
	/// Writes values into a growing bit buffer. Data holds the buffer (it may be longer than what
	/// was written); BitLength is the number of bits written.
	/// </summary>
	public class SendDataWriter
	{
		byte[] data = new byte[ 16 ];
		int bitLength;

		public byte[] Data
		{
			get { return data; }
		}

		public int BitLength
		{
			get { return bitLength; }
		}

		void EnsureCapacity( int bitCount )
		{
			int byteCount = ( bitLength + bitCount + 7 ) / 8;
			if( byteCount > data.Length )
				Array.Resize( ref data, Math.Max( byteCount, data.Length * 2 ) );
		}

		void WriteByteUnchecked( byte value )
		{
			int byteIndex = bitLength >> 3;
			int bitOffset = bitLength & 7;
			if( bitOffset == 0 )
				data[ byteIndex ] = value;
			else
			{
				//low bits first: the part that fits goes into the current byte, the rest into the next
				data[ byteIndex ] = (byte)( ( data[ byteIndex ] & ( 0xFF >> ( 8 - bitOffset ) ) ) | ( value << bitOffset ) );
				data[ byteIndex + 1 ] = (byte)( value >> ( 8 - bitOffset ) );
			}
			bitLength += 8;
		}

		void Write( byte value )
		{
			EnsureCapacity( 8 );
			WriteByteUnchecked( value );
		}

		public void Write( byte[] source, int offset, int length )
		{
			EnsureCapacity( length * 8 );
			if( ( bitLength & 7 ) == 0 )
			{
				Buffer.BlockCopy( source, offset, data, bitLength >> 3, length );
				bitLength += length * 8;
			}
			else
			{
				for( int n = 0; n < length; n++ )
					WriteByteUnchecked( source[ offset + n ] );
			}
		}

		/// <summary>
		/// Writes the value in 1 to 5 bytes, 7 bits in each and the high bit set while more follow.
		/// </summary>
		void WriteVariableUInt32( uint value )
		{
			while( value >= 0x80 )
			{
				Write( (byte)( value | 0x80 ) );
				value >>= 7;
			}
			Write( (byte)value );
		}

		/// <summary>
		/// Writes a signed value as WriteVariableUInt32 does, zigzag encoded so that small negative
		/// values stay short.
		/// </summary>
		public void WriteVariableInt32( int value )
		{
			WriteVariableUInt32( (uint)( ( value << 1 ) ^ ( value >> 31 ) ) );
		}
	}
}
