/*
 * Owns listening and the list of connections. Start opens the TCP listener with its accept thread
 * and, if possible, a serial connection; each new NtiConnection is added to the list before it is
 * started. Connections call back into Authorize, LoggedIn, AnswerRebootStatus and Closed, which
 * raise the public events and send replies. Raise returns its args, so values the handlers set
 * (IsAuthorized, the token, IsRebooting) are read after they ran. Stop shuts the listener, closes
 * each listed connection, then the serial port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NnmMessaging.auth;

namespace NnmMessaging.Connections {
    /// <summary>
    /// The network manager's server: accepts clients on AcceptSocketPort over TCP, and on the
    /// serial line ComPort where that port opens. Each client is an NtiConnection that must log in
    /// (OnAuthRequest, OnBeforeTokenIssued) before OnNtiConnection announces it.
    /// </summary>
    public class NtiServerNetManager {
        /// <summary>
        /// Guarded by its own lock, because the accept thread, Start and connection threads calling
        /// Closed all change it.
        /// </summary>
        private readonly List<NtiConnection> connections = new List<NtiConnection>();
        private TcpListener listener;
        private SerialPort serialPort;

        public event EventHandler<NtiAuthRequestEventArgs> OnAuthRequest;
        public event EventHandler<NtiOnBeforeTokenEventArgs> OnBeforeTokenIssued;
        public event EventHandler<NtiConnectionEventArgs> OnNtiConnection;
        public event EventHandler<NtiRebootStatusRequestEventArg> OnRebootStatusRequest;

        /// <summary>
        /// The TCP port; 0 picks a free one, which this gives after Start.
        /// </summary>
        public int AcceptSocketPort { get; set; }

        /// <summary>
        /// The serial port (e.g. "COM1") clients may also use; null for none.
        /// </summary>
        public string ComPort { get; set; }

        public void Start() {
            listener = new TcpListener(IPAddress.Any, AcceptSocketPort);
            listener.Start();
            // Reads back the port actually bound, which differs from the one asked for when
            // AcceptSocketPort was 0.
            AcceptSocketPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true, Name = "NtiServerNetManager accept" }.Start();

            if (ComPort != null) {
                try {
                    serialPort = new SerialPort(ComPort);
                    serialPort.Open();
                    // The serial line is a single connection; once it closes, nothing in this
                    // class opens another one.
                    AddConnection(new NtiConnection(this, serialPort.BaseStream, ComPort));
                } catch (Exception e) {
                    serialPort = null;
                    Console.WriteLine("Network manager: serial port {0} not opened, TCP only. {1}", ComPort, e.Message);
                }
            }
        }

        public void Stop() {
            listener.Stop();
            List<NtiConnection> open;
            lock (connections) {
                // The list is copied because Close calls Closed, which takes this lock and removes
                // from the list.
                open = new List<NtiConnection>(connections);
            }
            foreach (NtiConnection connection in open) {
                connection.Close();
            }
            if (serialPort != null) {
                serialPort.Close();
            }
        }

        private void AcceptClients() {
            while (true) {
                TcpClient client;
                try {
                    client = listener.AcceptTcpClient();
                } catch (Exception) {
                    // Stop makes AcceptTcpClient throw, and that ends this thread.
                    return;
                }
                // Disables Nagle's algorithm so small frames go out at once.
                client.NoDelay = true;
                AddConnection(new NtiConnection(this, client.GetStream(), client.Client.RemoteEndPoint.ToString()));
            }
        }

        private void AddConnection(NtiConnection connection) {
            lock (connections) {
                // The connection is listed before it starts, so its reader thread cannot call
                // Closed before it is in the list.
                connections.Add(connection);
            }
            connection.Start();
        }

        internal void Closed(NtiConnection connection, bool wasLoggedIn) {
            lock (connections) {
                connections.Remove(connection);
            }
            // The disconnect event is raised only for clients whose login was announced.
            if (wasLoggedIn) {
                Raise(OnNtiConnection, new NtiConnectionEventArgs(connection, false));
            }
        }

        /// <summary>
        /// The event's delegate comes in as an argument, so the null check and the call use the
        /// same snapshot.
        /// </summary>
        internal T Raise<T>(EventHandler<T> handler, T args) {
            if (handler != null) {
                handler(this, args);
            }
            return args;
        }

        internal bool Authorize(NtiConnection connection, NnmLoginReq login) {
            NtiAuthRequestEventArgs auth = Raise(OnAuthRequest, new NtiAuthRequestEventArgs { UserName = login.UserName, Password = login.Password });
            if (!auth.IsAuthorized) {
                connection.Send(new NnmNak { MessageId = login.MessageId, NakReasonCode = NnmNak.NakReason.BadAuth });
                return false;
            }
            // The proposed token is a new GUID written as 32 hex digits with no hyphens; a handler
            // may replace it and set NetworkManagerVersion.
            NtiOnBeforeTokenEventArgs token = Raise(OnBeforeTokenIssued, new NtiOnBeforeTokenEventArgs { TokenToBeIssued = Guid.NewGuid().ToString("N") });
            connection.Send(new NnmLoginToken { MessageId = login.MessageId, Token = token.TokenToBeIssued, NetworkManagerVersion = token.NetworkManagerVersion });
            return true;
        }

        internal void LoggedIn(NtiConnection connection) {
            Raise(OnNtiConnection, new NtiConnectionEventArgs(connection, true));
        }

        internal void AnswerRebootStatus(NtiConnection connection, NnmRebootStatusReq req) {
            // With no handler attached, IsRebooting keeps its default of false.
            NtiRebootStatusRequestEventArg status = Raise(OnRebootStatusRequest, new NtiRebootStatusRequestEventArg());
            connection.Send(new NnmRebootStatusResp { MessageId = req.MessageId, IsRebooting = status.IsRebooting });
        }
    }
}
