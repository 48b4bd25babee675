/*
 * Supplies a license key read once, at construction, from an embedded text resource whose name
 * ends with se_license_key_tobii. The resource is looked up first in this class's assembly and
 * then in the entry assembly. A read failure of one of the caught exception types yields an empty
 * key instead of an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class LicenseProvider : ILicenseProvider
    {
        private const string LicenseKeyResourceName = "se_license_key_tobii";

        public string Key { get; }

        public LicenseProvider()
        {
            Key = GetLicenseKey();
        }

        private static string GetLicenseKey()
        {
            try
            {
                var key = ReadResourceText(LicenseKeyResourceName, Assembly.GetAssembly(typeof(LicenseProvider)));

                // Whitespace-only text counts as absent and triggers the entry-assembly fallback.
                if (string.IsNullOrWhiteSpace(key))
                {
                    key = ReadResourceText(LicenseKeyResourceName, Assembly.GetEntryAssembly());
                }

                return key;
            }
            catch (OutOfMemoryException)
            {
            }
            catch (IOException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (BadImageFormatException)
            {
            }
            catch (NotImplementedException)
            {
            }

            return string.Empty;
        }

        private static string ReadResourceText(string resourceName, Assembly asm)
        {
            // Matches by suffix, ignoring case, because manifest resource names carry a namespace
            // prefix; if several names match, the first listed wins.
            var resource = asm.GetManifestResourceNames().FirstOrDefault(r =>
                r.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));

            if (string.IsNullOrWhiteSpace(resource) == false)
            {
                var resourceStream = asm.GetManifestResourceStream(resource);
                if (resourceStream == null)
                {
                    return string.Empty;
                }

                // Decodes as UTF-16 little-endian; StreamReader still honors a byte-order mark if
                // the resource has one.
                using (var manifestResourceStream = new StreamReader(resourceStream, Encoding.Unicode))
                {
                    return manifestResourceStream.ReadToEnd();
                }
            }

            return string.Empty;
        }
    }
}
