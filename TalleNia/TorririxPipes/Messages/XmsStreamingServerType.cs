/*
 * Gives each kind of streaming server a one-byte value taken from the server-type constants of
 * TorririxStreamingServerMessage, so a setup request can carry the kind as one byte.
 */
namespace TalleNia.TorririxPipes.Messages
{
    /// <summary>
    /// The kinds of streaming server a setup request asks for
    /// </summary>
    public enum XmsStreamingServerType : byte
    {
        /// <summary>
        /// Each constant must fit in a byte, since byte is the enum's underlying type.
        /// </summary>
        xmsXssServerTypePcmToIpscSocket = TorririxStreamingServerMessage.XSS_SERVER_TYPE_PCM_TO_IPSC,
        xmsXssServerTypeDuplexGroup = TorririxStreamingServerMessage.XSS_SERVER_TYPE_GROUP_INTERCONNECT,
        xmsXssServerTypeDuplexPrivate = TorririxStreamingServerMessage.XSS_SERVER_TYPE_PRIVATE_INTERCONNECT,
        xmsXssServerTypePromptPcmToPcmSocket = TorririxStreamingServerMessage.XSS_SERVER_TYPE_PROMPT_INTERCONNECT,
        xmsXssServerTypePromptGroupSocket = TorririxStreamingServerMessage.XSS_SERVER_TYPE_PROMPT_TO_GROUP_INTERCONNECT,
        xmsXssServerTypePromptPrivateSocket = TorririxStreamingServerMessage.XSS_SERVER_TYPE_PROMPT_TO_PRIVATE_INTERCONNECT
    }
}
