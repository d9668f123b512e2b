/*
 * Hands out UDP ports from two configured pools, PCM and IPSC, to any owner object and takes them
 * back by port number. Both pools are static lists that LoadPortList fills when the single
 * instance is first built. Each pool is guarded by a lock on its own list. Assigning takes the
 * first free nonzero entry in configuration order, and unassigning clears every entry with the
 * given number. ReassignPcmPort moves a PCM port from a prompt interconnect session to an
 * interconnect session without releasing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using TorririxConfigurationLib;

namespace TalleNia.TorririxCall
{
    /// <summary>
    /// Assigns a port of rtp packets to an TorririxSession.
    /// </summary>
    public class TorririxPortCollection
    {
        /// <summary>
        /// Tracks one pool entry: the owner reference, and through the stopwatch how long that
        /// owner has held it. An entry counts as free exactly when its owner is null.
        /// </summary>
        private class UdpPortAssignment
        {
            private Stopwatch assignTimer = new Stopwatch();

            public int PortNo { get; private set; }
            public object AssignedTo { get; set; }
            public bool IsAssigned
            {
                get { return AssignedTo != null; }
            }

            public UdpPortAssignment(int portNo)
            {
                this.PortNo = portNo;
            }

            /// <summary>
            /// Gives the time since the last Assign. It reads zero after ClearAssignment, because
            /// the stopwatch is stopped and reset there.
            /// </summary>
            public long AssignedMs
            {
                get { return assignTimer.ElapsedMilliseconds; }
            }

            public void Assign(object to)
            {
                this.AssignedTo = to;
                assignTimer.Restart();
            }
            public void ClearAssignment()
            {
                this.AssignedTo = null;
                assignTimer.Stop();
                assignTimer.Reset();
            }
        }

        private static TorririxPortCollection instance = null;
        private static List<UdpPortAssignment> pcmPortList = new List<UdpPortAssignment>();
        private static List<UdpPortAssignment> ipscPortList = new List<UdpPortAssignment>();


        private TorririxPortCollection()
        {
            LoadPortList();
        }


        /// <summary>
        /// LoadPortList locks pcmPortList again on the same thread. C# lock is reentrant, so
        /// building the instance while holding this lock does not deadlock.
        /// </summary>
        public static TorririxPortCollection GetInstance()
        {
            // One instance only, so its reload cannot clear the shared lists under ports in use
            lock (pcmPortList)
            if (TorririxPortCollection.instance == null)
            {
                TorririxPortCollection.instance = new TorririxPortCollection();
            }

            return TorririxPortCollection.instance;
        }

        /// <summary>
        /// Only drops the reference. The next GetInstance builds a new instance whose LoadPortList
        /// rebuilds both pools from configuration, forgetting every current assignment.
        /// </summary>
        public static void Reset()
        {
            instance = null;
        }

        public int AssignPcmPort(object assignTo)
        {
            lock (pcmPortList)
            {
                foreach (UdpPortAssignment pa in pcmPortList)
                {
                    // Entries with port number 0 are never handed out, and the scan stops at the
                    // first free one. With ports 4000, 4002 and 4004 and only 4000 taken, the call
                    // returns 4002.
                    if (pa.PortNo != 0 && !pa.IsAssigned)
                    {
                        pa.Assign(assignTo);
                        return pa.PortNo;
                    }
                }
            }
            throw new NoPortAvailableException();
        }

        public void UnassignPcmPort(int portNo)
        {
            lock (pcmPortList)
            {
                foreach (UdpPortAssignment pa in pcmPortList)
                {
                    // There is no early exit, so every entry with this number is cleared. An
                    // unknown number changes nothing and raises no error.
                    if (pa.PortNo == portNo)
                    {
                        pa.ClearAssignment();
                    }
                }
            }
        }

        public int AssignIpscPort(object assignTo)
        {
            lock (ipscPortList)
            {
                foreach (UdpPortAssignment pa in ipscPortList)
                {
                    if (pa.PortNo != 0 && !pa.IsAssigned)
                    {
                        pa.AssignedTo = assignTo;
                        return pa.PortNo;
                    }
                }
            }
            throw new NoPortAvailableException();
        }

        public void UnassignIpscPort(int portNo)
        {
            lock (ipscPortList)
            {
                foreach (UdpPortAssignment pa in ipscPortList)
                {
                    if (pa.PortNo == portNo)
                    {
                        pa.ClearAssignment();
                    }
                }
            }
        }


        private void LoadPortList()
        {
            TorririxConfiguration c = TorririxConfiguration.GetInstance();
            lock (pcmPortList)
            {
                // Clearing before refilling discards any assignment held in the old entries. The
                // two pools are rebuilt under separate locks, so another thread can briefly see a
                // new PCM pool beside the old IPSC one.
                pcmPortList.Clear();
                c.RtpPortList.ForEach(p => pcmPortList.Add(new UdpPortAssignment(p)));
            }

            lock (ipscPortList)
            {
                ipscPortList.Clear();
                c.IpscPortList.ForEach(p => ipscPortList.Add(new UdpPortAssignment(p)));
            }
        }


        /// <summary>
        /// This HORRIBLE method handles the case that a prompt interconnect session
        /// has already been assigned a PCM port and that an TORRIRIX to TORRIRIX session 
        /// is now going to replace it. 
        /// </summary>
        /// <param name="reqSession"></param>
        /// <param name="finalSession"></param>
        public void ReassignPcmPort(TorririxPromptInterconnectSession reqSession, TorririxInterconnectSession finalSession)
        {
            // Fetch the assigned port:
            int pcmPort = reqSession.AssignedPcmInUdpPort;
            UdpPortAssignment pa;
            lock (pcmPortList)
            {
                // The first lookup is by owner reference, which matches only if reqSession itself
                // was the object passed to AssignPcmPort.
                pa = pcmPortList.Find(
                   x => x.AssignedTo == reqSession);
            }

            // Somehow it couldn't get the port that the session had assigned to it.
            if (pa == null)
            {
                lock (pcmPortList)
                {
                    // Falls back to the port number that reqSession reported. If that entry
                    // already has another owner, this is only logged, and the code below still
                    // hands the entry to finalSession.
                    pa = pcmPortList.Find(x => x.PortNo == pcmPort);
                    if (pa != null && pa.AssignedTo != null)
                    {
                        if (Util.TorririxDebug.GetInstance()[Util.DebugLvl.TORRIRIX_ERR])
                        {
                            Util.TorririxDebug.GetInstance().LogLine(Util.DebugLvl.TORRIRIX_ERR,
                                "The port that the prompt interconnect session was using was already assigned to another session!!! Port No:{0}",
                                pcmPort);
                        }
                    }
                }
            }

            if (pa == null)
            {
                throw new Exception("PCM Port number doesn't exist in the collection.");
            }
            else
            {
                // When the entry was found by owner, it moves straight from reqSession to
                // finalSession without ever being free. Its stopwatch is left as it was.
                pa.AssignedTo = finalSession;
                finalSession.AssignedPcmInUdpPort = pcmPort;
            }
        }
    }
}
