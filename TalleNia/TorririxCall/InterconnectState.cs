/*
 * Lists the states an interconnect call can hold; the inbound sessions switch to Incall once an
 * XRC site reply arrives.
 */
namespace TalleNia.TorririxCall
{
    /// <summary>
    /// States of an interconnect call
    /// </summary>
    public enum InterconnectState
    {
        Idle,
        WaitingForStreamingServerReply,
        WaitingForXrcSiteReply,
        WaitingForPhoneNumber,
        WaitingForUserAnswer,
        Incall,
        LastSiteLeftCall,
        NoPermission,
        RadioDidNotAnswer,
        DtmfShutdownSequenceDetected,
        RadioRoamed,
        InformXrcNoResources
    }
}
