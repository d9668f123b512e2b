/*
 * Shared base for private interconnect calls in both directions, adding DTMF handling to the
 * interconnect session. While in call, each completed DTMF digit from the streaming server is
 * recorded as overdial. When DTMF hangup is enabled, every DTMF event also goes to a watcher for
 * the configured hangup sequence, and a match sets the interconnect state to
 * DtmfShutdownSequenceDetected. Calls of this kind are always time limited.
 */
using System.Collections.Generic;
using TalleNia.Xrc.Site;
using TalleNia.TorririxPipes.Messages;
using TorririxConfigurationLib;
using TalleNia.TorririxSip;
using TalleNia.Util;
using TalleNia.Xrc.TrustedConnection.Messages;

namespace TalleNia.TorririxCall
{
    public abstract class TorririxPrivateInterconnectSession : TorririxInterconnectSession
    {
        /// <summary>
        /// Each session gets its own watcher, built from the hangup sequence configured when the
        /// session is created.
        /// </summary>
        private TorririxDtmfWatcher CallTerminate = new TorririxDtmfWatcher(TorririxConfigurationLib.TorririxConfiguration.GetInstance().HangupSequence);

        protected TorririxPrivateInterconnectSession(SipOutboundSession sipOutboundSession, int sourceId, int unitId, UnitType unitType, XrcSite xrcSite, int assignedIpscOutPort)
            : base(sipOutboundSession, sourceId, unitId, unitType, xrcSite, assignedIpscOutPort)
        {

        }

        /// <summary>
        /// The inbound form wraps its single site in a list for the base constructor.
        /// </summary>
        protected TorririxPrivateInterconnectSession(TorririxSipInboundSession sipInboundSession, int sourceId, UnitType unitType, XrcSite site)
            : base(sipInboundSession, sourceId, unitType, new List<XrcSite> { site })
        {
        }

        protected override void ProcessStreamingServerMessage(TorririxStreamingServerMessage msg)
        {
            // Streaming server messages are ignored unless the session is in call.
            if (State == TorririxSessionState.Incall)
            {
                XssPhoneDtmfEvent dtmf = msg as XssPhoneDtmfEvent;
                // Only end events are recorded, so each key press adds one digit rather than two.
                if (dtmf != null && dtmf.End)
                {
                    if (debug[DebugLvl.TORRIRIX_CLP])
                    {
                        debug.LogClpLine(sipSession.CallId, this.CallId, TorririxCallType.InboundPrivate, "dtmf.TelephoneEvent : {0}", dtmf.TelephoneEvent.ToString());
                    }
                    this.OverDialed.Add(dtmf.TelephoneEvent.ToString());
                }

                if (dtmf != null)
                {
                    if (TorririxConfiguration.GetInstance().IsDtmfHangupEnabled == true)
                    {
                        // An end event is passed as End, any other event as Start.
                        if (CallTerminate.HandleButtonEvent(dtmf.TelephoneEvent, dtmf.End ? DtmfPressEventType.End : DtmfPressEventType.Start) == true)
                        {
                            this.IctState.Value = InterconnectState.DtmfShutdownSequenceDetected;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Private interconnect calls are always subject to the call time limit.
        /// </summary>
        protected override bool IsCallTimeLimited()
        {
            return true;
        }

    }
}
