using System;
using System.Collections.Generic;
using System.Text;

using TalleNia.Xrc.Site;

namespace TalleNia.Units
{
    /// <summary>
    /// A talk group is registered at every site where one of its members registered it, so the
    /// record keeps one SiteRegistrationRecord per site.
    /// </summary>
    public class TorririxGroupRegRecord : TorririxUnitRegRecord
    {
        private readonly List<SiteRegistrationRecord> registrations = new List<SiteRegistrationRecord>();

        public static String MakeKey(int id)
        {
            return "GRP_" + id;
        }

        public override string Key
        {
            get { return TorririxGroupRegRecord.MakeKey(this.Id); }
        }

        /// <summary>
        /// A new list on each call: interconnect sessions keep the list they are given and remove
        /// sites from it.
        /// </summary>
        public List<XrcSite> RegisteredSites
        {
            get
            {
                lock (registrations)
                {
                    return registrations.ConvertAll(item => item.Site);
                }
            }
        }

        /// <summary>
        /// Adds the site, or renews its timestamp when the group is already registered there.
        /// </summary>
        public override void Register(XrcSite site, Int64 timestamp)
        {
            lock (registrations)
            {
                SiteRegistrationRecord reg = registrations.Find(item => item.Site == site);
                if (reg == null)
                {
                    registrations.Add(new SiteRegistrationRecord(site, timestamp));
                }
                else
                {
                    reg.RegistrationTimestamp = timestamp;
                }
            }
        }

        /// <summary>
        /// Removes the site unless its registration is newer than the given timestamp, the same
        /// rule as for subscribers.
        /// </summary>
        public override void Deregister(XrcSite site, long timestamp)
        {
            lock (registrations)
            {
                registrations.RemoveAll(item => item.Site == site && item.RegistrationTimestamp <= timestamp);
            }
        }

        public override void Deregister(XrcSite site)
        {
            lock (registrations)
            {
                registrations.RemoveAll(item => item.Site == site);
            }
        }

        public override bool IsRegistered()
        {
            lock (registrations)
            {
                return registrations.Count > 0;
            }
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            buf.AppendFormat("GRP:{0} Reg Sites:", Id);
            List<XrcSite> sites = RegisteredSites;
            if (sites.Count == 0)
            {
                buf.Append("None.");
            }
            foreach (XrcSite site in sites)
            {
                buf.Append(site.Key);
                buf.Append(" ");
            }
            return buf.ToString();
        }
    }
}
