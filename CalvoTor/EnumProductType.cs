namespace CalvoTor
{
    /// <summary>
    /// The products that can be protected by a dongle.
    /// </summary>
    public enum EnumProductType : int
    {
        Unset = 0,
        TrAVL_MAX = 1,
        TrAVL_PRO_Website = 2,
        TrAVL_PRO_DataServer = 3,
        Configurable_Network_Id_GUI = 4,
        TrAVL_TXT = 5,
        Configurable_Network_Id_GUI2 = 6,
        TriComm = 7,
        NtiResetProductCode = 8,
    }
}
