namespace TalleNia.TorririxCall
{
    /// <summary>
    /// A key going down (Start) or coming up (End)
    /// </summary>
    public enum DtmfPressEventType
    {
        Start,
        End
    }
}
