/*
 * Supplies the Stream Engine license key as text read from an embedded resource. On the first Key
 * read, the temporary resource name is chosen if the Stream Engine temporary driver account is
 * installed, and the production name otherwise. The assembly containing this class is searched
 * first and the entry assembly second, and the result is cached.
 */
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Definitions;
using Tobii.Tech.NETCommon.Registry.Driver;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Tobii.Experience.Streaming.DeviceAdapter.Util
{
    public sealed class LicenseProvider : ILicenseProvider
    {
        public string Key
        {
            get
            {
                // GetLicenseKey never returns null, so after the first read the value is cached
                // even when it is empty, and the lookup is not repeated.
                if (_key == null)
                {
                    _key = GetLicenseKey(_driverAccountProvider);
                }
                return _key;
            }
        }

        private IDriverAccountProvider _driverAccountProvider;
        private string _key;

        private const string LicenseKeyResourceNameTemporary = "se_license_key_tobii_limited";
        private const string LicenseKeyResourceNameProduction = "se_license_key_tobii";

        public LicenseProvider(IDriverAccountProvider driverAccountProvider)
        {
            _driverAccountProvider = driverAccountProvider;
        }
        
        private static string GetLicenseKey(IDriverAccountProvider driverAccountProvider)
        {
            string licenseKeyResourceName = LicenseKeyResourceNameProduction;
            if (driverAccountProvider != null && driverAccountProvider.IsDriverInstalled(DriverAccountName.StreamEngineTemporary))
            {
                driverAccountProvider.LogInfo("Selected temporary license for evaluation purposes.");
                licenseKeyResourceName = LicenseKeyResourceNameTemporary;
            }

            try
            {
                // Try common assembly first (license is (re)linked into the common assembly)
                var commonAssembly = Assembly.GetAssembly(typeof(LicenseProvider));
                string key = ReadResourceText(licenseKeyResourceName, commonAssembly);
                // A resource that is missing or holds only whitespace in the first assembly counts
                // as absent.
                if (string.IsNullOrWhiteSpace(key)) // If not, check in the entry assembly, as fallback solution
                {
                    var entryAssembly = Assembly.GetEntryAssembly();
                    key = ReadResourceText(licenseKeyResourceName, entryAssembly);
                }
                return key;
            }
            catch (OutOfMemoryException) { }
            catch (IOException) { }
            catch (ArgumentException) { }
            catch (BadImageFormatException) { }
            catch (NotImplementedException) { }

            // Any of the caught exception types leads to an empty key rather than an error.
            return string.Empty;
        }
        
        private static string ReadResourceText(string resourceName, Assembly asm)
        {
            // Matching is by suffix and ignores case, so a resource named with a namespace prefix
            // is found. The production name does not match the temporary resource, because that
            // name ends in _limited.
            string resourcePath = asm.GetManifestResourceNames()
                                       .FirstOrDefault(r => r.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrWhiteSpace(resourcePath))
            {
                var stream = asm.GetManifestResourceStream(resourcePath);
                if (stream is null) return string.Empty;
                // The text is decoded as UTF-16 (Encoding.Unicode) unless the stream begins with a
                // byte order mark naming another encoding.
                using (StreamReader reader = new StreamReader(stream, Encoding.Unicode))
                {
                    return reader.ReadToEnd();
                }
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
