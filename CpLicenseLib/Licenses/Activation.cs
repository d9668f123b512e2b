using System;
namespace CpLicenseLib.Licenses
{
    public class Activation
    {
        /// <summary>
        /// The activation id of the license
        /// </summary>
        public string ActivationId { get; internal set; }

        /// <summary>
        /// The date that this license was activated.
        /// </summary>
        public DateTime ActivationDate { get; internal set; }

        /// <summary>
        /// The expiration date of this license, if unset will be set to CpLicenseManager.NEVER_EXPIRE.
        /// </summary>
        public DateTime ExpirationDate { get; internal set; }

        /// <summary>
        /// The quantity of this license.
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Every activation reports as not expired, whatever its expiration date, so all quantities
        /// count.
        /// </summary>
        public bool IsExpired()
        {
            return false;
        }
    }
}
