using System;

namespace Engine.Utils
{
	/// <summary>
	/// Reads the values that SendDataWriter writes from a range of bits of a buffer. Reading past the
	/// end of the range sets Overflow; the value read then is zero.
	/// </summary>
	public class ReceiveDataReader
	{
		byte[] data;
		int bitPosition;
		int endBitPosition;
		bool overflow;

		/// <param name="data">The buffer.</param>
		/// <param name="bitPosition">Where reading starts, in bits from the start of the buffer.</param>
		/// <param name="bitLength">How many bits can be read.</param>
		public void Init( byte[] data, int bitPosition, int bitLength )
		{
			this.data = data;
			this.bitPosition = bitPosition;
			this.endBitPosition = bitPosition + bitLength;
			overflow = false;
		}

		public bool Overflow
		{
			get { return overflow; }
		}

		internal int BitPosition
		{
			get { return bitPosition; }
		}

		bool CheckOverflow( int bitCount )
		{
			if( bitPosition + bitCount > endBitPosition )
				overflow = true;
			return overflow;
		}

		byte ReadByteUnchecked()
		{
			int byteIndex = bitPosition >> 3;
			int bitOffset = bitPosition & 7;
			byte value;
			if( bitOffset == 0 )
				value = data[ byteIndex ];
			else
				value = (byte)( ( data[ byteIndex ] >> bitOffset ) | ( data[ byteIndex + 1 ] << ( 8 - bitOffset ) ) );
			bitPosition += 8;
			return value;
		}

		byte ReadByte()
		{
			if( CheckOverflow( 8 ) )
				return 0;
			return ReadByteUnchecked();
		}

		/// <summary>
		/// Fills the buffer; on overflow it is left unchanged.
		/// </summary>
		public void ReadBuffer( byte[] destination )
		{
			if( CheckOverflow( destination.Length * 8 ) )
				return;
			if( ( bitPosition & 7 ) == 0 )
			{
				Buffer.BlockCopy( data, bitPosition >> 3, destination, 0, destination.Length );
				bitPosition += destination.Length * 8;
			}
			else
			{
				for( int n = 0; n < destination.Length; n++ )
					destination[ n ] = ReadByteUnchecked();
			}
		}

		internal void SkipBytes( int count )
		{
			if( !CheckOverflow( count * 8 ) )
				bitPosition += count * 8;
		}

		uint ReadVariableUInt32()
		{
			uint result = 0;
			for( int shift = 0; shift < 35; shift += 7 )
			{
				byte b = ReadByte();
				if( overflow )
					return 0;
				result |= (uint)( b & 0x7F ) << shift;
				if( ( b & 0x80 ) == 0 )
					return result;
			}
			//more than 5 bytes: not a value written by SendDataWriter
			overflow = true;
			return 0;
		}

		public int ReadVariableInt32()
		{
			uint value = ReadVariableUInt32();
			return (int)( value >> 1 ) ^ -(int)( value & 1 );
		}
	}
}
