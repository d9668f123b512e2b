/*
 * Appends each field that NtiNetMsgVisitor passes to an in-memory stream and returns the value
 * unchanged, so the assignments in each Visit leave the message as it was. GetBytes copies
 * everything written so far.
 */
using System.IO;
using System.Text;
using Trident;

namespace NnmMessaging {
    /// <summary>
    /// Writes the fields of the messages or elements that Accept it; GetBytes gives them all.
    /// </summary>
    public class NtiNetMsgVisitorEncoder : NtiNetMsgVisitor {
        private readonly MemoryStream os = new MemoryStream();

        public NtiNetMsgVisitorEncoder(Encoding encoding, Encoding i18nEncoding) : base(encoding, i18nEncoding) {
        }

        public byte[] GetBytes() {
            return os.ToArray();
        }

        protected override bool Decoding {
            get { return false; }
        }

        protected override int Int(int val) {
            ByteShift.PutUint32(val, os);
            return val;
        }

        protected override bool Bool(bool val) {
            os.WriteByte((byte)(val ? 1 : 0));
            return val;
        }

        protected override byte[] Bytes(byte[] val) {
            Int(val.Length);
            os.Write(val, 0, val.Length);
            return val;
        }

        /// <summary>
        /// A null string is sent as zero bytes but returned as null, so the message keeps its null,
        /// while the decoder reads it back as an empty string.
        /// </summary>
        protected override string Str(string val, Encoding enc) {
            byte[] bytes = enc.GetBytes(val ?? "");
            ByteShift.PutUint16(bytes.Length, os);
            os.Write(bytes, 0, bytes.Length);
            return val;
        }
    }
}
