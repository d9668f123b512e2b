/*
 * Gives each message kind the number that NtiNetMsgFrame writes as a frame's 16-bit opcode and
 * looks up on receipt to pick the class to build. Each message class returns one of these as its
 * OpCode. At start-up FindMessageTypes adds every concrete message class to a Dictionary keyed by
 * that value, so two classes sharing a number make Dictionary.Add throw inside the static
 * initializer, and NtiNetMsgFrame becomes unusable. The numbers are grouped in blocks of ten by
 * area, which leaves gaps free for new messages.
 */
namespace NnmMessaging {
    /// <summary>
    /// Message opcodes (int constants, so a switch on NtiNetMsg.OpCode takes them as labels).
    /// Each message's OP_CODE is its entry here. 67, 0x8000|67 and 168 are taken by
    /// NnmXrtInfoResp, NnmXrtInfoRespSr14 and rtd.NnmFindUserRequest.
    /// </summary>
    public class NnmOpCode {
        /// <summary>
        /// Values must fit the unsigned 16-bit header field; the highest one in use, 0x8000|67 =
        /// 32768 + 67 = 32835, is below 65536.
        /// </summary>
        public const int Ack = 1;
        public const int Nak = 2;
        public const int Login = 3;
        public const int LoginToken = 4;
        public const int RebootStatusReq = 5;
        public const int RebootStatusResp = 6;

        public const int GetConfig = 10;
        public const int TorririxConfigReturn = 11;
        public const int TorririxConfigSave = 12;
        public const int Reboot = 13;
        public const int TimeGet = 14;
        public const int TimeReturn = 15;
        public const int TimeSet = 16;
        public const int NtiInfoRequest = 17;
        public const int NtiInfoResp = 18;
        public const int EventLogClear = 19;
        public const int TorririxTransmitLoggerClear = 20;

        public const int TorririxSiteStatusReq = 30;
        public const int TorririxSiteStatusResp = 31;
        public const int TorririxGatewayStatusReq = 32;
        public const int TorririxGatewayStatusResp = 33;
        public const int TorririxVoicePromptListReq = 34;
        public const int TorririxVoicePromptListResp = 35;
        public const int TorririxVoicePromptDelete = 36;
        public const int TorririxFirmwareFileListReq = 37;
        public const int TorririxFirmwareFileListResp = 38;
        public const int TorririxFirmwareRemove = 39;
        public const int TorririxFirmwareFileUpgrade = 40;

        public const int UserRolesReq = 50;
        public const int UserRolesResp = 51;
        public const int UserRolesSave = 52;
        public const int SignedUserRoleReq = 53;
        public const int SignedUserRoleResp = 54;

        /// <summary>
        /// The transfer messages after FileXferReq and FileXferReqPath identify their transfer by a
        /// 32-bit FileTransferId in the body.
        /// </summary>
        public const int FileXferReq = 80;
        public const int FileXferReqPath = 81;
        public const int FileXferReady = 82;
        public const int FileXferHeader = 83;
        public const int FileXferData = 84;
        public const int FileXferAbort = 85;

        // File types carried by NnmFileXferReq.FileType, not opcodes of messages.
        public const int TorririxFirmwareFileReceive = 100;
        public const int TorririxVoicePromptFileReceive = 101;
        public const int NtifileRequest = 102;
        public const int TorririxEventLogRequest = 103;
        public const int TorririxCallLogRequest = 104;
    }
}
