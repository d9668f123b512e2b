namespace TalleNia.TorririxPipes.Messages
{
    /// <summary>
    /// Codec of the audio a streaming server event came from, sent as one byte
    /// </summary>
    public enum XssCodecType : byte
    {
    }
}
