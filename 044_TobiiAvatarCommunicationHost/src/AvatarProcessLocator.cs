/*
 * Finds the renderer executable. It looks first in a fixed subfolder beside the entry assembly,
 * then at a path read from the 64-bit local-machine registry, and returns null when neither file
 * exists.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.AvatarCommunication.Host
{
    public class AvatarProcessLocator : IAvatarProcessLocator
    {
        private const string DefaultRendererFolderName = "TobiiAvatarCamera";
        private const string DefaultRendererFileName = "TobiiAvatarCamera.exe";

        public string GetRenderersLocation()
        {
            // For an entry assembly in folder D, the local candidate is
            // D\TobiiAvatarCamera\TobiiAvatarCamera.exe. It wins over the registry path whenever
            // that file exists.
            var localRendererFile = GetLocalRendererFile();
            if (!string.IsNullOrEmpty(localRendererFile) && File.Exists(localRendererFile))
            {
                this.LogDebug($"Renderer located locally at '{localRendererFile}'");
                return localRendererFile;
            }

            var preinstalledFile = GetPreinstalledFile();
            if (!string.IsNullOrEmpty(preinstalledFile) && File.Exists(preinstalledFile))
            {
                this.LogDebug($"Preinstalled renderer located at '{preinstalledFile}'");
                return preinstalledFile;
            }

            this.LogDebug("Failed to locate avatar renderer");
            return null;
        }

        private string GetLocalRendererFile()
        {
            // The entry assembly or its location can be missing; null is then returned and the
            // local candidate is skipped.
            var entryLocation = Assembly.GetEntryAssembly()?.Location;
            if (string.IsNullOrEmpty(entryLocation))
            {
                return null;
            }

            return Path.Combine(Path.Combine(Path.GetDirectoryName(entryLocation),
                DefaultRendererFolderName),
                DefaultRendererFileName);
        }

        private string GetPreinstalledFile()
        {
            try
            {
                // The 64-bit view is opened explicitly, so a 32-bit process reads the same key
                // rather than the redirected 32-bit one.
                using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey bundleKey = localMachineKey?.OpenSubKey(@"SOFTWARE\Tobii\Bundle"))
                {
                    // A missing key or value gives null; any other value is converted to its
                    // string form.
                    return bundleKey?.GetValue("AvatarRendererFullPath")?.ToString();
                }
            }
            catch (Exception e)
            {
                // Registry failures are logged and treated the same as not found.
                this.LogError("Failed to read the preinstalled avatar renderer's location from registry", e);
            }

            return null;
        }
    }
}
