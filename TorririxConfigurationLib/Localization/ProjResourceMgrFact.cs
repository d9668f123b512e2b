using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using NnmMessaging.Localization;

namespace TorririxConfigurationLib.Localization
{
    public sealed class ProjResourceMgrFact
	{
		private ProjResourceMgrFact()
		{
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetString(string key)
		{
            return projResourceMgr.GetString(key);
		}

		public static string GetString(System.Globalization.CultureInfo culture, string key)
		{
            return projResourceMgr.GetString(culture, key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetDotNetGeneratedString(string key)
		{
			string value = null;
			try
			{
                // Any failure returns the key itself, so callers always get a non-null string to
                // show.
                value = projResourceMgr.GetDotNetGeneratedString(key);
			}
			catch(Exception)
			{
				value = key;
			}
			return value;
		}

        public static System.Globalization.CultureInfo DEFAULT_US_ENGLISH_CULTURE = new System.Globalization.CultureInfo("en-US");

        private static readonly object SyncRoot = new Object();

        /// <summary>
        /// The resource manager is built once from this assembly; its constructor throws when the
        /// assembly does not hold exactly one localization resource.
        /// </summary>
        static ProjResourceMgr projResourceMgr = new ProjResourceMgr(Assembly.GetAssembly(typeof(ProjResourceMgrFact)));

		/// <summary>
		/// Sets the private process-wide default culture fields of CultureInfo through reflection.
		/// Each try block tolerates the fields it names being absent from the runtime.
		/// </summary>
		public static void SetDefaultCulture(System.Globalization.CultureInfo culture)
		{
			Type t = typeof(System.Globalization.CultureInfo);

			try
			{
				t.InvokeMember("s_userDefaultCulture",
					BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.SetField,
					null,
					culture,
					new object[] {culture});

				t.InvokeMember("s_userDefaultUICulture",
					BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.SetField,
					null,
					culture,
					new object[] {culture});
			}
			catch
			{
				// this kind of exception is expected to happen when we are in Framework V1
				// it is safe to swallow this exception as it does no harm
			}

			// this is to ensure that we are compatible whether we are on V1 or V1.1
			try
			{
				t.InvokeMember("m_userDefaultCulture",
					BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.SetField,
					null,
					culture,
					new object[] {culture});

				t.InvokeMember("m_userDefaultUICulture",
					BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.SetField,
					null,
					culture,
					new object[] {culture});
			}
			catch
			{
				// this kind of exception will happen if we are in Framework V1.1
				// it is safe to swallow this exception as it does no harm
			}
		}
	}
}
