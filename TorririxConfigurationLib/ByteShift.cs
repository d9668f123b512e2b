/*
 * Static helpers that read and write fixed-width unsigned integers, 24-bit values and
 * length-prefixed strings on a Stream, plus two byte-array readers and a hex dump. Multi-byte
 * integers, including the wide-string length prefix, go most significant byte first. Each Put
 * method pairs with the Get method of the same width, so values written in one order must be read
 * back by the matching Get calls in that same order. Wide-string characters themselves go low byte
 * first.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TorririxConfigurationLib
{
    public class ByteShift
    {
        /// <summary>
        /// Private so the class is never instantiated; every member is static.
        /// </summary>
        private ByteShift()
        {
        }

        public static ushort GetUshort(Stream stream)
        {
            // Two reads, high byte first: bytes 0x12 then 0x34 give 0x1234. C# evaluates the left
            // operand first, so the read order is fixed.
            return (ushort)((stream.ReadByte() << 8) | (stream.ReadByte()));
        }

        public static uint GetUint(Stream stream)
        {
            uint ret = 0;
            // jj is the shift for the current byte (24, 16, 8, 0), so the first byte read lands in
            // the top eight bits: 12 34 56 78 gives 0x12345678.
            for (int ii = 0, jj = 24; ii < 4; ++ii, jj -= 8)
            {
                int b = stream.ReadByte();
                ret |= ((uint)b << jj);
            }
            return ret;
        }

        public static ulong GetUlong(Stream stream)
        {
            ulong ret = 0;
            for (int ii = 0, jj = 56; ii < 8; ++ii, jj -= 8)
            {
                // The byte is widened to ulong before shifting, so shifts of 32 and above keep
                // their bits.
                ulong b = (ulong)stream.ReadByte();
                ret |= b << jj;
            }
            return ret;
        }

        public static string GetNtiString(Stream stream)
        {
            // One length byte (0 to 255) gives the character count; each following byte becomes
            // one char by its code value.
            int len = stream.ReadByte();
            StringBuilder sb = new StringBuilder();
            while (len-- > 0)
            {
                sb.Append((char)stream.ReadByte());
            }
            return sb.ToString();
        }

        // put 
        //
        public static void PutUshort(ushort val, Stream stream)
        {
            stream.WriteByte((byte)(val >> 8));
            stream.WriteByte((byte)(val & 0xFF));
        }

        public static void PutNtiString(string val, Stream stream)
        {
            // ASCII encoding gives one byte per character, so the length byte counts both bytes
            // and characters.
            byte[] bytes = Encoding.ASCII.GetBytes(val);
            int len = bytes.Count();
            stream.WriteByte((byte)len);
            foreach (byte b in bytes)
            {
                stream.WriteByte(b);
            }
        }

        public static void PutUlong(ulong val, Stream stream)
        {
            // Masks each byte from the top down, so 0x0102030405060708 is written 01 02 … 08, the
            // order GetUlong reads.
            stream.WriteByte((byte)((val & 0xFF00000000000000) >> 56));
            stream.WriteByte((byte)((val & 0x00FF000000000000) >> 48));
            stream.WriteByte((byte)((val & 0x0000FF0000000000) >> 40));
            stream.WriteByte((byte)((val & 0x000000FF00000000) >> 32));
            stream.WriteByte((byte)((val & 0x00000000FF000000) >> 24));
            stream.WriteByte((byte)((val & 0x0000000000FF0000) >> 16));
            stream.WriteByte((byte)((val & 0x000000000000FF00) >> 8));
            stream.WriteByte((byte)(val & 0xFF));
        }

        public static void PutUint(uint val, Stream buf)
        {
            buf.WriteByte((byte)(val >> 24));
            buf.WriteByte((byte)((val & 0x00FF0000) >> 16));
            buf.WriteByte((byte)((val & 0x0000FF00) >> 8));
            buf.WriteByte((byte)(val & 0x000000FF));
        }

        public static void PutXrcString(string val, Stream buf)
        {
            // The prefix is the character count; with ASCII this equals the number of bytes
            // written after it.
            buf.WriteByte((byte)val.Length);
            byte[] bytearray = Encoding.ASCII.GetBytes(val);
            buf.Write(bytearray, 0, bytearray.Length);
        }
        public static string GetXrcString(Stream buf)
        {
            int len = buf.ReadByte();
            StringBuilder sb = new StringBuilder();
            // Reads as many bytes as the prefix counts, as PutXrcString writes them.
            while (len-- > 0)
            {
                sb.Append((char)buf.ReadByte());
            }
            return sb.ToString();
        }

        // 24 bit functions used for XCB
        //
        public static int Get24BitInt(Stream str)
        {
            // Three bytes, high first: 01 02 03 gives 0x010203, which is 66051.
            int ret = str.ReadByte() << 16;
            ret |= str.ReadByte() << 8;
            ret |= str.ReadByte();
            return ret;
        }

        public static void Put24BitInt(int Id, Stream str)
        {
            // Only bits 0 to 23 of Id are written; higher bits are dropped by the byte casts.
            str.WriteByte((byte)(Id >> 16));
            str.WriteByte((byte)((Id & 0xFF00) >> 8));
            str.WriteByte((byte)(Id & 0xFF));
        }


        // wide string functions
        //

        public static void PutWideString(string utfString, Stream str)
        {
            // each character is 2 bytes.
            PutUshort((ushort)(utfString.Length * 2), str);
            // Each char goes low byte first: "Hi" is written 00 04 48 00 69 00, where 00 04 is the
            // big-endian byte count.
            foreach (char c in utfString)
            {
                str.WriteByte((byte)(c & 0xff));
                str.WriteByte((byte)(c >> 8));
            }
        }

        public static string GetWideString(Stream str)
        {
            StringBuilder ret = new StringBuilder();

            int length = GetUshort(str);
            int utf_c;
            // The prefix is a byte count, two per character, as PutWideString writes it.
            for (int ii = 0; ii < length / 2; ii++)
            {
                // Reads the low byte, then the high byte, and joins them, reversing PutWideString.
                utf_c = (char)str.ReadByte();
                utf_c = utf_c | ((char)str.ReadByte() << 8);
                ret.Append((char)utf_c);
            }
            return ret.ToString();
        }

        public static int GetUshort(byte[] buffer, int start)
        {
            int ret = 0;
            // The bytes at start and start+1 must lie inside the buffer, else
            // IndexOutOfRangeException is thrown; {0x01, 0x02} at 0 gives 258.
            if (start + 2 <= buffer.Length)
            {
                ret = (buffer[start]) << 8;
                ret |= (buffer[start + 1]);
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
            return ret;
        }

        public static uint GetUint(byte[] buffer, int start)
        {
            uint ret = 0;

            // Needs four bytes from start and reads them high byte first, as GetUint(Stream) does.
            if (start + 4 <= buffer.Length)
            {
                ret = (uint)(buffer[start]) << 24;
                ret |= ((uint)buffer[start + 1]) << 16;
                ret |= ((uint)buffer[start + 2]) << 8;
                ret |= (buffer[start + 3]);
            }
            else
            {
                throw new IndexOutOfRangeException();
            }

            return ret;
        }

        public static string PrintByteArray(byte[] buf)
        {
            StringBuilder strBuilder = new StringBuilder();
            foreach (byte b in buf)
            {
                // Two uppercase hex digits per byte with no separator: {0x0A, 0xFF} gives "0AFF".
                strBuilder.AppendFormat("{0:X2}", b);
            }
            return strBuilder.ToString();
        }
    }
}
