/*
 * Shared resource manager, built from this assembly, for all localized text here.
 */
using System.Reflection;
using NnmMessaging.Localization;

namespace TorririxConfigurationLib
{
    public static class Translator
	{
		public static ProjResourceMgr Lang = new ProjResourceMgr(Assembly.GetAssembly(typeof(Translator)));
    }
}
