/*
 * Reads the license key text embedded as a manifest resource, first from this assembly and then,
 * if that gives blank text, from the entry assembly. The listed exception types raised during
 * lookup or reading are swallowed and turn into an empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Tobii.EyeX.Troubleshoot.StreamEngine
{
    public static class LicenseKeyProvider
    {
        const string LicenseKeyResourceName = @"se_license_key_config";

        /// <summary>
        /// Get the config license key
        /// </summary>
        /// <remarks>It is the responsibility of caller to ignore exception and use time-limited key in such cases</remarks>
        /// <returns></returns>
        public static string GetLicenseKey()
        {
            try
            {
                var text = ReadResourceText(LicenseKeyResourceName, Assembly.GetAssembly(typeof(LicenseKeyProvider)));
                if (string.IsNullOrWhiteSpace(text))
                    text = ReadResourceText(LicenseKeyResourceName, Assembly.GetEntryAssembly());
                return text;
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
            // The first resource whose name ends with the given name is used, so the namespace
            // prefix on embedded resource names does not matter. If no resource matches, the
            // result is an empty string.
            var resourcePath = asm.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(resourceName));
            if (!string.IsNullOrWhiteSpace(resourcePath))
            {
                var stream = asm.GetManifestResourceStream(resourcePath);
                if (stream == null)
                {
                    return string.Empty;
                }

                // The resource is read as UTF-16 through Encoding.Unicode, though a byte order
                // mark in the stream can override that.
                return new StreamReader(stream, Encoding.Unicode).ReadToEnd();
            }
            return string.Empty;
        }
    }
}
