using System;
using System.Collections.Generic;
using System.IO;
using Trident;

namespace NnmMessaging {
    /// <summary>
    /// One message on a stream (TCP or serial line), big-endian:
    ///   opcode      16 bits  (NnmOpCode, the message's OpCode)
    ///   MessageId   32 bits  (a reply carries its request's)
    ///   length      32 bits  (bytes of the body)
    ///   body        the message's fields as NtiNetMsgVisitorEncoder writes them (NtiNetMsgVisitor)
    /// The receiver makes the message class whose OpCode is the frame's opcode (every NtiNetMsg
    /// class of this assembly) and skips a frame whose opcode it does not know.
    /// </summary>
    public static class NtiNetMsgFrame {
        private const int HEADER_LENGTH = 10;

        private static readonly Dictionary<int, Type> msgTypes = FindMessageTypes();

        public static void Write(NtiNetMsg msg, Stream os) {
            NtiNetMsgVisitorEncoder encoder = new NtiNetMsgVisitorEncoder(ByteShift.NtiUtf8, ByteShift.NtiUtf8);
            msg.Accept(encoder);
            byte[] body = encoder.GetBytes();
            MemoryStream frame = new MemoryStream(HEADER_LENGTH + body.Length);
            ByteShift.PutUint16(msg.OpCode, frame);
            ByteShift.PutUint32(msg.MessageId, frame);
            ByteShift.PutUint32(body.Length, frame);
            frame.Write(body, 0, body.Length);
            os.Write(frame.GetBuffer(), 0, (int)frame.Length);
            os.Flush();
        }

        /// <summary>
        /// The next message, or null when the stream ends between two frames.
        /// </summary>
        public static NtiNetMsg Read(Stream ios) {
            while (true) {
                byte[] header = ReadFully(ios, HEADER_LENGTH);
                if (header == null) {
                    return null;
                }
                MemoryStream hs = new MemoryStream(header);
                int opCode = ByteShift.GetUint16(hs);
                int messageId = (int)ByteShift.GetUint32(hs);
                byte[] body = ReadFully(ios, (int)ByteShift.GetUint32(hs)) ?? throw new EndOfStreamException();
                Type type;
                if (msgTypes.TryGetValue(opCode, out type)) {
                    NtiNetMsg msg = (NtiNetMsg)Activator.CreateInstance(type);
                    msg.MessageId = messageId;
                    NtiNetMsgVisitorDecoder decoder = new NtiNetMsgVisitorDecoder(ByteShift.NtiUtf8, ByteShift.NtiUtf8);
                    decoder.Populate(body);
                    msg.Accept(decoder);
                    return msg;
                }
            }
        }

        /// <summary>
        /// Exactly count bytes; null when the stream ends before the first, EndOfStreamException
        /// when it ends after it.
        /// </summary>
        private static byte[] ReadFully(Stream ios, int count) {
            byte[] bytes = new byte[count];
            int read = 0;
            while (read < count) {
                int n = ios.Read(bytes, read, count - read);
                if (n <= 0) {
                    if (read == 0) {
                        return null;
                    }
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return bytes;
        }

        private static Dictionary<int, Type> FindMessageTypes() {
            Dictionary<int, Type> types = new Dictionary<int, Type>();
            foreach (Type type in typeof(NtiNetMsg).Assembly.GetTypes()) {
                if (type.IsSubclassOf(typeof(NtiNetMsg)) && !type.IsAbstract) {
                    types.Add(((NtiNetMsg)Activator.CreateInstance(type)).OpCode, type);
                }
            }
            return types;
        }
    }
}
