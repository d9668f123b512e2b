using System;
using System.Text;
using System.IO;

namespace TalleNia
{
    /// <summary>
    /// Helper class to provide generic methods for performing
    /// byte swaps and other bit operations needed for packing data into the
    /// xcb format.
    /// 
    /// Class also provides methods for transferring data between byte arrays
    /// and streams.
    /// </summary>
    // For unsafe operations
    public unsafe class ByteShift
    {
        /// <summary>
        /// Instance member not needed for Static library style class, so put a
        /// private constructor in here as well.  Clients cannot create instances of
        /// this class (since the constructor is private), and there is no point since
        /// there are no instance members.
        /// </summary>
        private ByteShift()
        {
        }

        #region Bit swapping methods

        /// <summary>
        /// Reverses the two bytes of a 16-bit value in place, so 0x1234 becomes 0x3412; applying it
        /// twice restores the original.
        /// </summary>
        public static void SwapS(short* val)
        {
            byte* addr1 = (byte*)(val);
            byte* addr2 = (byte*)(val) + 1;

            byte tmp = *addr2;

            *addr2 = *addr1;
            *addr1 = tmp;
        }

        /// <summary>
        /// Pins the caller's variable so its address stays fixed while the pointer overload swaps
        /// it.
        /// </summary>
        public static void SwapS(ref short val)
        {
            fixed (short* p = &val)
            {
                SwapS(p);
            }
        }

        /// <summary>
        /// The unsigned overloads reuse the signed swap because only the byte layout matters, not
        /// the sign.
        /// </summary>
        public static void SwapS(ushort* val)
        {
            SwapS((short*)val);
        }
        public static void SwapS(ref ushort val)
        {
            fixed (ushort* p = &val)
            {
                SwapS((short*)p);
            }
        }

        /// <summary>
        /// Reverses all four bytes in place by swapping mirrored pairs (0 with 3, then 1 with 2),
        /// so 0x11223344 becomes 0x44332211.
        /// </summary>
        public static void SwapL(int* val)
        {
            int nIter;

            // The loop runs sizeof(short) times, which is half of sizeof(int); running it over
            // every byte would swap each pair twice and undo the reversal.
            for (nIter = 0; nIter < sizeof(short); nIter++)
            {
                byte* addr1 = (byte*)(val) + nIter;
                byte* addr2 = (byte*)(val) + (sizeof(int) - 1 - nIter);

                byte t = *addr2;

                *addr2 = *addr1;
                *addr1 = t;
            }
        }

        public static void SwapL(ref int val)
        {
            fixed (int* p = &val)
            {
                SwapL(p);
            }
        }

        public static void SwapL(uint* val)
        {
            SwapL((int*)val);
        }

        public static void SwapL(ref uint val)
        {
            fixed (uint* p = &val)
            {
                SwapL(p);
            }
        }

        /// <summary>
        /// Reverses all eight bytes by swapping mirrored pairs; the loop runs sizeof(int) times,
        /// half the width of a long, for the same reason.
        /// </summary>
        public static void Swap64(long* val)
        {
            int nIter;

            for (nIter = 0; nIter < sizeof(int); nIter++)
            {
                byte* addr1 = (byte*)(val) + nIter;
                byte* addr2 = (byte*)(val) + (sizeof(long) - 1 - nIter);

                byte t = *addr2;

                *addr2 = *addr1;
                *addr1 = t;
            }
        }

        public static void Swap64(ref long val)
        {
            fixed (long* p = &val)
            {
                Swap64(p);
            }
        }

        public static void Swap64(ulong* val)
        {
            Swap64((long*)val);
        }

        public static void Swap64(ref ulong val)
        {
            fixed (ulong* p = &val)
            {
                Swap64((long*)p);
            }
        }
        #endregion

        #region Byte Array/Stream copy methods
        // Some convenienece methods for copying a data type into and out
        // of a byte array.

        /// <summary>
        /// Read data from the stream and convert it to a 2 byte unsigned integer
        /// Big Endian
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ushort GetUshort(Stream stream)
        {
            // The first byte read becomes the high byte, which makes the result big-endian. C#
            // evaluates the left operand first, so this order is guaranteed.
            return (ushort)((stream.ReadByte() << 8) | (stream.ReadByte()));
        }

        /// <summary>
        /// Read data from the buffer and convert it to a 2 byte unsigned integer.
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static ushort GetUshort(byte* buf)
        {
            return (ushort)((*buf << 8) | *(buf + 1));
        }

        /// <summary>
        /// Read data from stream and convert it to a 4 byte unsigned integer
        /// Big Endian
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static uint GetUint(Stream stream)
        {
            uint retVal = 0;

            // j starts at 24 and drops by 8 on each pass, so the first byte read ends up in the
            // most significant position.
            for (int i = 0, j = (sizeof(uint) - 1) * 8; i < sizeof(uint); i++, j -= 8)
            {
                retVal |= (uint)(stream.ReadByte() << j);
            }
            return retVal;
        }

