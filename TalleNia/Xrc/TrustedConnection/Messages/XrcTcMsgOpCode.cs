namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Opcodes of the trusted-link messages, sent as the first 16 bits of every header.
    /// XrcTcMsg.OpCode2Type maps each one to its message class, so every value must be distinct.
    /// </summary>
    public enum XrcTcMsgOpCode : ushort
    {
        RegistrationRequest = 0x01,
        RegistrationResponse = 0x02,
        KeepAlive = 0x03,
        WatchSuReg = 0x04,
        SuReg = 0x05,
        WatchCall = 0x06,
        CallInfo = 0x07,
        KeyInfo = 0x08,
        NetCallRequest = 0x09,
        NetCallResponse = 0x0A,
        NetCallDisconnect = 0x0B,
        UnitDereg = 0x0C,
        MassReg = 0x0D,
        FirstVoiceSeen = 0x0E,
        DialString = 0x0F,
        ACK = 0x10,
        NAK = 0x11
    }
}
