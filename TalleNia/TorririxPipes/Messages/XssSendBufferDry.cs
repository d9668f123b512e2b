/*
 * Payload-free event message whose constructor sets its type to SendBufferDry, matching
 * EVENT_TYPE.
 */
namespace TalleNia.TorririxPipes.Messages
{
    public class XssSendBufferDry : XssEvent
    {
        public const XssEventType EVENT_TYPE = XssEventType.SendBufferDry;

        public XssSendBufferDry() 
        {
            this.EventType = XssEventType.SendBufferDry;
        }

    }
}
