/*
 * Dial request carrying a 16-byte server id and a fixed-size ASCII dial string. The string lives
 * only in a zero-padded byte buffer: the property converts it on each get and set, while Encode
 * and Decode move the raw buffer. The field's width on the wire is therefore the buffer's length.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssDial : TorririxStreamingServerMessage
    {
        #region Public Members

        public byte[] ServerId = new byte[16];

        private byte[] dialBytes = new byte[DIAL_STRING_MAX];

        public string DialString
        {
            get
            {
                StringBuilder str = new StringBuilder();

                // Stops at the first zero byte; a buffer with no zero yields all of its bytes.
                for (int i = 0; i < dialBytes.Length; i++)
                {
                    if (dialBytes[i] != 0x0)
                        str.Append((char)dialBytes[i]);
                    else
                        break;
                }

                return str.ToString();
            }
            set
            {
                // Clearing first leaves no tail of a longer earlier value. Values longer than
                // DIAL_STRING_MAX bytes are cut to fit.
                Array.Clear(dialBytes, 0, dialBytes.Length);

                byte[] strBytes = ASCIIEncoding.ASCII.GetBytes(value);

                Array.Copy(strBytes, dialBytes, (dialBytes.Length < strBytes.Length) ? dialBytes.Length : strBytes.Length);
            }
        }
        #endregion

        #region Operators
        public override void Encode(BinaryWriter bw)
        {
            base.Encode(bw);

            bw.Write(ServerId);
            bw.Write(dialBytes);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);

            ServerId = br.ReadBytes(16);
            dialBytes = br.ReadBytes(DIAL_STRING_MAX);

        }

        public override int OpCode
        {
            get { return XssDial.OP_CODE; }
        }
        #endregion

        #region constants

        public const int OP_CODE = XSS_DIAL;

        #endregion



    }
}
