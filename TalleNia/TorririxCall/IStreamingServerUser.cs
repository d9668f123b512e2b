using TalleNia.TorririxPipes.Messages;

namespace TalleNia.TorririxCall
{
    /// <summary>
    /// A session that owns a streaming server and takes its events
    /// </summary>
    public interface IStreamingServerUser
    {
        byte[] StreamingServerId { get; }

        void OnStreamingServerMessage(TorririxStreamingServerMessage msg);
    }
}
