/*
 * Supplies the license key through an instance interface. It reads the named resource via
 * LocalResourceHelper from this assembly and, when that text is blank, from the entry assembly.
 * The listed exception types are swallowed and produce an empty string, so callers get empty text
 * rather than an exception for those failures.
 */
using System;
using System.IO;
using System.Reflection;
using Tobii.Configuration.Common.Utils;

namespace Tobii.EyeX.Troubleshoot.StreamEngine
{
    public class StreamEngineLicenseKeyProvider : IStreamEngineLicenseKeyProvider
    {
        const string LicenseKeyResourceName = @"se_license_key_config";

        /// <summary>
        /// Get the config license key
        /// </summary>
        /// <remarks>It is the responsibility of caller to ignore exception and use time-limited key in such cases</remarks>
        /// <returns></returns>
        public string GetLicenseKey()
        {
            try
            {
                var text = new LocalResourceHelper().ReadResourceText(LicenseKeyResourceName, Assembly.GetAssembly(typeof(StreamEngineLicenseKeyProvider)));
                // Null, empty or whitespace-only text all trigger the entry assembly fallback.
                if (string.IsNullOrWhiteSpace(text))
                {
                    text = new LocalResourceHelper().ReadResourceText(LicenseKeyResourceName, Assembly.GetEntryAssembly());
                }
                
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
    }
}
