using Konnetic.Common.Configuration;
using Konnetic.Common.Forms.Configuration;

using TalleNia.Xrc;
using TalleNia.Xrc.SIP.Message;
using TalleNia.Xrc.SIP;
using TalleNia.Xrc.Site;
using TalleNia.Xrc.Sites;

namespace TalleNia
{
    /// <summary>
    /// Holds no members or behaviour as shown.
    /// </summary>
    public class SipContactsConfiguration
    {
    }
}
