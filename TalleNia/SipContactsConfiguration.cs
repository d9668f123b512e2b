using Konnetic.Common.Configuration;
using Konnetic.Common.Forms.Configuration;

using TalleNia.Xrc;
using TalleNia.Xrc.Site;

namespace TalleNia
{
    /// <summary>
    /// Holds no members or behaviour.
    /// </summary>
    public class SipContactsConfiguration
    {
    }
}
