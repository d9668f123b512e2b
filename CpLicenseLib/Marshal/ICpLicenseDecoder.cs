/*
 * Turns a stream into licenses that replace the manager's list.
 */
using System.Collections.Generic;
using System.IO;

namespace CpLicenseLib.Marshal
{
    public interface ICpLicenseDecoder
    {
        List<ICpLicense> Decode(Stream featuresStream);
    }
}
