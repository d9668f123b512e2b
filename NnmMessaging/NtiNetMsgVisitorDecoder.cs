/*
 * Reads a message body from the byte array last given to Populate, answering each primitive call
 * of NtiNetMsgVisitor with the next bytes and ignoring the value passed in. Populate must come
 * before Accept. The stream position carries over from one field to the next, so one Populate
 * serves one message.
 */
using System.IO;
using System.Text;
using Trident;

namespace NnmMessaging {
    /// <summary>
    /// Reads the bytes given to Populate into the fields of the messages or elements that Accept
    /// it; running short of bytes throws EndOfStreamException.
    /// </summary>
    public class NtiNetMsgVisitorDecoder : NtiNetMsgVisitor {
        private MemoryStream ios = new MemoryStream();

        public NtiNetMsgVisitorDecoder(Encoding encoding, Encoding i18nEncoding) : base(encoding, i18nEncoding) {
        }

        public void Populate(byte[] data) {
            ios = new MemoryStream(data);
        }

        protected override bool Decoding {
            get { return true; }
        }

        protected override int Int(int val) {
            return (int)ByteShift.GetUint32(ios);
        }

        protected override bool Bool(bool val) {
            return Read(1)[0] != 0;
        }

        /// <summary>
        /// A length whose top bit is set reads as a negative number and makes the array allocation
        /// throw.
        /// </summary>
        protected override byte[] Bytes(byte[] val) {
            return Read(Int(0));
        }

        protected override string Str(string val, Encoding enc) {
            return enc.GetString(Read(ByteShift.GetUint16(ios)));
        }

        private byte[] Read(int count) {
            byte[] bytes = new byte[count];
            if (ios.Read(bytes, 0, count) != count) {
                throw new EndOfStreamException();
            }
            return bytes;
        }
    }
}
