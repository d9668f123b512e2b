/*
 * Reads and writes big-endian unsigned 16- and 32-bit integers and length-prefixed strings on a
 * stream. A string is written as a 16-bit byte count from PutUint16, followed by its bytes in
 * NtiUtf8, which emits no byte-order mark. GetString reads the same layout back.
 */
using System;
using System.IO;
using System.Text;

namespace Trident {
    /// <summary>
    /// Big-endian number helpers for the network manager's streams.
    /// </summary>
    public class ByteShift {
        public static readonly Encoding NtiUtf8 = new UTF8Encoding(false);

        private ByteShift() {
        }

        public static void PutUint32(long val, Stream os) {
            // Only the low 32 bits of val are written, high byte first: 0x01020304 goes out as 01
            // 02 03 04.
            os.WriteByte((byte)(val >> 24));
            os.WriteByte((byte)(val >> 16));
            os.WriteByte((byte)(val >> 8));
            os.WriteByte((byte)val);
        }

        public static long GetUint32(Stream ios) {
            // C# evaluates operands left to right, so the first 16 bits read become the high half.
            return ((long)GetUint16(ios) << 16) | (long)GetUint16(ios);
        }

        public static void PutUint16(int val, Stream os) {
            os.WriteByte((byte)(val >> 8));
            os.WriteByte((byte)val);
        }

        public static int GetUint16(Stream ios) {
            int high = ios.ReadByte();
            int low = ios.ReadByte();
            // ReadByte returns -1 at the end of the stream, so a stream holding fewer than two
            // bytes makes low -1.
            if (low < 0) {
                throw new EndOfStreamException();
            }
            return (high << 8) | low;
        }
    }

    /// <summary>
    /// Strings on the network manager's streams: a 16-bit byte count, then the UTF-8 bytes.
    /// </summary>
    public class StringByteShift {
        private StringByteShift() {
        }

        public static void PutString(String val, Stream os) {
            byte[] bytes = ByteShift.NtiUtf8.GetBytes(val ?? "");
            // The count field carries only the low 16 bits of the byte length.
            ByteShift.PutUint16(bytes.Length, os);
            os.Write(bytes, 0, bytes.Length);
        }

        public static String GetString(Stream ios) {
            byte[] bytes = new byte[ByteShift.GetUint16(ios)];
            int read = 0;
            // Stream.Read may return fewer bytes than were asked for, so the loop repeats until
            // the buffer is full; a return of 0 means the stream ended early.
            while (read < bytes.Length) {
                int n = ios.Read(bytes, read, bytes.Length - read);
                if (n <= 0) {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return ByteShift.NtiUtf8.GetString(bytes);
        }
    }
}
