/*
 * Reads the Version value under the local-machine bundle key. A missing key gives null; a missing
 * value throws on ToString, which the empty catch swallows, so that also gives null.
 */
using Microsoft.Win32;
using System;

namespace Tobii.EyeX.Common
{
    public static class BundleInfoProvider
    {
        private const string BundleRegistryKey = @"SOFTWARE\Tobii\TobiiUpdater\EyeXBundle";
        
        public static string GetBundleVersion()
        {
            string version = null;
            try {
                
                using (RegistryKey hklm = Registry.LocalMachine.OpenSubKey(BundleRegistryKey))
                {
                    version = hklm?.GetValue("Version").ToString();
                }

            } catch (Exception) { }
            return version;
        }
    }
}
