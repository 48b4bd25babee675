/*
 * Exposes two per-user registry flags as read-only booleans. Each property reads its value anew on
 * every access through the ReadBoolean extension.
 */
using Microsoft.Win32;
using Briteza.Bundle.Utils.Extensions;

namespace Briteza.Bundle.Utils
{
    public static class RegistryKeys
    {
        private const string EyeAssistRegistryPath = @"Software\Tobii\EyeAssist";
        private const string IsDisplaySetupConfiguredRegistryValue = "DisplaySetupConfigured";
        private const string IsEyeTrackerConnectedRegistryValue = "IsEyeTrackerConnected";

        private static readonly RegistryKey LocalMachineBaseKey = Registry.LocalMachine;
        private static readonly RegistryKey CurrentUserBaseKey = Registry.CurrentUser;
        private static readonly RegistryKey LocalMachineBaseKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        /// <summary>
        /// Reads under HKEY_CURRENT_USER, so the answer applies to the user running the process.
        /// </summary>
        public static bool IsDisplaySetupConfigured => CurrentUserBaseKey.ReadBoolean(EyeAssistRegistryPath,
            IsDisplaySetupConfiguredRegistryValue);

        public static bool IsEyeTrackerConnected => CurrentUserBaseKey.ReadBoolean(EyeAssistRegistryPath,
            IsEyeTrackerConnectedRegistryValue);
    }
}
