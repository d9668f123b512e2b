namespace TalleNia.Util
{
    /// <summary>
    /// Debug levels; each is a bit in TorririxDebug's level array (below 128). TORRIRIX_ERR is
    /// always on.
    /// </summary>
    public enum DebugLvl
    {
        TORRIRIX_ERR = 0,
        TORRIRIX_GEN,
        TORRIRIX_WARN,
        TORRIRIX_NORM,
        TORRIRIX_CLP,
        TORRIRIX_CON,
        TORRIRIX_DTE,
        TORRIRIX_LOG,
        TORRIRIX_SIP_RESOURCE,
        SIP_SVR,
        XRC_REG,
        XRC_MSG,
        NPS_MSG,
        TORRIRIX_EVENT_LOGGER,
        TORRIRIX_CALL_LOGGER
    }
}
