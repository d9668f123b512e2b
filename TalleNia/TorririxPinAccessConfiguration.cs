/*
 * Declares a class whose only member is an empty public constructor.
 */
namespace TalleNia
{
    public class TorririxPinAccessConfiguration
    {
        public TorririxPinAccessConfiguration()
        {
        }

    }
}
