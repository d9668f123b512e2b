namespace TalleNia.TorririxPipes.Messages
{
    /// <summary>
    /// Streaming server event types, sent as one byte
    /// </summary>
    public enum XssEventType : byte
    {
        LostPcmAudio = 1,
        SendBufferDry = 2,
        PhoneDtmf = 3,
        MaxCallTimeExceeded = 4
    }
}
