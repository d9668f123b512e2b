using System.Collections.Generic;
using System.Linq;
using CpLicenseLib;

namespace CpLicenseLib.Licenses
{
    public abstract class LicenseBase : ICpLicense
    {
        internal List<Activation> Activations = new List<Activation>();

        /// <summary>
        /// Get a copy of the activation list.
        /// </summary>
        /// <returns></returns>
        public List<Activation> GetActivationList()
        {
            // Callers get a new list, so adding to or removing from it leaves Activations
            // unchanged.
            return new List<Activation>(Activations);
        }

        /// <summary>
        /// Calculates quantity only for non-expired activations
        /// </summary>
        public int Quantity
        {
            get
            {
                // Sums only activations that report not expired; with no activations the result is
                // 0.
                return Activations.FindAll(x => !x.IsExpired()).Sum(x => x.Quantity);
            }
        }

        public abstract string FeatureID { get; }
        public abstract string FeatureName { get; }
    }
}
