/*
 * Licensed-feature contract: the manager matches FeatureID and sums Quantity across matches.
 */
using CpLicenseLib.Licenses;

namespace CpLicenseLib
{
    public interface ICpLicense
    {
        string FeatureID { get; }
        string FeatureName { get; }

        int Quantity { get; }
    }
}
