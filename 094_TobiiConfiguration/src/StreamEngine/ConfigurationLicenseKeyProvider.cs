/*
 * Supplies the license key text from an embedded resource, serving both the configuration's and
 * the streaming library's license interfaces. Key rereads the resource on every access by calling
 * GetLicenseKey.
 */
using System;
using System.IO;
using System.Reflection;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Utils;

namespace Tobii.Configuration.StreamEngine
{
    /// <summary>
    ///     Provides the stream engine license key.
    /// </summary>
    public class ConfigurationLicenseKeyProvider: ILicenseKeyProvider, Experience.Streaming.Definitions.ILicenseProvider
    {
        private const string LicenseKeyResourceName = "se_license_key_tobii";

        /// <summary>
        ///     The key the stream engine connection is opened with.
        /// </summary>
        public string Key => GetLicenseKey();

        /// <summary>
        ///     Loads the license key text from embedded resource.
        /// </summary>
        /// <returns></returns>
        public string GetLicenseKey()
        {
            try
            {
                var localResourceHelper = new LocalResourceHelper();
                var licenseKey = localResourceHelper.ReadResourceText(LicenseKeyResourceName, Assembly.GetAssembly(typeof(ConfigurationLicenseKeyProvider)));
                // Blank or whitespace-only text from this class's own assembly falls back to the
                // same resource name in the entry assembly.
                if (string.IsNullOrWhiteSpace(licenseKey))
                {
                    licenseKey = localResourceHelper.ReadResourceText(LicenseKeyResourceName, Assembly.GetEntryAssembly());
                }

                return licenseKey;
            }
            catch (System.OutOfMemoryException) { }
            catch (System.IO.IOException) { }
            catch (System.ArgumentException) { }
            catch (System.BadImageFormatException) { }
            catch (System.NotImplementedException) { }

            // Only the five caught exception types lead here and give an empty key; any other
            // exception propagates to the caller.
            return string.Empty;
        }
    }
}
