/*
 * Looks up localized strings from the one embedded resource in an assembly whose name contains
 * ".Properties.LocalizationResources". The constructor finds that resource, strips a trailing
 * ".resources" to get the base name, and builds a ResourceManager that every lookup method then
 * shares. The GetString overloads return the key itself when a string is missing or the lookup
 * throws. GetDotNetGeneratedString prefixes the key with "@CSharpGenerated_" before looking it up.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;


namespace NnmMessaging.Localization
{
    public class ProjResourceMgr
    {
        private Assembly localAssembly;
        private System.Resources.ResourceManager resourceManager;
        private const string KEY_START_CHAR = "@";
        private const String CSHARP_GENERATED_PREFIX = "CSharpGenerated_";

        private const String LOCALIZATION_RESOURCES_PATH = ".Properties.LocalizationResources";
        private const String COMPILED_RESOURCES_EXTENSION = ".resources";
        private const String COULD_NOT_FIND_LOCALIZED_RESOURCES_ERROR = @"Could not find localized resources for the assembly {0} Please ensure the application is installed properly and try again.";

        public ProjResourceMgr(Assembly assembly)
        {
            this.localAssembly = assembly;
            string[] resourceNames = assembly.GetManifestResourceNames();
            // Single throws InvalidOperationException when there is no matching resource or more
            // than one; it runs outside the try block, so that is not turned into the IOException below.
            String resourceName = resourceNames.Single(p => p.Contains(LOCALIZATION_RESOURCES_PATH));
            try
            {
                if (!resourceName.Equals(String.Empty))
                {
                    if (resourceName.EndsWith(COMPILED_RESOURCES_EXTENSION))
                    {
                        // ResourceManager takes a base name without the extension, so
                        // "App.Properties.LocalizationResources.resources" becomes
                        // "App.Properties.LocalizationResources".
                        resourceName = resourceName.Replace(COMPILED_RESOURCES_EXTENSION, String.Empty);
                    }

                    this.resourceManager = new System.Resources.ResourceManager(resourceName, this.localAssembly);
                }
                else
                {
                    throw new System.IO.IOException(string.Format(COULD_NOT_FIND_LOCALIZED_RESOURCES_ERROR, assembly.GetName()));
                }
            }
            catch (Exception)
            {
                // Any failure inside the try, including the IOException thrown just above, is
                // replaced by a new IOException whose message carries the assembly's full name, so
                // callers see one exception type.
                throw new System.IO.IOException(string.Format(COULD_NOT_FIND_LOCALIZED_RESOURCES_ERROR, assembly.GetName()));
            }
        }

        public String AssemblyName
        {
            get { return this.localAssembly.GetName().Name; }
        }
        public string GetString(string key)
        {
            string value = String.Empty;
            try
            {
                // A resource file that cannot be loaded surfaces here rather than in the
                // constructor, as a MissingManifestResourceException that the catch below turns
                // into the key.
                value = this.resourceManager.GetString(key);
                // A missing entry returns null, so the caller gets the key back; for example,
                // "@Unknown.Key" yields "@Unknown.Key".
                if (value==null)
                    value=key;
            }
            catch (Exception)
            {
                value = key;
            }
            return value;
        }

        public string GetString(CultureInfo culture, string key)
        {
            string value = String.Empty;
            try
            {
                // The lookup falls back through the culture's parent cultures to the neutral
                // resources, and a null culture means the current UI culture.
                value = this.resourceManager.GetString(key, culture);
                if (value == null)
                    value = key;
            }
            catch (Exception)
            {
                value = key;
            }
            return value;
        }

        public string GetDotNetGeneratedString(string key)
        {
            string value = string.Empty;
            StringBuilder sbKeyIdentifier = new StringBuilder();
            sbKeyIdentifier.Append(KEY_START_CHAR);
            sbKeyIdentifier.Append(CSHARP_GENERATED_PREFIX);
            sbKeyIdentifier.Append(key);
            // Unlike the GetString overloads, this has no catch, so a lookup exception reaches the
            // caller; the prefixed key is looked up once to test for null and again for the value.
            if (this.resourceManager.GetString(sbKeyIdentifier.ToString()) == null)
            {
                value = key;
            }
            else
            {
                value = this.resourceManager.GetString(sbKeyIdentifier.ToString());
            }
            return value;
        }
    }
}
