/*
 * Fixed-ID SIP license whose Quantity comes from its activations.
 */
namespace CpLicenseLib.Licenses
{
    public class LicSip : LicenseBase
    {
        /// <summary>
        /// Leaves Activations empty, so Quantity stays zero until activations are added.
        /// </summary>
        public LicSip()
        {
            
        }

        public LicSip(int quantity)
        {
            Activations.Add(new Activation {Quantity = quantity});
        }

        public override string FeatureID
        {
            get { return CpLicenseManager.LIC_SIP; }
        }

        public override string FeatureName
        {
            get { return CpLicenseManager.LIC_SIP;}
        }
    }
}
