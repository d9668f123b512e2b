using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CpLicenseLib.Licenses;
using CpLicenseLib.Marshal;

namespace CpLicenseLib
{
    public class CpLicenseManager
    {
        /// <summary>
        /// DateTime.MinValue marks an activation with no expiry.
        /// </summary>
        public static readonly DateTime NEVER_EXPIRE = DateTime.MinValue;
        
        public const string LIC_SIP = "TORRIRIX_SIP";
        public const string NOT_SET = "NOT_SET";

        private List<ICpLicense> licenses = new List<ICpLicense>();

        /// <summary>
        /// get quantity of a feature if licensed.
        /// </summary>
        /// <param name="fid"></param>
        /// <returns>if licensed quantity of license else 0</returns>
        public int GetQuantity(string fid)
        {
            lock (licenses)
            {
                // Several entries with the same feature ID are summed, so pushed licences add to
                // decoded ones; an unknown ID gives 0.
                return licenses.Where(x => x.FeatureID == fid).Sum(x => x.Quantity);
            }
        }

        /// <summary>
        /// Get a copy of all licenses in the license manager for a given feature id.
        /// </summary>
        /// <param name="fid"></param>
        /// <returns></returns>
        public List<ICpLicense> GetLicense(string fid)
        {
            List<ICpLicense> l = new List<ICpLicense>();
            lock (licenses)
            {
                l.AddRange(licenses.Where(x => x.FeatureID == fid));
            }
            return l;
        }

        /// <summary>
        /// Check if a particular feature is currently licensed.		
        /// </summary>
        /// <param name="fid"></param>
        /// <returns></returns>
        public bool IsLicensed(string fid)
        {
            lock (licenses)
            {
                // Presence alone counts as licensed, even when the summed quantity is 0.
                return licenses.FirstOrDefault(x => x.FeatureID == fid) != null;
            }
        }

        /// <summary>
        /// Decode and replace licenses list with licenses read from licStream.
        /// </summary>
        /// <param name="licStream"></param>
        /// <param name="licKeyPart"></param>
        public void DecodeLicense(Stream licStream, string licKeyPart)
        {
            ICpLicenseDecoder decoder = new NtiFeaturesFileDecode(licKeyPart);
            // Decoding runs outside the lock, so if it throws, the current licences stay in place.
            var l = new List<ICpLicense>();
            l.AddRange(decoder.Decode(licStream));

            lock (licenses)
            {
                // Clear and refill happen under one lock, so readers never see a half-replaced
                // list.
                licenses.Clear();
                licenses.AddRange(l);
            }
        }

        /// <summary>
        /// push a license instance on the license manager.
        /// </summary>
        /// <param name="license"></param>
        public void PushLicense(ICpLicense license)
        {
            // Entries are only appended; duplicates are kept and counted again by GetQuantity.
            lock(licenses)
            licenses.Add(license);
        }
    }
}
