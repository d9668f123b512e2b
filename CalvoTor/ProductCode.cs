/*
 * Holds the dongle codes for one product. The fields stay zero or empty until LoadCodes fills them
 * from a switch on MyProductType, which is the only member a subclass supplies. ElneVex and
 * EvviVel get instances through ProductObjectCreator and call LoadCodes before relying on the
 * values. ElneVex passes the numeric codes to its KFUNC calls, and its IsPresent compares the
 * reply against ClientIDCode1 and ClientIDCode2. EvviVel uses VendorCode and Scope for login and
 * queries, and DllFileName to choose which embedded dlls to deploy.
 */
namespace CalvoTor
{
    /// <summary>
    /// Provides information about an installed hasp dongle.
    /// </summary>
    public abstract class ProductCode
    {
        /// <summary>
        /// The product type.
        /// </summary>
        public abstract EnumProductType MyProductType { get; }

        /// <summary>
        /// These numeric codes stay zero for any product whose case does not assign them:
        /// Configurable_Network_Id_GUI2, TrAVL_TXT and the default case.
        /// </summary>
        internal ushort ValidateCode1 = 0;
        internal ushort ValidateCode2 = 0;
        internal ushort ValidateCode3 = 0;
        internal ushort ClientIDCode1 = 0;
        internal ushort ClientIDCode2 = 0;
        internal ushort ReadCode1 = 0;
        internal ushort ReadCode2 = 0;
        internal ushort ReadCode3 = 0;
        internal ushort WriteCode1 = 0;
        internal ushort WriteCode2 = 0;
        internal ushort WriteCode3 = 0;
        internal string VendorCode = string.Empty;
        internal string Scope = string.Empty;
        /// <summary>
        /// EvviVel derives the x64 name by replacing "hasp_windows_" with "hasp_windows_x64_", so
        /// the name must contain that prefix for the x64 resource to be found.
        /// </summary>
        internal string DllFileName = string.Empty;

        /// <summary>
        /// Only assigns fields, so repeated calls for the same type rewrite the same values; cases
        /// that assign nothing leave earlier values in place.
        /// </summary>
        internal void LoadCodes()
        {
            switch (MyProductType)
            {
                case EnumProductType.TrAVL_MAX:
                {
                    ValidateCode1 = 0x3613;
                    ValidateCode2 = 0x1E9A;
                    ValidateCode3 = 0xB029;


                    ClientIDCode1 = 0xA062;
                    ClientIDCode2 = 0xC67F;

                    ReadCode1 = 0x8F0C;
                    ReadCode2 = 0xBC06;
                    ReadCode3 = 0x05A7;

                    WriteCode1 = 0x4840;
                    WriteCode2 = 0xA4F7;
                    WriteCode3 = 0xB374;

                    VendorCode = @"VENDOR_CODE_PLACEHOLDER_1";
                    Scope = @"<?xml version=""1.0"" encoding=""UTF-8"" ?><haspscope/>";
                    DllFileName = "hasp_windows_75255_91450.dll";

                    break;
                }
                case EnumProductType.TrAVL_PRO_Website:
                {
                    ValidateCode1 = 0x7F23;
                    ValidateCode2 = 0x5D40;
                    ValidateCode3 = 0x146B;


                    ClientIDCode1 = 0x7A21;
                    ClientIDCode2 = 0xF636;

                    ReadCode1 = 0xBF45;
                    ReadCode2 = 0x6645;
                    ReadCode3 = 0x4703;

                    WriteCode1 = 0x9203;
                    WriteCode2 = 0x94BE;
                    WriteCode3 = 0xF1D0;

                    VendorCode = @"VENDOR_CODE_PLACEHOLDER_1";
                    Scope = @"<?xml version=""1.0"" encoding=""UTF-8"" ?><haspscope/>";
                    DllFileName = "hasp_windows_75255_91450.dll";

                    break;
                }
                // These two types share one case; the numeric codes match TrAVL_MAX but the
                // VendorCode differs.
                case EnumProductType.TrAVL_PRO_DataServer:
                case EnumProductType.NtiResetProductCode:
                {
                    ValidateCode1 = 0x3613;
                    ValidateCode2 = 0x1E9A;
                    ValidateCode3 = 0xB029;


                    ClientIDCode1 = 0xA062;
                    ClientIDCode2 = 0xC67F;

                    ReadCode1 = 0x8F0C;
                    ReadCode2 = 0xBC06;
                    ReadCode3 = 0x05A7;

                    WriteCode1 = 0x4840;
                    WriteCode2 = 0xA4F7;
                    WriteCode3 = 0xB374;

                    VendorCode = @"VENDOR_CODE_PLACEHOLDER_2";
                    Scope = @"<?xml version=""1.0"" encoding=""UTF-8"" ?><haspscope/>";
                    DllFileName = "hasp_windows_75255_91450.dll";

                    break;
                }
                // Only the HASP strings are set here, so ElneVex's checks for this type would use
                // zero codes.
                case EnumProductType.Configurable_Network_Id_GUI2:
                {
                    VendorCode = @"VENDOR_CODE_PLACEHOLDER_1";
                    Scope = @"<?xml version=""1.0"" encoding=""UTF-8"" ?><haspscope/>";
                    DllFileName = "hasp_windows_75255_91450.dll";
                    break;
                }
                // EvviVel's constructor skips LoadCodes and dll deployment for this type and for
                // TriComm.
                case EnumProductType.TrAVL_TXT:
                {
                    // not configureable.
                    break;
                }
                // Reached by Unset, Configurable_Network_Id_GUI and TriComm; it logs instead of
                // throwing, so the fields keep their defaults.
                default:
                {
                    ErrorLog.Write(ErrorLog.LogLocations.Deplorer, System.Diagnostics.EventLogEntryType.Error, "LoadCodes", "No USB Codes loaded.");
                    break;
                }
            }
        }
    }
}
