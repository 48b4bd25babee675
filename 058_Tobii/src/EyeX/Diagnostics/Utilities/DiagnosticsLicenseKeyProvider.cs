using System;
using System.IO;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Utils;


namespace Tobii.EyeX.Diagnostics.Utilities
{
    /// <summary>
    /// An implementation of <see cref="ILicenseKeyProvider"/> which is able to easily access
    /// the license key for the diagnostics utility.
    /// </summary>
    public class DiagnosticsLicenseKeyProvider : ILicenseKeyProvider
    {
        /// <summary>
        /// This is the name of the resource inside this assembly that holds the key text.
        /// </summary>
        private const string LicenseKeyResourceName = @"se_license_key_config";

        /// <summary>
        /// Gets the secret license key in string format.  This method is called to retrieve the
        /// actual secret code from a developer when creating <see cref="IEyeTrackerConnection"/>
        /// instances, but is presented in a form that can grab the value from a resource file.
        /// </summary>
        /// <returns>A string that represents a Tobii license key.</returns>
        public string GetLicenseKey()
        {
            try
            {
                // The resource is read on every call; nothing is cached.
                return new LocalResourceHelper().ReadResourceText(LicenseKeyResourceName, System.Reflection.Assembly.GetAssembly(typeof(DiagnosticsLicenseKeyProvider)));
            }
            catch (OutOfMemoryException ex)
            {
                // Only the listed exception types are caught. Any other exception propagates to
                // the caller.
                LogException(ex);
            }
            catch (IOException ex)
            {
                LogException(ex);
            }
            catch (ArgumentException ex)
            {
                LogException(ex);
            }
            catch (BadImageFormatException ex)
            {
                LogException(ex);
            }
            catch (NotImplementedException ex)
            {
                LogException(ex);
            }

            // The caller receives an empty string rather than an exception when reading fails. It
            // cannot tell a failed read from an empty resource.
            return String.Empty;
        }

        private void LogException(Exception ex)
        {
            // The full exception text, including the stack trace, is logged at info level.
            this.LogInfo("Error accessing/reading the license: " + ex);
        }
    }
}
