/*
 * Launches configuration applications by id. Each supported id maps to a flow type, which is
 * handed to a ConfigurationAppLauncher that runs the flow as a task. TryLaunch turns away ids
 * outside a fixed list of seven, starts the flow, and waits briefly to catch an immediate failure.
 * A continuation on the flow's task raises ApplicationExit with the mapped exit code. TryLaunch
 * raises ApplicationLaunched itself, so the two events are raised from different places and in no
 * fixed order.
 */
namespace Tobii.EyeX.ConfigLauncher
{
    using System;
    using System.Collections.Generic;

    using ConfigurationRequest;
    using Experience.Logging.Abstractions;
    using Tobii.Tech.NETCommon.ClrExtensions;

    public sealed class ConfigApplicationLauncher : DisposableBase, IConfigApplicationLauncher
    {
        private readonly IConfigurationAppLauncher _configurationAppLauncher;

        public event EventHandler<ConfigApplicationExitEventArgs> ApplicationExit;

        public event EventHandler<ConfigApplicationLaunchedEventArgs> ApplicationLaunched;

        public ConfigApplicationLauncher()
        {
            _configurationAppLauncher = new ConfigurationAppLauncher();
        }

        /// <summary>
        /// Ids TryLaunch accepts. This list must match the cases in FlowTypeFromApplicationId: an
        /// id listed here without a case there would throw. Alias names such as Calibration pass
        /// because they share values with listed ids.
        /// </summary>
        private readonly List<ConfigApplicationId> _supportedConfigApplicationIds = new List<ConfigApplicationId>
        {
            ConfigApplicationId.Calibrate,
            ConfigApplicationId.CreateNewProfile,
            ConfigApplicationId.EyePosition,
            ConfigApplicationId.GuestCalibration,
            ConfigApplicationId.QuickCalibration,
            ConfigApplicationId.ResolveConfiguration,
            ConfigApplicationId.SetupDisplay
        };
        public bool TryLaunch(ConfigApplicationId applicationId, string args = "")
        {
            this.LogInfo($"Try launch application {applicationId}");
            this.LogDebug($"Try launch application {applicationId} with arguments {args}");

            // Ids outside the list, such as Diagnostics, return false without starting anything
            // and without raising either event.
            if (!_supportedConfigApplicationIds.Contains(applicationId))
            {
                this.LogWarning($"Tried to launch unsupported configuration application {applicationId}");
                return false;
            }

            var task = _configurationAppLauncher.RunConfigurationFlow(FlowTypeFromApplicationId(applicationId));

            // The continuation runs whenever the flow ends, including an immediate AlreadyRunning
            // or LaunchError, so ApplicationExit is raised even for launches that return false
            // here.
            task.ContinueWith((result) => RaiseProcessExit(applicationId, task.Result));
            // Waiting up to 200 ms catches results that arrive at once, such as AlreadyRunning
            // when a flow is still active. A flow still running after 200 ms counts as launched.
            task.Wait(200);

            // A task that already finished with Success still counts as launched, so
            // ApplicationExit can come before ApplicationLaunched.
            if (task.IsCompleted)
            {
                if (task.Result != ConfigurationRequest.ConfigurationRequestResult.Success)
                {
                    return false;
                }
            }

            RaiseProcessLaunched(applicationId);

            return true;
        }

        private static Tobii.Configuration.Contract.FlowType FlowTypeFromApplicationId(ConfigApplicationId applicationId)
        {
            switch (applicationId)
            {
                case ConfigApplicationId.Calibrate:
                    return Tobii.Configuration.Contract.FlowType.Calibrate;
                case ConfigApplicationId.CreateNewProfile:
                    return Tobii.Configuration.Contract.FlowType.CreateNewProfile;
                case ConfigApplicationId.EyePosition:
                    return Tobii.Configuration.Contract.FlowType.EyePosition;
                case ConfigApplicationId.GuestCalibration:
                    return Tobii.Configuration.Contract.FlowType.GuestCalibration;
                case ConfigApplicationId.QuickCalibration:
                    return Tobii.Configuration.Contract.FlowType.QuickCalibration;
                case ConfigApplicationId.ResolveConfiguration:
                    return Tobii.Configuration.Contract.FlowType.ResolveConfiguration;
                case ConfigApplicationId.SetupDisplay:
                    return Tobii.Configuration.Contract.FlowType.SetupDisplay;
                // Reached only for ids missing from the supported list, because TryLaunch checks
                // that list first.
                default: throw new ArgumentOutOfRangeException($"There is no corresponding FlowType for config application id: {applicationId}.");
            }
        }

        public string GetProcessName(ConfigApplicationId applicationId)
        {
            return "";
        }

        private void RaiseProcessExit(ConfigApplicationId applicationId, ConfigurationRequestResult requestResult)
        {
            var exitCode = ToApplicationExitCode(requestResult);
            // Success and a user abort are normal endings and are not logged. AlreadyRunning or
            // LaunchError, for example, are.
            if (exitCode != ConfigApplicationExitCode.Aborted && exitCode != ConfigApplicationExitCode.Success)
            {
                this.LogInfo($"Failed running application {applicationId} with error code {exitCode}.");
            }
            ApplicationExit?.Invoke(this, new ConfigApplicationExitEventArgs(applicationId, exitCode));
        }

        private void RaiseProcessLaunched(ConfigApplicationId applicationId)
        {
            ApplicationLaunched?.Invoke(this, new ConfigApplicationLaunchedEventArgs(applicationId));
        }

        private static ConfigApplicationExitCode ToApplicationExitCode(ConfigurationRequestResult requestResult)
        {
            switch (requestResult)
            {
                case ConfigurationRequestResult.Success:
                    return ConfigApplicationExitCode.Success;
                case ConfigurationRequestResult.AlreadyRunning:
                    return ConfigApplicationExitCode.AlreadyRunning;
                case ConfigurationRequestResult.ArgumentError:
                    return ConfigApplicationExitCode.ArgumentError;
                case ConfigurationRequestResult.Aborted:
                    return ConfigApplicationExitCode.Aborted;
                case ConfigurationRequestResult.ConfigurationError:
                    return ConfigApplicationExitCode.ConfigurationError;
                case ConfigurationRequestResult.LaunchError:
                    return ConfigApplicationExitCode.LaunchError;
                // Any other value, such as an integer cast to the enum, is treated as a launch
                // error.
                default:
                    return ConfigApplicationExitCode.LaunchError;
            }
        }
    }
}
