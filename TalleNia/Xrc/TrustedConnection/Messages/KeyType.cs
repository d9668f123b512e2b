namespace TalleNia.Xrc.TrustedConnection.Messages
{
    /// <summary>
    /// Key state of a radio in XrcTcKeyInfo, sent as one byte.
    /// </summary>
    public enum KeyType : byte
    {
        Dekey = 0,
        Keyup = 1
    }
}
