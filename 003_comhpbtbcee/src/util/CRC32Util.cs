using System.IO;

namespace com.hp.btb.cee.util
{
	/// <summary>
	/// Summary description for Crc32Util.
	/// </summary>
	public class CRC32Util
	{
		#region Data members

		protected uint [] tableCRC32_ ;

		#endregion

		#region Public methods

		public CRC32Util()
		{
			tableCRC32_ = new uint[256];

			uint crc_value;
			// Reflected form of the standard CRC-32 polynomial, which matches the table-driven
			// right-shift loop below.
			uint polynomial_CCITT = 0xEDB88320;  // The polynomial value that must use when calculate CRC32

			for(int vCode=0; vCode < 256; vCode++)
			{
				crc_value= (uint)vCode;
             
				// Eight shifts, one per bit of the table index byte.
				for(int nVal=8; nVal>0; nVal--)
				{
					if( (crc_value & 0x01) ==1 )
						crc_value = (crc_value >>1 ) ^ polynomial_CCITT;
					else 
						crc_value >>=1;
				}
				tableCRC32_[vCode]=crc_value;
			}
		}

		/// <summary>
		/// Calculate CRC32 value of a stream.
		/// </summary>
		/// <param name="_obj_buff_stream">The buffer need to calculate.</param>
		/// <returns>CRC32 value of the buffer. </returns>
		public long getCRC32(BufferedStream _obj_buff_stream)
		{
			uint crc_value=0xFFFFFFFF;
			int itmp=0;

			while( (itmp=_obj_buff_stream.ReadByte())!= -1)
			{
				CalcCrc32((byte)itmp, ref crc_value);
			}
			// The final inversion completes standard CRC-32. The value fits in a uint, so the long
			// is never negative.
			return (crc_value=~crc_value);
		}

		/// <summary>
		/// Calculate CRC32 value of a string.
		/// </summary>
		/// <param name="_str_buff">The buffer need to calculate.</param>
		/// <returns>CRC32 value of the buffer. </returns>
		public long getCRC32(string _str_buff)
		{
			uint crc_value=0xFFFFFFFF;

			for(int i=0;i<_str_buff.Length;i++)
			{
				// Only the low byte of each char is used, so for non-ASCII text this differs from
				// the CRC of the UTF-8 bytes.
				CalcCrc32((byte)_str_buff[i],ref crc_value);
			}
			return (crc_value = ~crc_value);
		}
		
		/// <summary>
		/// Calculate CRC32 value of a byte array.
		/// </summary>
		/// <param name="_buffer">The buffer need to calculate.</param>
		/// <returns>CRC32 value of the buffer. </returns>
		public long getCRC32(byte[] _buffer)
		{
			uint crc_value=0xFFFFFFFF;

			for(int i=0;i<_buffer.Length;i++)
			{
				CalcCrc32(_buffer[i],ref crc_value);
			}
			return (crc_value = ~crc_value);
		}

		#endregion

		#region Private methods

		private void CalcCrc32(byte _byte_buff, ref uint _crc32_value)
		{
			// & binds tighter than ^, so the index is _byte_buff ^ (crc & 0xff), which is always
			// in the range 0-255.
			_crc32_value = (_crc32_value>>8) ^ tableCRC32_[_byte_buff ^ _crc32_value & 0xff];
		}
		#endregion
	}
}
