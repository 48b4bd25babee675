/*
 * Checks once, at construction, whether a lite software bundle is installed by reading an account
 * value from the 32-bit view of the local machine registry.
 */
using System;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class BundleInformation : IBundleInformation
    {
        public BundleInformation()
        {
            LiteSoftwareInstalled = HasLiteBundleInstalled();
        }

        public bool LiteSoftwareInstalled { get; private set; }

        private bool HasLiteBundleInstalled()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Tobii\TobiiUpdater", false))
                {
                    // A missing key or value gives null here, so the check below fails and the
                    // method returns false.
                    var value = key?.GetValue("Account");
                    // Case-insensitive substring test, so both "LITE" and "MyLiteAccount" count as
                    // installed.
                    if (value != null && value.ToString().ToLowerInvariant().Contains("lite"))
                    {
                        this.LogInfo("Lite bundle is installed");
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors such as denied registry access are logged and fall through to the false
                // result.
                this.LogWarning($"Failed to read registry key account {e}");
            }
            this.LogInfo("Lite bundle is not installed");
            return false;
        }
    }

    public interface IBundleInformation
    {
        bool LiteSoftwareInstalled { get; }
    }
}
