/*
 * Payload-free event message whose constructor sets its type to LostPcmAudio, matching EVENT_TYPE.
 */
namespace TalleNia.TorririxPipes.Messages
{
    public class XssLostPcmAudio : XssEvent
    {
        public const XssEventType EVENT_TYPE = XssEventType.LostPcmAudio;

        public XssLostPcmAudio()
        {
            this.EventType = XssEventType.LostPcmAudio;
        }
    }
}
