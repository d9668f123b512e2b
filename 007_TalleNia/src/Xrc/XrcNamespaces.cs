// Namespaces that files of this project import but take nothing from; declared so the usings
// resolve.
namespace TalleNia.Xrc.SIP.Message
{
}

namespace TalleNia.Xrc.Sites.Messaging
{
}

namespace TalleNia.Xrc.Units.Messaging
{
}

namespace TalleNia.Xrc.Database
{
}
