using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TalleNia.TorririxPipes.Messages
{
    /// <summary>
    /// A base class for all XSS messages since we know they all share the same headers
    /// </summary>
    public abstract class TorririxStreamingServerMessage
    {
        public const int XSS_SETUP_REQ = 0x0001;
        public const int XSS_SETUP_RSP = 0x0002;
        public const int XSS_ADD_TARGET = 0x0003;
        public const int XSS_TEARDOWN = 0x0004;
        public const int XSS_SERVER_EVENT = 0x0005;
        public const int XSS_DIAL = 0x0006;
        public const int XSS_PLAY_WAV = 0x0007;
        public const int XSS_STOP_WAV = 0x0008;
        public const int XSS_PLAY_WAV_FILE = 0x0009;
        public const int XSS_ACK = 0xFFFF;
        public const int XSS_NAK = 0xFFFE;

        public const byte XSS_SERVER_TYPE_PCM_TO_IPSC = 1;
        public const byte XSS_SERVER_TYPE_GROUP_INTERCONNECT = 2;
        public const byte XSS_SERVER_TYPE_PRIVATE_INTERCONNECT = 3;
        public const byte XSS_SERVER_TYPE_PROMPT_INTERCONNECT = 4;
        public const byte XSS_SERVER_TYPE_PROMPT_TO_GROUP_INTERCONNECT = 5;
        public const byte XSS_SERVER_TYPE_PROMPT_TO_PRIVATE_INTERCONNECT = 6;

        public const int XSS_KEY_MODE_MANUAL = 0;
        public const int XSS_KEY_MODE_VOX = 1;

        public const int XSS_TARGET_TYPE_IPSC = 0;
        public const int XSS_TARGET_TYPE_PCM = 1;

        public const int IPSC_GRP_VOICE_CALL = 0x80;
        public const int IPSC_PVT_VOICE_CALL = 0x81;
        
        public const int TONE_KEY = 0;
        public const int TONE_UNKEY = 1;
        public const int PROMPT_GREETING = 2;
        public const int PROMPT_CONNECTING_PLEASE_WAIT = 3;
        public const int TONE_440_HZ_250_MS = 4;
        public const int TONE_CALL_CONNECTED = 5;
        public const int TONE_CALL_DISCONNECTED = 6;
        public const int PROMPT_ENTER_CALL_TYPE = 7;
        public const int PROMPT_ENTER_CALL_TYPE_DETAILS = 8;
        public const int PROMPT_ENTER_RADIO_ID = 9;
        public const int PROMPT_ENTER_NUMBER = 10;
        public const int PROMPT_DIAL_TIME_EXPIRED = 11;
        public const int PROMPT_CALL_TIME_EXPIRED = 12;
        public const int PROMPT_GOODBYE = 13;
        public const int PROMPT_INVALID_NUMBER = 14;
        public const int PROMPT_RADIO_ID_INVALID = 15;
        public const int PROMPT_PLEASE_TRY_AGAIN = 16;
        public const int PROMPT_ENTER_PIN = 17;
        public const int PROMPT_INVALID_PIN = 18;
        public const int PROMPT_RADIO_NOT_AVAILABLE = 19;
        public const int PROMPT_CALL_ENDED = 20;
        public const int TONE_TELEPHONE_RING = 21;
        public const int TONE_DEKEY = 22;
        public const int TONE_KEYUP = 23;
        public const int TONE_440_HZ_75_MS = 24;

        public const int WAV_DIR_PHONE = 1;
        public const int WAV_DIR_RADIO = 2;
        public const int WAV_DIR_BOTH = 3;


        public const int SESSION_RESPONSE_OK = 1;
        public const int SESSION_RESPONSE_ERROR = 2;
        public const int SESSION_RESPONSE_ALREADY_EXISTS = 3;
        /// <summary>
        /// Longest dial string accepted, in characters.
        /// </summary>
        public const int DIAL_STRING_MAX = 22;

        /// <summary>
        /// Look at the specific message and return its op code
        /// </summary>
        public abstract int OpCode { get; }
        /// <summary>
        /// myMessageId - back storage for MessageId
        /// </summary>
        private int myMessageId;

        /// <summary>
        /// MessageId
        /// </summary>
        public int MessageId
        {
            get { return myMessageId; }
            set { myMessageId = value; }
        }

        /// <summary>
        /// Write the XSS Message Header portion of the message.  All XSS Messages
        /// have this as the header
        /// </summary>
        /// <param name="bw"></param>
        public virtual void Encode(BinaryWriter bw)
        {
            // The header is a 16-bit op code followed by a 32-bit message ID, six bytes in all,
            // written by BinaryWriter in little-endian order.
            bw.Write((UInt16)this.OpCode);
            bw.Write(this.MessageId);
        }

        /// <summary>
        /// decode all the messages using this class
        /// </summary>
        /// <param name="br"></param>
        public virtual void Decode(BinaryReader br)
        {
            // Reads only the message ID; the op code must already have been consumed by the
            // caller.
            this.MessageId = br.ReadInt32();
        }
        /// <summary>
        /// special case where the Message ID and the Op code for this class were already 
        /// decoded from the stream
        /// </summary>
        /// <param name="messageId"></param>
        public virtual void Decode(int messageId)
        {
            // Used when the factory has already read the op code and message ID from the stream.
            this.MessageId = messageId;
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" OP CODE:");
            sb.Append(this.OpCode);
            sb.Append(" MsgID:");
            sb.Append(this.MessageId);

            return sb.ToString();
        }
    }
}