        /// <summary>
        /// Read data from the stream and convert it to an 8 byte unsigned integer
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static ulong GetUlong(Stream stream)
        {
            ulong retVal = 0;
            for (int i = 0, j = (sizeof(ulong) - 1) * 8; i < sizeof(ulong); i++, j -= 8)
            {
                // The byte cast keeps the value to 8 bits before the shift, and the widening to
                // ulong lets shifts up to 56 work.
                retVal |= ((ulong)(byte)stream.ReadByte()) << j;
            }
            return retVal;
        }

        /// <summary>
        /// Used to retrieve strings from pc software messages formatted by sendIosString.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static string GetNtiString(Stream stream)
        {
            // A single length byte comes first, so strings can be at most 255 characters. If the
            // stream is at its end, ReadByte returns -1 and the loop never runs.
            int length = stream.ReadByte();
            StringBuilder sb = new StringBuilder();
            while (length-- > 0)
            {
                // Each byte is widened straight to a char, which keeps ASCII text as it is.
                sb.Append((char)(stream.ReadByte()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Write a 2 byte unsigned integer to the stream
        /// Big Endian
        /// </summary>
        /// <param name="val"></param>
        /// <param name="stream"></param>
        public static void PutUshort(ushort val, Stream stream)
        {
            stream.WriteByte((byte)(val >> 8));
            stream.WriteByte((byte)(val & 0x00ff));
        }

        public static void PutNtiString(string val, Stream stream)
        {
            byte[] str = Encoding.ASCII.GetBytes(val);
            // The length is cast to one byte, so the written prefix only matches the data for
            // strings up to 255 bytes long.
            stream.WriteByte((byte)str.Length);

            foreach (byte b in str)
            {
                stream.WriteByte(b);
            }
        }

        public static void PutUlong(ulong val, Stream stream)
        {
            stream.WriteByte((byte)((val & 0xff00000000000000) >> 56));
            stream.WriteByte((byte)((val & 0x00ff000000000000) >> 48));
            stream.WriteByte((byte)((val & 0x0000ff0000000000) >> 40));
            stream.WriteByte((byte)((val & 0x000000ff00000000) >> 32));
            stream.WriteByte((byte)((val & 0x00000000ff000000) >> 24));
            stream.WriteByte((byte)((val & 0x0000000000ff0000) >> 16));
            stream.WriteByte((byte)((val & 0x000000000000ff00) >> 8));
            stream.WriteByte((byte)(val & 0x00000000000000ff));
        }

        /// <summary>
        /// Pins the array so the pointer overload can run over it. start is an offset into buf and
        /// len counts bytes from that offset.
        /// </summary>
        public static int GetCrc16CCITT(byte[] buf, int start, long len)
        {
            fixed (byte* b = &(buf[0]))
            {
                return (GetCrc16CCITT(b, start, len));
            }
        }

        /// <summary>
        /// GetCRC16CCITT calculates the CCITT crc-16 check sum for a given byte array
        /// Refer to the following link: http://en.wikipedia.org/wiki/X.25#FCS
        ///                              http://en.wikipedia.org/wiki/Cyclic_redundancy_check
        /// </summary>
        /// <param name="buf">Byte array of data with which to calculate the check sum</param>
        /// <param name="start">The start location from which to start the calculation. This value must signify the start of the payload.</param>
        /// <param name="len">The length that is to be calulated.</param>
        /// <returns>Returtns the CRC16 CCITT check sum</returns>
        public static int GetCrc16CCITT(byte* buf, int start, long len)
        {
            // The register starts at zero, with polynomial 0x1021 (x^16 + x^12 + x^5 + 1).
            int crc = 0x00000000;
            int polynom = 0x00001021;

            for (int i = 0; i < len; i++)
            {
                byte b = *(buf + i + start);
                for (int j = 0; j < 8; j++)
                {
                    // Bits are taken most significant first. The new data bit is XORed with the
                    // current top register bit to decide whether to apply the polynomial.
                    bool bit = (((b >> (7 - j)) & 1) == 1);
                    bool c15 = (((crc >> 15) & 1) == 1);
                    // crc is an int, so bits above bit 15 collect here; the final mask removes
                    // them.
                    crc <<= 1;

                    if (c15 ^ bit)
                        crc ^= polynom;
                }
            }


            // The 16-bit result is inverted and then masked down to 0..0xFFFF. An empty range (len
            // 0) therefore returns 0xFFFF.
            crc ^= 0xFFFF;
            crc &= 0xFFFF;
            return (crc);
        }

        public static void PutUint(uint val, Stream buf)
        {
            buf.WriteByte((byte)(val >> 24));
            buf.WriteByte((byte)((val & 0xff0000) >> 16));
            buf.WriteByte((byte)((val & 0x00ff00) >> 8));
            buf.WriteByte((byte)(val & 0x0000ff));
        }

        public static void PutXrcString(string val, Stream buf)
        {
            // The length prefix is taken from the character count before ASCII encoding. Each
            // character encodes to one byte, so the prefix and the data agree.
            buf.WriteByte(((byte)val.Length));
            byte[] str = Encoding.ASCII.GetBytes(val);
            buf.Write(str, 0, str.Length);
        }

        /// <summary>
        /// This string does not include a null terminator
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static string GetXrcString(Stream buf)
        {
            int length = buf.ReadByte();
            StringBuilder sb = new StringBuilder();
            // Reads as many bytes as the prefix says, as PutXrcString writes them.
            while (length-- > 0)
            {
                sb.Append((char)buf.ReadByte());
            }

            return sb.ToString();
        }

        public static int Get24BitInt(Stream str)
        {
            // Reads three big-endian bytes, giving a result in the range 0..0xFFFFFF.
            int retVal = str.ReadByte() << 16;
            retVal |= str.ReadByte() << 8;
            retVal |= str.ReadByte();
            return retVal;
        }

        public static void Put24BitInt(int Id, Stream str)
        {
            str.WriteByte((byte)(Id >> 16));
            str.WriteByte((byte)((Id & 0x00FF00) >> 8));
            str.WriteByte((byte)(Id & 0x0000FF));
        }

        public static void PutWideString(string utfString, Stream str)
        {
            // The prefix counts bytes, which is two per UTF-16 character, and is written
            // big-endian.
            PutUshort((ushort)(utfString.Length * 2), str);
            foreach (char c in utfString)
            {
                // The character itself is written low byte first, unlike the big-endian prefix in
                // front of it.
                str.WriteByte((byte)(c & 0x00ff));
                str.WriteByte((byte)(c >> 8));
            }
        }

        public static string GetWideString(Stream str)
        {
            StringBuilder retVal = new StringBuilder();
            char c;
            // The prefix is a byte count, as PutWideString writes it, and each character reads
            // two bytes.
            int length = GetUshort(str);

            for (int i = 0; i < length / 2; i++)
            {
                c = (char)str.ReadByte();
                c = (char)(c | (str.ReadByte() << 8));
                retVal.Append(c);
            }
            return retVal.ToString();
        }

        public static int GetUshort(byte[] buffer, int start)
        {

            int retVal = 0;

            // The bounds check is done before any read, so a short buffer throws instead of
            // returning a partial value.
            if ((start + 2) <= buffer.Length)
            {
                retVal = (buffer[start] << 8);
                retVal = retVal | buffer[start + 1];
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
            return retVal;
        }

        public static uint GetUint(byte[] buffer, int start)
        {
            uint retVal = 0;

            if ((start + 4) <= buffer.Length)
            {
                retVal = ((uint)buffer[start] << 24);
                retVal |= ((uint)buffer[start + 1] << 16);
                retVal |= ((uint)buffer[start + 2] << 8);
                retVal |= ((uint)buffer[start + 3]);

            }
            else
            {
                throw new IndexOutOfRangeException();
            }
            return retVal;
        }

        /// <summary>
        /// Converts a string into a null terminated char array in it's place.
        /// </summary>
        /// <param name="val">string to copy</param>
        /// <param name="buf">destination buffer</param>
        /// <param name="bufLen">Number of elements in the buffer (not sizeof() but the number of chars.</param>
        public static void StringToBuf(string val, char* buf, int bufLen)
        {
            char[] tmp = val.ToCharArray();
            // When val does not fit, it is cut to bufLen - 1 characters, so the null terminator
            // still fits.
            int valLen = val.Length <= bufLen - 1 ? val.Length : bufLen - 1;
            int i;

            for (i = 0; i < valLen; i++)
            {
                buf[i] = tmp[i];
            }
            for (; i < bufLen; i++)
            {
                buf[i] = (char)0;
            }
        }

        /// <summary>
        /// Converts a char array into a string.  If the char array is not null terminated
        /// then the string will be bufLen long.
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="bufLen"></param>
        /// <returns></returns>
        public static string StringFromBuf(char* buf, int bufLen)
        {
            StringBuilder sb = new StringBuilder();
            // Stops at the first null or after bufLen characters, whichever comes first; the
            // length is checked first, so no character past the buffer is read.
            while (((bufLen = bufLen - 1) >= 0) && *buf != 0)
            {
                sb.Append(*buf++);
            }
            return sb.ToString();
        }
        #endregion

        public static string PrintByteArray(byte[] buf)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buf)
            {
                // Each byte becomes two uppercase hex digits with no separator, so {0x0A, 0xFF}
                // gives "0AFF".
                sb.AppendFormat("{0:X2}", b);
            }

            return sb.ToString();
        }
    }
}
