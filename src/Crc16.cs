/*
 * Computes a 16-bit checksum one byte at a time from two 16-entry lookup tables. One table is
 * indexed by the accumulator's top nibble and the other by the nibble below it. The buffer
 * overloads check the range and feed each byte to the single-byte step. Reset or the seeding
 * overload sets the starting value.
 */
using System;

public class Crc16 : CrcInterface
{
   /// <summary>
   /// Current value of the checksum, as a <c>long</c>
   /// </summary>
   public long Value
   {
      get
      {
         return crc;
      }
      set
      {
         // Keeps only the low 16 bits, so setting 0x12345 stores 0x2345.
         crc = ( ushort )value;
      }
   }

   public void Reset()
   {
      crc = 0;
   }

   public void Crc( ushort ucrc, byte[] buf )
   {
      crc = ucrc;
      Crc( buf );
   }

   public void Crc( int bval )
   {
      ushort temp1, temp2;

	  // Both nibbles must be read before the shift below pushes them out; each then selects a
	  // table entry that is XORed into the shifted accumulator.
	  temp1 = ( ushort )( ( crc >> 12 ) & 0x0F );
	  temp2 = ( ushort )( ( crc >> 8 ) & 0x0F );
      crc = ( ushort )( crc << 8 | bval );
      crc ^= (ushort)(uppercrctab[ temp1 ]
                ^ lowercrctab[ temp2 ]);
   }

   public void Crc( byte[] buffer )
   {
      Crc( buffer, 0, buffer.Length );
   }

   public void Crc( byte[] buf, int off, int len )
   {
      if ( buf == null )
      {
		 throw new ArgumentNullException("buf");
      }
      if ( off < 0 || len < 0 || off + len > buf.Length )
      {
		 throw new ArgumentOutOfRangeException();
      }

      for ( int i = off;i < off + len;++i )
      {
        Crc(buf[i]);
      }
   }

   public ushort[] uppercrctab = new ushort[]{
		0x0000, 0x1231, 0x2462, 0x3653,
		0x48C4, 0x5AF5, 0x6CA6, 0x7E97,
		0x9188, 0x83B9, 0xB5EA, 0xA7DB,
		0xD94C, 0xCB7D, 0xFD2E, 0xEF1F
   };

   public ushort[] lowercrctab = new ushort[]{
       0x0000, 0x1021, 0x2042, 0x3063,
       0x4084, 0x50A5, 0x60C6, 0x70E7,
       0x8108, 0x9129, 0xA14A, 0xB16B,
       0xC18C, 0xD1AD, 0xE1CE, 0xF1EF
   };

   /// <summary>
   /// CRC accumulator
   /// </summary>
   ushort crc;
}
