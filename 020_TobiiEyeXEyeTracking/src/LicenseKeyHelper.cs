/*
 * Loads the Stream Engine license key text from a resource embedded in this assembly. It chooses
 * between two resource names depending on whether the temporary driver account is installed. Any
 * failure to find or read the resource yields an empty string rather than an exception.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry.Driver;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;

namespace Tobii.EyeX.EyeTracking
{
    public sealed class LicenseKeyHelper
    {
        public static string GetLicenseKey(IDriverAccountProvider driverAccountProvider)
        {
            string LicenseKeyResourceName = LicenseKeyResourceNameProduction;

            // When the temporary stream engine account is installed, the limited key is chosen instead of the
            // production key.
            if (driverAccountProvider.IsDriverInstalled(DriverAccountName.StreamEngineTemporary))
            {
                LicenseKeyResourceName = LicenseKeyResourceNameTemporary;
                driverAccountProvider.LogInfo($"Selected temporary license for evaluation purposes.");
            }

            var currentAssembly = Assembly.GetAssembly(typeof(LicenseKeyHelper));
            // Resources are matched by name suffix, and the first match wins. A resource ending in
            // se_license_key_tobii_limited does not end in se_license_key_tobii, so the production
            // lookup does not pick the limited resource.
            var resourceName = currentAssembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(LicenseKeyResourceName));
            if (!string.IsNullOrWhiteSpace(resourceName))
            {
                try
                {
                    var stream = currentAssembly.GetManifestResourceStream(resourceName);
                    if (stream == null)
                    {
                        return string.Empty;
                    }

                    // The whole resource is read as UTF-16 text (Encoding.Unicode).
                    var reader = new StreamReader(stream, Encoding.Unicode);
                    return reader.ReadToEnd();                    
                }
                catch (OutOfMemoryException) { }
                catch (IOException) { }
                catch (ArgumentException) { }
                catch (BadImageFormatException) { }
                catch (NotImplementedException) { }
            }
            // Reached when no resource name matches, or when one of the caught exceptions occurs.
            return string.Empty;
        }

        const string LicenseKeyResourceNameTemporary = "se_license_key_tobii_limited";
        const string LicenseKeyResourceNameProduction = "se_license_key_tobii";
    }
}
