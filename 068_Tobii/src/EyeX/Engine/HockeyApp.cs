/*
 * Sets up HockeyApp crash reporting for the process: Init configures the client, registers
 * handlers for unhandled domain, dispatcher and unobserved task exceptions, then sends stored
 * crashes in the background. GetUserSetting reads boolean user settings from the registry.
 */
using System;
using System.Threading.Tasks;

using System.Globalization;

using log4net.Appender;
using log4net.Core;
using Microsoft.HockeyApp;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Engine
{
    public static class HockeyApp
    {
        public static void Init(string identifier)
        {
            // A null or empty identifier leaves the client unconfigured and no handlers
            // registered.
            if (string.IsNullOrEmpty(identifier))
            {
                return;
            }

            var hockeyClient = HockeyClient.Current.Configure(identifier);

            // Any failure here is swallowed so the handler registration below still runs.
            try
            {
                // Try to set qa machine name
                var machineName = Environment.GetEnvironmentVariable("QA_MACHINE", EnvironmentVariableTarget.User);
                if (machineName != null)
                {
                    // A QA_MACHINE value of "lab1" gives contact "QA - lab1"; an empty value gives
                    // just "QA".
                    hockeyClient.SetContactInfo("QA" + (string.Empty != machineName ? " - " + machineName : string.Empty),
                        string.Empty);
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
            
            HockeyClient.Current.EnableLogging();
            HockeyClient.Current.AddDomainUnhandledExceptionHandler();
            HockeyClient.Current.AddDispatcherUnhandledExceptionHandler();
            HockeyClient.Current.AddUnobservedTaskExceptionHandler();

            // Init returns without waiting for the upload.
            Task.Run(() => HockeyClient.Current.SendCrashesAsync()); // just leave this one, we don't need to wait
        }

        private static bool GetUserSetting(string setting)
        {
            using (RegistryKey featuresKey = RegistryHive32Helper.OpenSubKey(RegistryKeys.CurrentUserSettingsRoot, false))
            {
                var featureUsageData = featuresKey.GetValue(setting, null);
                // A missing value counts as enabled; otherwise it is converted with invariant
                // culture.
                if (featureUsageData == null) return true;

                return Convert.ToBoolean(featureUsageData, CultureInfo.InvariantCulture);
            }
        }
    }
}
