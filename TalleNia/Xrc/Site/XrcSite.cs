using System;
using TalleNia.Util;
using TalleNia.Xrc.TrustedConnection;
using TalleNia.Xrc.TrustedConnection.Messages;

namespace TalleNia.Xrc.Site
{
    public delegate void XrcTcMessageHandler(object sender, XrcTcMsg msg);
    public delegate void SiteConnectionHandler(XrcSite site, SiteConnectionStatus status);

    /// <summary>
    /// One configured radio site. On every new link it registers, then asks the site to report
    /// registrations and calls; Connected is raised once the site has answered the registration.
    /// Messages from the site arrive on OnTcMessage with the site as sender, replies to
    /// transactions on the transaction.
    /// </summary>
    public class XrcSite
    {
        private readonly XrcTrustedNetServer server;
        private readonly string alias;
        private readonly object statusLock = new object();
        private XrcTrustedNetServer.XrcTcTrans registration;
        private volatile bool isConnected;
        // Set once a loss or a failed attempt has been reported, so retries do not report it again.
        private bool isErrorReported;

        public event XrcTcMessageHandler OnTcMessage;
        public event SiteConnectionHandler OnSiteConnection;

        public XrcSite(int networkId, int siteId, string alias, string host, int port)
        {
            this.alias = alias;
            server = new XrcTrustedNetServer(networkId, siteId, host, port);
            server.OnLink += OnLink;
            server.OnMessage += OnMessage;
        }

        public int NetworkId
        {
            get { return server.NetworkId; }
        }

        public int SiteId
        {
            get { return server.SiteId; }
        }

        /// <summary>
        /// The configured host, as given.
        /// </summary>
        public string HostAddress
        {
            get { return server.Host; }
        }

        public int Port
        {
            get { return server.Port; }
        }

        public string Key
        {
            get { return NetworkId + "-" + SiteId; }
        }

        public bool IsConnected
        {
            get { return isConnected; }
        }

        /// <summary>
        /// Returns at once; the site keeps connecting by itself until Disconnect.
        /// </summary>
        public void Connect()
        {
            server.Start();
        }

        /// <summary>
        /// Closes the link for good. No event follows.
        /// </summary>
        public void Disconnect()
        {
            server.Stop();
            lock (statusLock)
            {
                registration = null;
                isConnected = false;
            }
        }

        /// <summary>
        /// Throws when the link is down.
        /// </summary>
        public void Send(XrcTcMsg msg)
        {
            server.Send(msg);
        }

        public XrcTrustedNetServer.XrcTcTrans GetTransaction()
        {
            return server.GetTransaction();
        }

        private void OnLink(XrcTrustedNetServer sender, bool isUp)
        {
            if (isUp)
            {
                XrcTrustedNetServer.XrcTcTrans trans = server.GetTransaction();
                trans.OnTransResult += OnRegistrationResult;
                lock (statusLock)
                {
                    registration = trans;
                }
                TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_REG, "XRC Site:{0} registering", Key);
                trans.Send(new XrcTcRegReq());
                return;
            }

            SiteConnectionStatus status;
            lock (statusLock)
            {
                registration = null;
                if (isConnected)
                {
                    isConnected = false;
                    isErrorReported = true;
                    status = SiteConnectionStatus.Disconnected;
                }
                else if (isErrorReported == false)
                {
                    isErrorReported = true;
                    status = SiteConnectionStatus.Error;
                }
                else
                {
                    return;
                }
            }
            XrcTrustedNetServer.RaiseEach(OnSiteConnection, "site connection", this, status);
        }

        private void OnRegistrationResult(XrcTrustedNetServer.XrcTcTrans trans, XrcTrustedNetServer.XrcTcTransResult result)
        {
            if (result == XrcTrustedNetServer.XrcTcTransResult.Waiting)
            {
                return;
            }
            lock (statusLock)
            {
                // A reply or timeout of an earlier link's registration.
                if (trans != registration)
                {
                    return;
                }
                registration = null;
            }

            if (result != XrcTrustedNetServer.XrcTcTransResult.Complete || trans.Received is XrcTcRegResp == false)
            {
                server.DropLink(String.Format("registration failed: {0} {1}", result, trans.Received));
                return;
            }

            try
            {
                server.Send(new XrcTcWatchReg());
                server.Send(new XrcTcWatchCall());
            }
            catch (Exception e)
            {
                TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_REG, "XRC Site:{0} watch request failed: {1}", Key, e.Message);
                return;
            }

            lock (statusLock)
            {
                isConnected = true;
                isErrorReported = false;
            }
            TorririxDebug.GetInstance().LogLine(DebugLvl.XRC_REG, "XRC Site:{0} registered", Key);
            XrcTrustedNetServer.RaiseEach(OnSiteConnection, "site connection", this, SiteConnectionStatus.Connected);
        }

        private void OnMessage(XrcTrustedNetServer sender, XrcTcMsg msg)
        {
            XrcTrustedNetServer.RaiseEach(OnTcMessage, "site message", this, msg);
        }

        public override string ToString()
        {
            return String.Format("Site:{0} Alias:{1} Host:{2}:{3} Connected:{4}", Key, alias, HostAddress, Port, IsConnected);
        }
    }
}
