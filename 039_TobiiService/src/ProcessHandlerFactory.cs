/*
 * Builds the list of process handlers to supervise, in a fixed order: two monitored executables,
 * three app entries, then one service handler per name the runtime selector returns. Both
 * executables are located through path functions and may start only once a predicate reports the
 * EULA is accepted for the active session. The second one also needs a registry switch to be on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Tobii.Service.EulaUtil;
using Tobii.Service.Plugin;
using Tobii.Service.TemporaryCommon;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Registry.Driver;

namespace Tobii.Service
{
    internal sealed class ProcessHandlerFactory : IProcessHandlerFactory
    {
        private readonly IEulaHelper _eulaHelper;
        private readonly IDriverAccountProvider _driverAccountProvider;

        public ProcessHandlerFactory(IEulaHelper eulaHelper, IDriverAccountProvider driverAccountProvider)
        {
            _eulaHelper = eulaHelper;
            _driverAccountProvider = driverAccountProvider;
        }

        public List<IProcessHandler> Create()
        {
            var handlers = new List<IProcessHandler>();

            // eye tracking engine
            var processRunnerArgs = new ProcessRunnerArgs(
                "EyeX Engine",
                "Tobii.EyeX.Engine",
                GetEnginePath)
            {
                UiAccess = true,
                PollInterval = 500,
                ShouldStartAfterEulaCheckPredicate = IsReadyToStartProcesses
            };

            handlers.Add(new ProcessHandler(processRunnerArgs));

            // Unlike the first entry, this one also needs StartPredicate to pass and runs with
            // high integrity.
            processRunnerArgs = new ProcessRunnerArgs(
                "EyeX Interaction",
                "Tobii.EyeX.Interaction",
                GetInteractionPath)
            {
                PollInterval = 500,
                StartPredicate = IsEyeXInteractionEnabledFor,
                ShouldStartAfterEulaCheckPredicate = IsReadyToStartProcesses,
                HighIntegrity = true,
                UiAccess = true
            };

            handlers.Add(new ProcessHandler(processRunnerArgs));

            // portal
            handlers.Add(new AppProcessHandler("Tobii.EyeTracking.Portal.WPF"));

            //troubleshooter
            handlers.Add(new AppProcessHandler("Tobii.EyeTracking.Portal.Troubleshooter"));

            // configuration
            handlers.Add(new AppProcessHandler("Tobii.Configuration"));

            var processHandlers = handlers;
            // If the selector yields no names, only the five fixed handlers are returned.
            foreach (var serviceName in RuntimeServiceSelector.Select())
            {
                this.LogInfo($"Monitoring platform runtime service: {serviceName}");
                // The flag is false only when the provider reports the gaze interaction device as
                // installed only.
                processHandlers.Add(
                    new ServiceProcessHandler(serviceName,
                        !_driverAccountProvider.IsInstalledOnly(DeviceType.GazeInteraction)));
            }

            return processHandlers;
        }

        private static string GetEnginePath()
        {
            return GetFullPathFor("Tobii.EyeX.Engine.exe");
        }

        private static string GetInteractionPath()
        {
            return GetFullPathFor("Tobii.EyeX.Interaction.exe");
        }

        private static string GetFullPathFor(string processFileName)
        {
            var path = AppPathHelper.GetAppPath(processFileName);
            // Yields null instead of a path when the app folder is not found, so the path
            // functions above can return null.
            return path == null ? null : Path.Combine(path, processFileName);
        }

        /// <summary>
        /// The session id is ignored because the switch is read machine-wide. A missing or
        /// non-string value counts as enabled and the text is compared case-insensitively, so
        /// "True" enables while "false" or "0" disables.
        /// </summary>
        private static bool IsEyeXInteractionEnabledFor(uint activeSessionId)
        {
            var regValue =
                Registry.GetValue(EyeXInteractionConstants.CommonSettingsRoot, "InteractionEnabled", null) as string;
            return regValue == null || regValue.ToLower() == "true";
        }

        private bool IsReadyToStartProcesses(uint activeSessionId)
        {
            // Starting is allowed when the EULA need not be waited for, or when it is accepted for
            // this session.
            var isAccepted = !_eulaHelper.ShouldWaitForEula() || _eulaHelper.IsEulaAccepted(activeSessionId);
            // The watch is registered on every call, whether or not the EULA is already accepted.
            _eulaHelper.WatchForEulaAcceptanceChange(activeSessionId);
            return isAccepted;
        }
    }
}
