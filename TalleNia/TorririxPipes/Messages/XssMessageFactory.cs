using System;
using System.Collections.Generic;
using System.IO;

using TalleNia.Util;

namespace TalleNia.TorririxPipes.Messages
{
    public class XssMessageFactory
    {
        /// <summary>
        /// reference to the front end debug system
        /// </summary>
        private TorririxDebug debug = TorririxDebug.GetInstance();
        /// <summary>
        /// Static constructor: registers the setup message types in msgTab
        /// </summary>
        static XssMessageFactory()
        {
            // Only these two op codes are registered; ParseMessage dispatches through its own
            // switch instead.
            msgTab = new Dictionary<int, Type>();
            msgTab.Add(TorririxStreamingServerMessage.XSS_SETUP_REQ, typeof(XssSetupRequest));
            msgTab.Add(TorririxStreamingServerMessage.XSS_SETUP_RSP, typeof(XssSetupPcmToIpscResp));

        }
        /// <summary>
        /// the table of all message types
        /// </summary>
        static Dictionary<Int32, Type> msgTab;
        /// <summary>
        /// this is the function called externally to parse a stream buffer into 
        /// a TorririxStreamingServerMessage.  It will be of the correct type.  If it 
        /// is not of the correct type, it will return null
        /// </summary>
        /// <param name="buf">a stream filled with data</param>
        /// <returns>a specific TorririxStreamingServerMessage if the buffer is properly 
        /// formatted or null if it isn't</returns>
        public TorririxStreamingServerMessage ParseMessage(Stream buf)
        {
            BinaryReader br = new BinaryReader(buf);
            // The op code is the first two bytes of every message; an unknown op code returns null
            // without reading further.
            int opCode = br.ReadUInt16();
            int messageId;
            TorririxStreamingServerMessage msg = null;

            switch (opCode)
            {
                case TorririxStreamingServerMessage.XSS_SETUP_REQ:
                    // A setup request carries a 16-bit message ID and server type, while other
                    // messages read a 32-bit ID.
                    messageId = br.ReadUInt16();
                    int serverType = br.ReadUInt16();
                    // Server types other than PCM-to-IPSC give null, with the rest of the stream
                    // left unread.
                    switch (serverType)
                    {
                        case TorririxStreamingServerMessage.XSS_SERVER_TYPE_PCM_TO_IPSC:
                            msg = new XssSetupPcmToIpsc();
                            ((XssSetupPcmToIpsc)msg).Decode(messageId, br);
                            break;
                    }
                    break;
                case TorririxStreamingServerMessage.XSS_SETUP_RSP:
                    msg = new XssSetupPcmToIpscResp();
                    msg.Decode(br);
                    break;
                case TorririxStreamingServerMessage.XSS_TEARDOWN:
                    msg = new XssTeardown();
                    msg.Decode(br);
                    break;
                case TorririxStreamingServerMessage.XSS_SERVER_EVENT:
                    // Server events carry a 32-bit message ID and then a one-byte event type;
                    // unknown event types give null.
                    messageId = br.ReadInt32();
                    byte xssEventType = br.ReadByte();
                    switch ((XssEventType)xssEventType)
                    {
                        case XssEventType.LostPcmAudio:
                            msg = new XssLostPcmAudio();
                            ((XssLostPcmAudio)msg).Decode(messageId, br);
                            break;
                        case XssEventType.SendBufferDry:
                            msg = new XssSendBufferDry();
                            ((XssSendBufferDry)msg).Decode(messageId, br);
                            break;
                        case XssEventType.PhoneDtmf:
                            msg = new XssPhoneDtmfEvent();
                            ((XssPhoneDtmfEvent)msg).Decode(messageId, br);
                            break;
                    }
                    break;
                case TorririxStreamingServerMessage.XSS_ACK:
                    msg = new XssAck();
                    msg.Decode(br);
                    break;
                case TorririxStreamingServerMessage.XSS_NAK:
                    msg = new XssNak();
                    msg.Decode(br);
                    break;
                case TorririxStreamingServerMessage.XSS_ADD_TARGET:
                    // An add-target message is recognised but not decoded, so it also returns
                    // null.
                    break;
            }
            if( msg != null)
                debug.LogLine(Util.DebugLvl.NPS_MSG, "{0}", msg.ToString());
            return msg;

        }
        
    }
}
