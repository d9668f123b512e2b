using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Konnetic.Signalling;
using Konnetic.Signalling.Sip;
using Konnetic.Net.Transport;
using TalleNia.Util;
using TalleNia.XmlLogger;

namespace TalleNia.TorririxSip
{
    /// <summary>
    /// TorririxSipServer - Creates a Sip Server and an object to Consolidate a Sip 
    /// Gateway and its Associated Network<->Controller Network Gateway
    /// </summary>
    public class TorririxSipServer
    {
        /// <summary>
        /// INIT_CALL_ID - The string to attribute to a SipClient that was 
        /// created by a newly connected network for AddOp ports
        /// </summary>
        public const string INIT_CALL_ID = "HELLO!";
        /// <summary>
        /// the file name extension for the xml files that make the SipResources
        /// </summary>
        public const string SIP_RESOURCES_FILENAME_EXTENSION = ".resource";

        /// <summary>
        /// SIP_RESOURCES_DATA_LOC - the folder where the xml files for the 
        /// SipResources are located
        /// </summary>
        public static readonly string SIP_RESOURCES_DATA_LOC = System.IO.Path.Combine(TorririxController.PROGRAM_DATA_FOLDER, @"config\sipresources\");
        #region Singleton Object Stuff
        /// <summary>
        /// instance - holder for static reference to this instance
        /// </summary>
        private static TorririxSipServer instance = null;
        /// <summary>
        /// instancelock - lock object to lock instance when using it
        /// </summary>
        private static object instanceLock = new object();

        /// <summary>
        /// GetInstance - static method to return this instance
        /// </summary>
        /// <returns></returns>
        public static TorririxSipServer GetInstance()
        {

            // The first null check skips the lock once the instance exists, so later calls cost no
            // lock.
            if (instance == null)
            {
                lock (instanceLock)
                {
                    // Checked again inside the lock because another thread may have built the
                    // instance while this one waited.
                    if (instance == null)
                    {
                        instance = new TorririxSipServer();
                    }
                }
            }
            return instance;
        }
        #endregion
        /// <summary>
        /// An event published when an incoming Invite has been received
        /// </summary>
        public event SipInviteHandler OnSipInviteReceived;

        /// <summary>
        /// The Base level SIP Layer
        /// </summary>
        private SipCore sipCore;

        /// <summary>
        /// myIsRunning - backing store for IsRunning
        /// </summary>
        private bool myIsRunning;
        /// <summary>
        /// Property returning bool indicating whether this server is currently
        /// running
        /// </summary>
        public bool IsRunning
        {
            get { return myIsRunning; }
            private set { myIsRunning = value; }
        }

        /// <summary>
        /// debug - the reference to the front end for the debug system so we
        /// can just check the debug level for a condition
        /// </summary>
        private TorririxDebug debug = TorririxDebug.GetInstance();


        /// <summary>
        /// resourceTab - the table of IP/Port combinations for a sip gateway.  
        /// This table is important to use because it imposes a policy on each 
        /// IP/Port combination so that only one session at a time may be 
        /// active
        /// </summary>
        private List<TorririxSipResource> resourceTab = new List<TorririxSipResource>();

        /// <summary>
        /// activeSipTab - a table of existing Sip Sessions so we can send all 
        /// the responses/requests to the correct CallId
        /// </summary>
        private Dictionary<string, SipSession> activeSipTab = new Dictionary<string, SipSession>();

        /// <summary>
        /// serverLock - the lock object for locking this objects internals
        /// </summary>
        private object serverLock = new object();
        /// <summary>
        /// private constructor
        /// </summary>
        private TorririxSipServer()
        {
        }

        /// <summary>
        /// This function tells the underlying sip core to begin listening on
        /// the type of transport we might need
        /// </summary>
        public void Start()
        {
            // The SIP core is built and bound only on the first Start, so a later Start reuses the
            // same listener and port.
            if (sipCore == null)
            {
                sipCore = new SipCore();
                // Only the first configured listen port is bound, over UDP, on every local
                // address.
                sipCore.StartListening(
                    new IPEndPoint(
                        IPAddress.Any, 
                        TorririxConfigurationLib.TorririxConfiguration.GetInstance().SipListenPorts[0].Port),
                    TransportProtocol.Udp);
            }
            try
            {
                // Handlers are added on every Start with no check, so calling Start twice without
                // Stop delivers each event twice.
                sipCore.RequestReceived +=
                    new EventHandler<RequestReceivedEventArgs>(OnRequestReceived);
                sipCore.ServerTransactionCreated +=
                    new EventHandler<TransactionEventArgs>(OnTransactionCreated);
                sipCore.TransactionTimedOut +=
                    new EventHandler<TransactionTimeoutEventArgs>(OnTransactionTimeout);
                sipCore.DialogCreated +=
                    new EventHandler<DialogCreatedEventArgs>(OnDialogCreated);
                sipCore.DataReceived +=
                    new EventHandler<DataReceivedEventArgs>(OnDataReceived);
                sipCore.UnmatchedResponseReceived +=
                    new EventHandler<ResponseReceivedEventArgs>(OnUnmatchedResponseReceived);

                // lock the resource table preventing any outbound sessions from
                // trying to find an available gateway while we add all the 
                // gateways from the configuration file.  These gateways must be
                // all set up in master controller before we may use them 
                lock (resourceTab)
                {
                    // add all sip gateways from the configuration file onto the
                    // list of resources
                    foreach (TorririxConfigurationLib.TorririxSipResourceInfo resInfo in
                        TorririxConfigurationLib.TorririxConfiguration.GetInstance().SipResources)
                    {
                        // Each configured gateway becomes one entry keyed by host and port, which
                        // is what the one-call-per-gateway policy is checked against.
                        TorririxSipResource newRes = new TorririxSipResource(
                            resInfo.Host, resInfo.Port, resInfo.Type);
                        resourceTab.Add(newRes);
                        // tell the resource to begin pinging immediately
                        newRes.StartPinging();
                    }
                }
                // we finally got to the end of the function without exceptions
                // so we must be running
                IsRunning = true;
            }
            catch (Exception e)
            {
                // A failure here leaves IsRunning false, but any handlers already added stay
                // attached.
                if (TalleNia.Util.TorririxDebug.GetInstance()[TalleNia.Util.DebugLvl.TORRIRIX_ERR])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error Starting Sip Server {0}", e);
                }
            }
        }
        /// <summary>
        /// These are received responses that didn't have a matching transaction. 
        /// Could be caused by the availability of multiple transport.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnUnmatchedResponseReceived(
            object sender, ResponseReceivedEventArgs args)
        {
            debug.LogLine(DebugLvl.SIP_SVR, args.Response.ToString());
        }

