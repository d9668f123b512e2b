/*
 * Runs one client link. Start launches a background thread that reads frames and dispatches each
 * one, and Send writes whole frames under a lock. Close runs its teardown once, whether it is
 * reached from a failed send, the end of reading or the manager. It ends every open transfer and
 * tells the manager the link is gone. The transfers map shares its lock with the closed flag, so
 * file-transfer messages find their transfer by id and AddTransfer refuses new transfers after
 * Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NnmMessaging.auth;
using NnmMessaging.FileXfer;

namespace NnmMessaging.Connections {
    /// <summary>
    /// One client of the network manager's server, over TCP or the serial line. Until the client
    /// has logged in, only the login and the reboot status query are answered; any other message
    /// gets Nak BadAuth. After login, file transfer messages go to their transfer and every other
    /// message to NnmReceived.
    /// </summary>
    public class NtiConnection {
        private readonly NtiServerNetManager manager;
        private readonly Stream stream;
        /// <summary>
        /// Keeps frames from the reader thread, upload threads and other callers from interleaving
        /// on the stream.
        /// </summary>
        private readonly object sendLock = new object();
        /// <summary>
        /// This map is also the lock for closed, so AddTransfer and Close cannot overlap.
        /// </summary>
        private readonly Dictionary<int, NtiServerFileTransfer> transfers = new Dictionary<int, NtiServerFileTransfer>();
        private bool loggedIn = false;
        private readonly string name;
        private bool closed = false;

        public event EventHandler<NtiNetMsg> NnmReceived;

        internal NtiConnection(NtiServerNetManager manager, Stream stream, string name) {
            this.manager = manager;
            this.stream = stream;
            this.name = name;
        }

        internal void Start() {
            new Thread(ReceiveMessages) { IsBackground = true, Name = "NtiConnection " + name }.Start();
        }

        /// <summary>
        /// Sends a message; when the link fails, the connection closes.
        /// </summary>
        public void Send(NtiNetMsg msg) {
            try {
                lock (sendLock) {
                    NtiNetMsgFrame.Write(msg, stream);
                }
            } catch (Exception e) {
                // Once the link is closed, send failures are expected, so only failures before
                // Close are logged.
                if (!closed) {
                    Console.WriteLine("Network manager: sending to {0} failed. {1}", name, e.Message);
                }
                Close();
            }
        }

        /// <summary>
        /// Closes the link; its running transfers end with LinkLost.
        /// </summary>
        public void Close() {
            List<NtiServerFileTransfer> broken;
            // Checking and setting closed under the lock makes the teardown below run only once,
            // even when several threads call Close.
            lock (transfers) {
                if (closed) {
                    return;
                }
                closed = true;
                // The transfers are copied because Done calls RemoveTransfer, which takes this
                // lock; Done therefore runs after the lock is released.
                broken = new List<NtiServerFileTransfer>(transfers.Values);
            }
            try {
                stream.Close();
            } catch (Exception) {
            }
            foreach (NtiServerFileTransfer transfer in broken) {
                transfer.Done(FileTransferResult.LinkLost);
            }
            // The manager drops the connection from its list and raises the disconnect event only
            // if the client had logged in.
            manager.Closed(this, loggedIn);
        }

        private void ReceiveMessages() {
            try {
                NtiNetMsg msg;
                // A null frame ends the loop, and the connection then closes.
                while ((msg = NtiNetMsgFrame.Read(stream)) != null) {
                    Dispatch(msg);
                }
            } catch (Exception e) {
                if (!closed) {
                    Console.WriteLine("Network manager: connection {0} dropped. {1}", name, e.Message);
                }
            }
            Close();
        }

        private void Dispatch(NtiNetMsg msg) {
            if (msg is NnmRebootStatusReq) {
                manager.AnswerRebootStatus(this, (NnmRebootStatusReq)msg);
            } else if (msg is NnmLoginReq) {
                // Authorize replies with a token or a Nak to every login, including repeated ones,
                // but only the first success raises LoggedIn.
                if (manager.Authorize(this, (NnmLoginReq)msg) && !loggedIn) {
                    loggedIn = true;
                    manager.LoggedIn(this);
                }
            } else if (!loggedIn) {
                // The Nak reuses the incoming MessageId so the client can match it to its request.
                Send(new NnmNak { MessageId = msg.MessageId, NakReasonCode = NnmNak.NakReason.BadAuth });
            } else if (msg is NnmFileXferMsg) {
                NtiServerFileTransfer transfer;
                lock (transfers) {
                    transfers.TryGetValue(((NnmFileXferMsg)msg).FileTransferId, out transfer);
                }
                // Messages carrying an unknown id, or the id of a finished transfer, are dropped.
                if (transfer != null) {
                    transfer.Received(msg);
                }
            } else if (NnmReceived != null) {
                NnmReceived(this, msg);
            }
        }

        internal bool AddTransfer(NtiServerFileTransfer transfer) {
            lock (transfers) {
                if (!closed) {
                    transfers[transfer.FileTransferId] = transfer;
                }
                // A false result tells the transfer that the link is already gone, so Start ends
                // it with LinkLost.
                return !closed;
            }
        }

        internal void RemoveTransfer(NtiServerFileTransfer transfer) {
            lock (transfers) {
                transfers.Remove(transfer.FileTransferId);
            }
        }
    }
}
