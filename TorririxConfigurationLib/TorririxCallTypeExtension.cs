/*
 * Maps each TorririxCallType to a localized label, looked up by a resource key named after the
 * value.
 */
namespace TorririxConfigurationLib
{
	public static class TorririxCallTypeExtension
	{
		// Converts the ENUM to a display-friendly string
		//		
		public static string Description(this TorririxCallType callType)
		{
			string ret = "";
			switch (callType)
			{
				case TorririxCallType.Unknown:
					ret = Translator.Lang.GetString("@TorririxCallType.Unknown");
					break;
				case TorririxCallType.OutboundPrivate:
					ret = Translator.Lang.GetString("@TorririxCallType.OutboundPrivate");
					break;
				case TorririxCallType.InboundPrivate:
					ret = Translator.Lang.GetString("@TorririxCallType.InboundPrivate");
					break;
				case TorririxCallType.InboundGroup:
					ret = Translator.Lang.GetString("@TorririxCallType.InboundGroup");
					break;
				// Values outside the four listed ones show the Unknown label.
				default:
					ret = Translator.Lang.GetString("@TorririxCallType.Unknown");
					break;
			}
			return ret;
		}
	}
}
