using System.Collections.Generic;
using System.IO;
using System.Linq;
using CpLicenseLib.Licenses;
using NnmMessaging.Features;

namespace CpLicenseLib.Marshal
{
    /// <summary>
    /// Used to decode a license object from a NTI style .features file.
    /// </summary>
    public class NtiFeaturesFileDecode : ICpLicenseDecoder
    {
        /// <summary>
        /// SerialNo used to decode out of a nti features file.
        /// </summary>
        public string SerialNo { get; set; }

        public NtiFeaturesFileDecode(string serialNo)
        {
            SerialNo = serialNo;
        }

        /// <summary>
        /// Decode the specified Stream assumed to be in NTI_features file format
        /// </summary>
        /// <param name="featuresStream">a file stream to use for decode.</param>
        /// <returns></returns>
        public List<ICpLicense> Decode(Stream featuresStream)
        {
            // First we will decode raw.
            var licenses = new List<ICpLicense>();

            // The serial number is handed to the features file reader, which needs it to decode
            // the stream.
            var ntiFile = new NtiFeaturesFile(SerialNo);
            ntiFile.Decode(featuresStream, true);

            foreach (var feature in ntiFile.Properties.PropertiesDict.Values)
            {
                // Only SBCSIP is mapped to a licence; any other key in the file is skipped, so the
                // result can be empty.
                switch (feature.Key)
                {
                    case NtiFeatureKey.SBCSIP:
                        // The cast assumes an SBCSIP entry always carries a quantity value;
                        // another value type would throw here.
                        licenses.Add(new LicSip(((NtiFeatureQuantityVal)feature).Quantity));
                        break;
                }
            }

            return licenses;
        }
    }
}
