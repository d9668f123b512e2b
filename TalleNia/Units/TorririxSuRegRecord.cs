using System;
using System.Linq;
using System.Text;

using TalleNia.Xrc.Site;


using System.Net.Sockets;


namespace TalleNia.Units
{
    public class TorririxSuRegRecord : TorririxUnitRegRecord
    {
        private XrcSite registeredSite;

        /// <summary>
        /// Used to track the DateTime of the last legit instance of an TorririxUnit trying to register. The timestamps of Registration messages sent by TORRIRIX units are somewhat 
        /// random (it appears) and so cannot be used to judge the recency of messages. We can track it by capturing DateTime.UtcNow.Ticks when an TorririxSuRegRecord 
        /// registers an XrcSite.
        /// </summary>
        private Int64 lastRegistrationReceivedUtc;

        /// <summary>
        /// Used to track the timestamp of the last registration. Allows us to know if they've moved sites since they last 
        /// sent a registration message.
        /// </summary>
        private Int64 registrationTimestamp;

        public static String MakeKey(int id)
        {
            // Keys are "SU_" followed by the id, e.g. id 42 gives "SU_42", keeping unit keys apart
            // from keys with other prefixes.
            return "SU_" + id;
        }

        public override string Key
        {
            get { return TorririxSuRegRecord.MakeKey(this.Id); }
        }

        public XrcSite RegisteredSite
        {
            get { return registeredSite; }
            set
            {
                registeredSite = value;
                // Arrival time is stamped here rather than taken from the message, so every
                // assignment, including null, updates it.
                LastRegistrationReceivedUtc = DateTime.UtcNow.Ticks;
            }
        }

        /// <summary>
        /// Used to track the DateTime when the last legit instance of an TorririxUnit trying to register. The timestamps of Registration messages 
        /// sent by TORRIRIX units are somewhat random (it appears) and so cannot be used to judge the recency of messages. We can track it by 
        /// capturing DateTime.UtcNow.Ticks when an TorririxSuRegRecord registers an XrcSite.
        /// </summary>
        public Int64 LastRegistrationReceivedUtc
        {
            get { return lastRegistrationReceivedUtc; }
            private set { lastRegistrationReceivedUtc = value; }
        }

        public Int64 RegistrationTimestamp
        {
            get { return registrationTimestamp; }
            set { registrationTimestamp = value; }
        }


        /// <summary>
        /// Registers this unit with the given XrcSite and records the given timestamp.
        /// </summary>
        public override void Register(XrcSite site, Int64 timestamp)
        {
            // The site is assigned before the timestamp; Register applies no recency check, so an
            // older timestamp replaces a newer one.
            this.RegisteredSite = site;
            this.RegistrationTimestamp = timestamp;
        }

        /// <summary>
        /// Deregisters this unit with the given XrcSite, but only if timestamp is not before the previous RegistrationTimestamp.
        /// </summary>
        public override void Deregister(XrcSite site, long timestamp)
        {
            // Only accept de-registration event if it is for the given site and is not older than the registration timestamp we have on record.
            if ((this.RegistrationTimestamp <= timestamp) && (site == this.RegisteredSite))
            {
                // Clearing the site goes through the RegisteredSite setter, so a successful
                // deregistration also refreshes LastRegistrationReceivedUtc.
                this.RegisteredSite = null;
                // Recording the deregistration timestamp makes later deregistrations older than it
                // be ignored.
                this.RegistrationTimestamp = timestamp;
            }
        }

        public override void Deregister(XrcSite site)
        {
            // Passing the stored timestamp always satisfies the recency check, so this overload
            // deregisters whenever the site matches.
            this.Deregister(site, this.RegistrationTimestamp);
        }

        public override bool IsRegistered()
        {
            // Registration state rests only on the site reference, not on either timestamp.
            return this.RegisteredSite != null;
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();

            // Shows "None." when no site is registered, e.g. "SU:42 Reg Site:None.".
            buf.Append(String.Format("SU:{0} Reg Site:{1}", Id, (RegisteredSite != null) ? RegisteredSite.Key : "None."));

            return buf.ToString();
        }
    }


    /// <summary>
    /// A class designed to track a site's registration. If it has a null Site then it is de-registered.
    /// </summary>
    public class SiteRegistrationRecord
    {
        private XrcSite site;
        private Int64 registrationTimestamp;

        public SiteRegistrationRecord(XrcSite site, Int64 timestamp)
        {
            this.Site = site;
            this.RegistrationTimestamp = timestamp;
        }

        public XrcSite Site
        {
            get { return site; }
            set { site = value; }
        }

        public Int64 RegistrationTimestamp
        {
            get { return registrationTimestamp; }
            set { registrationTimestamp = value; }
        }
    }
}
