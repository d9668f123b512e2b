namespace TalleNia.Xrc.Site
{
    /// <summary>
    /// Raised by XrcSite.OnSiteConnection: Connected when the link is usable, Disconnected when a
    /// usable link is lost, Error when the link could not be made usable.
    /// </summary>
    public enum SiteConnectionStatus
    {
        Connected,
        Disconnected,
        Error
    }
}
