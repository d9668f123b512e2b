/*
 * Logs a denied resource request for one site and target as an event record, shown as localized
 * text and saved as one XML element with the two IDs as attributes. FromChildXmlElement reads back
 * what GetChildXmlElement writes, after the base class has handled the element.
 */
namespace TorririxConfigurationLib.Logging.EventLogs
{
  using System.Xml.Linq;

  /// <summary>
  /// TorririxTrackResourceReqEvent: Track number of time we deny a resource request by target.
  /// </summary>
  public class TorririxTrackResourceReqEvent : TorririxEventLogBaseRecord
  {
    public int SiteId;
    public int TargetId;

    public override string DisplayEventType
    {
      get { return Translator.Lang.GetString(@"@TorririxTrackResourceReqEvent.DisplayEventType"); }
    }

    public override string DisplayDetails
    {
      // SiteId and TargetId are passed as format arguments 0 and 1 of the localized pattern.
      get { return string.Format(Translator.Lang.GetString(@"@TorririxTrackResourceReqEvent.DisplayDetails"), this.SiteId, this.TargetId); }
    }

    public override XElement GetChildXmlElement()
    {
      return new XElement
        (TorririxXmlLogConstants.TORRIRIX_RESOURCE_REQUEST_DENIED_ELEMENT,
        new XAttribute(TorririxXmlLogConstants.SITE_ID_ATTRIBUTE, this.SiteId),
        new XAttribute(TorririxXmlLogConstants.TARGET_ID_ELEMENT, this.TargetId));
    }

    public override void FromChildXmlElement(XElement element)
    {
      base.FromChildXmlElement(element);

      #region SITE_ID_ATTRIBUTE
      XAttribute siteIdAttr = element.Attribute(TorririxXmlLogConstants.SITE_ID_ATTRIBUTE);
      if (siteIdAttr != null)
      {
        // A missing attribute leaves the field as it was, while text that is not a number sets it
        // to 0.
        int.TryParse(siteIdAttr.Value, out this.SiteId);
      }
      #endregion

      #region TARGET_ID_ELEMENT
      XAttribute targetIdAttr = element.Attribute(TorririxXmlLogConstants.TARGET_ID_ELEMENT);
      if (targetIdAttr != null)
      {
        int.TryParse(targetIdAttr.Value, out this.TargetId);
      }
      #endregion
    }
  }
}