        /// <summary>
        /// not used
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnDataReceived(object sender,
            DataReceivedEventArgs args)
        {
        }

        /// <summary>
        /// not used
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnDialogCreated(object sender,
            DialogCreatedEventArgs args)
        {
        }

        /// <summary>
        /// If this Notification is a BYE or CANCEL, the node that sent it expects a reply.  
        /// This function will give it a reply.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTransactionCreated(
            object sender, TransactionEventArgs args)
        {
            // Only BYE and CANCEL are answered here; other methods created as server transactions
            // get no reply from this handler.
            if (args.Transaction.OriginalRequest.Method == "BYE"
                || args.Transaction.OriginalRequest.Method == "CANCEL")
            {
                // The session is told of the BYE or CANCEL before the 200 OK goes out, so it can
                // shut down while the caller waits.
                lock (activeSipTab)
                {
                    if (activeSipTab.ContainsKey(
                        args.Transaction.OriginalRequest.CallId.CallId))
                    {
                        activeSipTab[
                            args.Transaction.OriginalRequest.CallId.CallId].OnRequestReceived(sender,
                            args.Transaction.OriginalRequest);
                    }
                }
                // The OK is sent even when no session matches the Call-ID, so a stray BYE or
                // CANCEL is still acknowledged.
                sipCore.SendResponse(
                    new SipResponse(args.Transaction.OriginalRequest,
                    SipStatusCode.Ok));
            }
        }

        /// <summary>
        /// When sending a Notification, this gets called if that connection dies.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTransactionTimeout(object sender,
            TransactionTimeoutEventArgs args)
        {
        }
        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnResponseReceived(object sender, ResponseReceivedEventArgs args)
        {
            debug.LogLine(DebugLvl.SIP_SVR, "<-- {0}-{1}", args.Response.CallId, args.Response.StatusCode);
        }
        /// <summary>
        /// this gets called by an object that is intending to make a call onto a 
        /// network from a phone number.  returns the SipOutboundSession associated with 
        /// that call to set up the call and generate SIP Notifications for transmission to 
        /// the network.
        /// </summary>
        /// <returns></returns>
        public SipOutboundSession GetOutboundSession()
        {
            // search for the next available sip gateway resource, lock the table
            // of resources so that no one else can modify the table until we get
            // back.  this function is KEY to the stability of this system in that
            // this is our guarantee to SIP gateways that we will only allow 1 
            // call to exist on an IP/Port combination at any given time.  If two
            // threads come to this point in the function a little bit after one
            // another, only one thread will be able to grab the lock.  It is the
            // responsibility of the other thread to repeat this method in the hopes
            // that this function will either return null (so that that thread can
            // sleep for some time) or will return another valid SipGateway which will
            // have its availability flag set to false so that this process will repeat
            lock (resourceTab)
            {
                // The table lock is held through the whole search and session creation, so two
                // callers can never be handed the same free gateway.
                TorririxSipResource sipRes = GetAvailableSipGateway();
                if (sipRes != null)
                {
                    // this should work because we're only looking at resources that
                    // aren't in-use at the moment.  because we use the policy lock
                    // We can guarantee that no one would be using a sip gateway resource
                    // unless it was available
                    lock (sipRes)
                    {
                        return GetOutboundSession(sipRes);
                    }
                }
                // Null means every gateway is busy or is the loopback test entry; the caller is
                // expected to wait and try again.
                return null;
            }

        }
        /// <summary>
        /// The new session is registered by Call-ID before it is returned, so requests arriving for
        /// it can be routed at once.
        /// </summary>
        private SipOutboundSession GetOutboundSession(TorririxSipResource resource)
        {
            SipOutboundSession client = new SipOutboundSession(this, resource);
            client.OnSessionStateChange += new SipSessionStateHandler(
                OnSessionStateChange);
            lock (activeSipTab)
            {
                // Add throws if the Call-ID is already registered.
                activeSipTab.Add(client.CallId, client);
            }
            return client;
        }

        /// <summary>
        /// Handles each request received: one of a known call goes to its session, an INVITE from a
        /// free gateway opens a new one and a NOTIFY gets 405.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnRequestReceived(
            object sender, RequestReceivedEventArgs args)
        {
            SipRequest req = args.Request;
            // The gateway is identified by the packet's source address, which the sender cannot
            // write as it can its Via header.
            string hostText = args.Sender.Address;
            int port = args.Sender.Port;

            // don't log init messages because they are VERY MANY
            if (args.Request.CallId.CallId != TorririxSipServer.INIT_CALL_ID)
            {
                debug.LogLine(DebugLvl.SIP_SVR, "<-- {0}-{1}", args.Request.CallId, req.Method);
            }

            // Requests for a known Call-ID go to their session; only unknown Call-IDs are treated
            // as new INVITEs or NOTIFYs.
            bool callIdProcessed = false;
            lock (activeSipTab)
            {
                if (activeSipTab.ContainsKey(args.Request.CallId.CallId))
                {
                    callIdProcessed = true;
                    activeSipTab[args.Request.CallId.CallId].OnRequestReceived(sender, args.Request);
                }
            }
            if (!callIdProcessed)
            {
                if (req.Method == "INVITE")
                {
                    TorririxSipInboundSession sipSession = null;
                    TorririxSipResource resource = null;

                    // lock the resource so that no one else may mess with it while 
                    // we decide that we will or will not accept this invite

                    lock (resourceTab)
                    {
                        // A source endpoint not in the table gets Decline.
                        if (FindSipGateway(hostText, port, out resource) != ModifyResult.Ok)
                        {
                            debug.LogLine(DebugLvl.SIP_SVR,
                                "Unknown SIP Host {0}:{1}.  Ignoring Request.",
                                hostText, port);

                            req.SendResponse(SipStatusCode.Decline);
                            return;
                        }

                        // The availability check and the session that takes the gateway hold the
                        // table lock and the resource lock, so an outbound search cannot take the
                        // same gateway meanwhile.
                        lock (resource)
                        {
                            // if the resource isn't available, let the client know
                            if (!resource.IsAvailable)
                            {
                                debug.LogLine(DebugLvl.SIP_SVR,
                                    "Resource not available.");
                                req.SendResponse(SipStatusCode.Decline);
                                return;
                            }
                            // create the Sip Client
                            sipSession = new TorririxSipInboundSession(this, args.Request,  resource);
                        }

                    }

                    ((InviteServerTransaction)req.Transaction).BlockTrying = true;
                    // The automatic 100 Trying is blocked and this one is sent explicitly, once
                    // the gateway is known to be free.
                    req.SendResponse(SipStatusCode.Trying);

                    try
                    {
                        if (debug[DebugLvl.TORRIRIX_CLP])
                        {
                            debug.LogClpLine(sipSession.CallId, null, TorririxConfigurationLib.TorririxCallType.Unknown,
                                "Inbound SIP Session created {0}",
                                sipSession.ToString());
                        }
                        // now register for this client's state changes so we can remove it
                        // when it is done
                        sipSession.OnSessionStateChange += new SipSessionStateHandler(
                            OnSessionStateChange);
                        // add this client to the Call ID table dictionary so we can find it later
                        lock (activeSipTab)
                        {
                            activeSipTab.Add(sipSession.CallId, sipSession);
                        }
                        // register this new call with the outside local node network
                        // if it is a valid call
                        SipInviteHandler handler = OnSipInviteReceived;
                        if (handler != null)
                        {
                            // A session with target 0 is handed to the controller only for a
                            // prompt; otherwise it stays registered but is not announced.
                            if (sipSession.TargetId != 0
                                || sipSession.InviteTargetType == TorririxConfigurationLib.UnitType.Prompt)
                            {
                                handler(sipSession);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (TalleNia.Util.TorririxDebug.GetInstance()[TalleNia.Util.DebugLvl.TORRIRIX_ERR])
                        {
                            TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR,
                                "Error workign with SIP Client {0}", e);
                        }
                        // free the ip:port because there was an error and we didn't
                        // register an actual call by its callid in the registry
                        resource.Free();
                        if (sipSession != null)
                        {
                            // a lot of stuff went wrong since we created an TorririxSipInboundSession and
                            // still are here at the Invite Request Handler.  Log this
                            TorririxConfigurationLib.TorririxCallType type = TorririxConfigurationLib.TorririxCallType.Unknown;
                            switch (sipSession.InviteTargetType)
                            {
                                case TorririxConfigurationLib.UnitType.Group:
                                    type = TorririxConfigurationLib.TorririxCallType.InboundGroup;
                                    break;
                                case TorririxConfigurationLib.UnitType.Su:
                                    type = TorririxConfigurationLib.TorririxCallType.InboundPrivate;
                                    break;
                            }

                            TorririxEventLog.GetInstance().Log(
                                new TorririxConfigurationLib.Logging.EventLogs.TorririxEventLogCallFailedEvent
                                {
                                    Record = TorririxController.CreateCallRecord(sipSession),
                                    Description = e.ToString(),
                                    Time = DateTime.UtcNow
                                });


                            debug.LogLine(DebugLvl.SIP_SVR, 
                                "XIG: Shuttingdown due to Exception in HandleSipInvite. Error:{0}", e);
                            sipSession.RejectRequest();
                            // Setting Shutdown fires OnSessionStateChange, which removes the
                            // session from the Call-ID table.
                            sipSession.State = SipSessionState.Shutdown;
                        }
                    }
                }
                else if (args.Request.Method == "NOTIFY")
                {
                    // NOTIFY outside a known session is refused; any other unmatched method gets
                    // no response.
                    args.Request.SendResponse(SipStatusCode.MethodNotAllowed);
                }
            }
        }
        /// <summary>
        /// This callback gets called when a Sip Client is done and we need to remove its Call-ID from our registry.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="session"></param>
        private void OnSessionStateChange(SipSessionState state, SipSession session)
        {

            // Shutdown is the only state that removes a session; every other state change is
            // ignored here.
            if (state == SipSessionState.Shutdown)
            {
                // guess our client is done
                if (debug[DebugLvl.TORRIRIX_CLP])
                {
                    debug.LogClpLine(session.CallId, null, TorririxConfigurationLib.TorririxCallType.Unknown,
                        "Sip Server deregistering SIP session {0}",
                        session.ToString());

                }

                lock (activeSipTab)
                {
                    // Unsubscribing with a new delegate of the same target and method removes the
                    // existing subscription.
                    session.OnSessionStateChange -= new SipSessionStateHandler(
                        OnSessionStateChange);
                    activeSipTab.Remove(session.CallId);
                }
            }
        }
        /// <summary>
        /// This function service clients if they need a convenient method to reply.
        /// </summary>
        /// <param name="req"></param>
        /// <param name="code"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public void Reply(SipRequest req, SipStatusCode code, string host, int port)
        {
            // The reply goes over UDP straight to the given host and port, bypassing transaction
            // routing.
            sipCore.SendResponseDirect(
                new SipResponse(req, code),
                new DestinationTuple(host, port, TransportProtocol.Udp));
        }
        /// <summary>
        /// This function stops the XIG
        /// </summary>
        public void Stop()
        {
            // IsRunning is cleared before teardown, so it reads false even if unhooking throws.
            IsRunning = false;
            try
            {
                sipCore.RequestReceived -=
                    new EventHandler<RequestReceivedEventArgs>(OnRequestReceived);
                sipCore.ServerTransactionCreated -=
                    new EventHandler<TransactionEventArgs>(OnTransactionCreated);
                sipCore.TransactionTimedOut -=
                    new EventHandler<TransactionTimeoutEventArgs>(OnTransactionTimeout);
                sipCore.DialogCreated -=
                    new EventHandler<DialogCreatedEventArgs>(OnDialogCreated);
                sipCore.DataReceived -=
                    new EventHandler<DataReceivedEventArgs>(OnDataReceived);
                sipCore.UnmatchedResponseReceived -=
                    new EventHandler<ResponseReceivedEventArgs>(OnUnmatchedResponseReceived);

                lock (resourceTab)
                {
                    resourceTab.ForEach(resource => resource.StopPinging());
                    resourceTab.Clear();
                }
            }
            catch (Exception e)
            {
                if (TalleNia.Util.TorririxDebug.GetInstance()[TalleNia.Util.DebugLvl.TORRIRIX_ERR])
                {
                    TorririxDebug.GetInstance().LogLine(DebugLvl.TORRIRIX_ERR, "Error stopping the sip server {0}", e.ToString());
                }
            }
        }
        public void SendDirect(SipMessage msg, System.Net.IPEndPoint ipe)
        {
            // Messages that are neither a response nor a request are silently not sent.
            if (msg is SipResponse)
            {
                sipCore.SendResponseDirect((SipResponse)msg, new DestinationTuple(ipe, TransportProtocol.Udp));
            }
            else if (msg is SipRequest)
            {
                sipCore.SendRequestDirect((SipRequest)msg, new DestinationTuple(ipe, TransportProtocol.Udp));
            }
        }
        public enum ModifyResult
        {
            [System.ComponentModel.Description("Unset")]
            Unset = 0,
            [System.ComponentModel.Description("Ok")]
            Ok,
            [System.ComponentModel.Description("HostPortCombinationInUse")]
            HostPortCombinationInUse,
            [System.ComponentModel.Description("SaveError")]
            SaveError,
            [System.ComponentModel.Description("LoadError")]
            LoadError,
            [System.ComponentModel.Description("DeleteError")]
            DeleteError,
            [System.ComponentModel.Description("DoesNotExist")]
            DoesNotExist,
            [System.ComponentModel.Description("InvalidHost")]
            InvalidHost,
        };
        private bool ResourceExists(IPEndPoint endpoint)
        {
            // check to see if the resource exists already
            // if there are a lot of entries in the list already, it'll be a long
            // time holding the resourceTab lock just to do checking.
            // on the other hand, this is a synchronous method call.  So if its taking a long time, it means that we are also 
            // synchronously blocking a thread somewhere that is asking to add a new Resource
            bool retVal = false;
            lock (resourceTab)
            {
                // Endpoints are compared by their text form, so an address and port written the
                // same way count as a match.
                retVal = resourceTab.Exists(
                        delegate(TorririxSipResource res)
                        { return res.SipEndPoint.ToString() == endpoint.ToString(); }
                );
            }
            return retVal;
        }
        public void FreeSipGateway(TorririxSipResource resource)
        {
            // Only resources marked for removal leave the table here; otherwise this call changes
            // nothing.
            if (resource.IsPendingRemoval)
            {
                // this was a resource that was set to be removed earlier.  Now
                // we can safely get rid of it
                lock (resourceTab)
                {
                    if (resourceTab.Contains(resource))
                    {
                        // Pinging stops before removal, so a dropped gateway leaves no ping
                        // running.
                        resource.StopPinging();
                        resourceTab.Remove(resource);
                    }

                }
            }
        }
        public List<TorririxSipResource> GetAllSipGateways()
        {
            List<TorririxSipResource> completeTab = new List<TorririxSipResource>();
            // lock the whole internals to search through and find
            // the list of sipclients
            lock (resourceTab)
            {
                completeTab.AddRange(
                resourceTab.FindAll(
                    delegate(TorririxSipResource res)
                    { return !res.IsPendingRemoval && res.Host != "127.0.0.1"; } //dont send back the 127.0.0.1 resource there just for tests
                    )
                );
            }
            return completeTab;
        }
        public TorririxSipResource GetAvailableSipGateway()
        {
            lock (resourceTab)
            {
                // The first free gateway in table order wins, so earlier entries in the
                // configuration are taken first.
                foreach (TorririxSipResource res in resourceTab)
                {
                    lock (res)
                    {
                        if (res.IsAvailable && res.Host != "127.0.0.1") // leave the test server out
                        {
                            return res;
                        }
                    }

                }
            }
            return null;
        }
        private ModifyResult FindSipGateway(string host, int port, out TorririxSipResource resource)
        {
            ModifyResult retVal = ModifyResult.Unset;

            resource = null;
            IPAddress ipAddr = null;
            if (!IPAddress.TryParse(host, out ipAddr))
            {
                retVal = ModifyResult.InvalidHost;
            }

            if (retVal == ModifyResult.Unset)
            {
                IPEndPoint sipEndPoint = new IPEndPoint(ipAddr, port);

                lock (resourceTab)
                {
                    retVal = ModifyResult.DoesNotExist;
                    foreach (TorririxSipResource res in resourceTab)
                    {
                        // Endpoint equality compares address and port, so the same host on a
                        // different port is a different gateway.
                        if (res.SipEndPoint.Equals(sipEndPoint))
                        {
                            resource = res;
                            // found it
                            retVal = ModifyResult.Ok;
                            break;
                        }
                    }
                }
            }
            
            return retVal;
        }
        public class SipGatewayConfig
        {
            public string Resources = string.Empty;
        }
        public SipGatewayConfig GetSipGatewayConfig()
        {
            return new SipGatewayConfig()
            {
                Resources = string.Join(",", GetAllSipGateways().ConvertAll<string>((item) => System.IO.Path.GetFileName(item.Filename)))
            };
        }
        public void SaveSipGatewayConfig(SipGatewayConfig config)
        {
            Util.Utilities.RestoreFiles(config.Resources, SIP_RESOURCES_DATA_LOC);
        }

        public int SipGatewayCount
        {
            get
            {
                // Counts the same entries GetAllSipGateways returns, under the same lock.
                lock (resourceTab)
                return resourceTab.Count(
                    (res) => (!res.IsPendingRemoval && res.Host != "127.0.0.1"));
            }
        }

        
    }
}
