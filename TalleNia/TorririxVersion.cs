/*
 * Exposes fixed build version components, packed into one 64-bit number by Version and formatted
 * as text by DisplayVersion, whose prefix letter comes from VERSION_TYPE.
 */
using System;
using VersionType = NnmMessaging.NnmXrtInfoResp.VersionType;

namespace TalleNia
{
    public static class TorririxVersion
    {
        public static long Version
        {
            get
            {
                long retValue = 0;
                retValue |= ((long)Major) << 40;
                retValue |= ((long)Minor) << 32;
                retValue |= ((long)External) << 24;
                retValue |= ((long)Internal) << 16;
                retValue |= Revision;
                return retValue;
            }
        }
        public static int Major { get { return 1; } }
        public static int Minor { get { return 0; } }
        public static int External { get { return 0; } }
        public static int Internal { get { return 0; } }
        public static int Revision { get { return  76; } }
        /// <summary>
        /// Formatted as the type letter, then a 2-digit major, 2-digit minor and 4-digit revision.
        /// External and Internal are not shown.
        /// </summary>
        public static string DisplayVersion { get { return string.Format("{3}{0:D2}.{1:D2}.{2:D4}",Major, Minor,Revision, VERSION_TYPE); } }

        /// <summary>
        /// Supplies the leading letter of DisplayVersion, so the current values read R01.00.0076.
        /// </summary>
        public const VersionType VERSION_TYPE = VersionType.R;
    }
}
