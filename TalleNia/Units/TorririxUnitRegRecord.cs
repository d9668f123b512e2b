using System;

using TalleNia.Xrc.Site;

namespace TalleNia.Units
{
    /// <summary>
    /// Where a unit (a subscriber or a group) is registered, kept in the controller's unit registry
    /// under Key.
    /// </summary>
    public abstract class TorririxUnitRegRecord
    {
        public int Id { get; set; }

        public abstract string Key { get; }

        public abstract void Register(XrcSite site, Int64 timestamp);

        public abstract void Deregister(XrcSite site, long timestamp);

        public abstract void Deregister(XrcSite site);

        public abstract bool IsRegistered();
    }
}
