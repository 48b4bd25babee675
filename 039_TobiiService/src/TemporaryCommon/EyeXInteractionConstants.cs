/*
 * Holds the interaction process name and the registry locations of its settings.
 */
using Microsoft.Win32;

using Tobii.Tech.NETCommon.Registry;

namespace Tobii.Service.TemporaryCommon
{
    public static class EyeXInteractionConstants
    {
        public const string ProcessName = "Tobii.EyeX.Interaction";

        public const string EyeXRegistryRoot = @"SOFTWARE\Tobii\EyeX";
        public const string InteractionEnabledKey = @"InteractionEnabled";
        /// <summary>
        /// Unlike EyeXRegistryRoot, this path includes the HKEY_LOCAL_MACHINE hive name, and it is
        /// a writable static field rather than a constant.
        /// </summary>
        public static string CommonSettingsRoot = Registry.LocalMachine.Name + @"\SOFTWARE\Tobii\EyeX";
    }
}
