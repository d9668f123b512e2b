/*
 * Describes a remote site: host, port, site id, alias, type, note and a Tuuid, with the network id
 * read live from the TorririxConfiguration singleton. SiteTypeExtension turns the type into a
 * localized label. Equality compares the ToString text, which leaves out NetworkId.
 */
using System;
using System.Text;
using NnmMessaging;
using System.ComponentModel;

namespace TorririxConfigurationLib
{
    public static class SiteTypeExtension
    {
        public static string Description(this TorririxSiteInfo.SiteType siteType)
        {
            string ret = string.Empty;
            switch (siteType)
            {
                case TorririxSiteInfo.SiteType.XRC9000:
                    ret = Translator.Lang.GetString("@Site_Type_XRC");
                    break;
                case TorririxSiteInfo.SiteType.XRT9000:
                    ret = Translator.Lang.GetString("@Site_Type_XRT");
                    break;
                // Unknown values fall back to the XRC label.
                default:
                    ret = Translator.Lang.GetString("@Site_Type_XRC");
                    break;
            }
            return ret;
        }
    }

	public class TorririxSiteInfo
    {
        public enum SiteType : int
        {
            /// <summary>
            /// These Description attributes carry the model names; the localized label comes from
            /// SiteTypeExtension instead.
            /// </summary>
            [System.ComponentModel.Description("XRC9000")]
            XRC9000 = 0,
            [System.ComponentModel.Description("XRT9000")]
            XRT9000 = 1
        }

        /// <summary>
        /// Not stored: each read asks the configuration singleton, so every site reports the same
        /// current network id.
        /// </summary>
        public int NetworkId { get { return TorririxConfiguration.GetInstance().NetworkId; } }
        public int SiteId { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string Alias { get; set; }
        public SiteType Type { get; set; }
        public string Note { get; set; }
        public Tuuid UID { get; set; }
        
        public TorririxSiteInfo()
        {
            // The parameterless constructor gives UID a new Tuuid; the other constructor takes one
            // from the caller.
            UID = new Tuuid();
        }

        public TorririxSiteInfo(string host, int port, int siteId, string alias, SiteType type, string note, Tuuid uid)
        {
            this.Host = host;
            this.Port = port;
            this.SiteId = siteId;
            this.Alias = alias;
            this.Type = type;
            this.Note = note;
            this.UID = uid;
        }

        public override string ToString()
        {
            // Type is formatted by enum name and UID by its own ToString.
            return string.Format("Host:{0} Port:{1} SiteId:{2} Alias:{3} Type:{4} Note:{5} UDI:{6}", 
                Host, Port, SiteId, Alias, Type, Note, UID);
        }

		public override bool Equals(object obj)
		{
			if (base.Equals(obj))
			{
				return true;
			}

			if (obj == null || !(obj is TorririxSiteInfo))
			{
				return false;
			}
			// Sites match only when every formatted field matches, UID included.
			return ((TorririxSiteInfo)obj).ToString().Equals(this.ToString());
		}
	}
}
