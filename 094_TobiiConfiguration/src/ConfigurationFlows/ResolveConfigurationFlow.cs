/*
 * Picks and runs the next configuration step from the eye tracker's configuration status, chaining
 * child flows. Run reads a resolve configuration once and checks it. InitAndRunFlow then creates a
 * child through the factory for the status. When a display setup child succeeds, the flow polls
 * until the status leaves InvalidMonitorConfiguration and re-enters InitAndRunFlow with the new
 * status. The Done result of a profile or calibration child is forwarded unchanged as this flow's
 * Done. Only one child is kept in _currentFlow. A replaced child is disposed either at once or
 * after a delay through the invoker, and Dispose releases the current one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Configuration.Common.Calibration;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Contract;
using Tobii.Configuration.InteractionEngine;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.EyeX.Config;

namespace Tobii.Configuration.ConfigurationFlows
{
    public class ResolveConfigurationFlow : DisposableBase, IConfigurationFlow
    {
        /// <summary>
        /// This caps the wait for the status to change. With the 100 ms sleep in the polling loop,
        /// that allows about 20 checks.
        /// </summary>
        private const int TimeoutMsToWaitForValidation = 2000;
        private readonly IDeviceStateProvider _deviceStateProvider;
        private readonly IInvoker _invoker;
        private readonly IConfigurationFlowFactory _configurationFlowFactory;
        private readonly IFlowConfigurationResolver _configurationResolver;

        /// <summary>
        /// This is the child whose Done event this flow is subscribed to. It is replaced on each
        /// InitAndRunFlow and is the one released in Dispose.
        /// </summary>
        private IConfigurationFlow _currentFlow;
        /// <summary>
        /// This snapshot is taken only in Run. After display setup, the next flow gets a freshly
        /// polled status but still the url and profile name read here.
        /// </summary>
        private ResolveFlowConfiguration _configuration;

        public event EventHandler<ConfigurationResultEventArgs> Done;

        public ResolveConfigurationFlow(IConfigurationFlowFactory configurationFlowFactory, IInvoker invoker, IFlowConfigurationResolver configurationResolver, IDeviceStateProvider deviceStateProvider)
        {
            _configurationFlowFactory = configurationFlowFactory;
            _invoker = invoker;
            _configurationResolver = configurationResolver;
            _deviceStateProvider = deviceStateProvider;
        }

        protected override void Dispose(bool disposeManaged)
        {
            // Releases only the current child, removing this object's Done handler from it before
            // disposing it.
            DisposeFlow(_currentFlow);
        }

        public FlowType Type => FlowType.Resolve;

        public void Run(EyeTrackerUrl eyeTrackerUrl)
        {
            _configuration = _configurationResolver.GetResolveFlowConfiguration();

            if (_configuration == null)
            {
                this.LogError("ResolveFlow: Failed to start as no valid initial configuration could be accessed from Interaction Engine");
                HandleDone(ConfigurationResult.Error);
                return;
            }

            // A null argument skips the url check; otherwise it must match the resolved url,
            // compared with !=.
            if (eyeTrackerUrl != null && _configuration.EyeTrackerUrl != eyeTrackerUrl)
            {
                this.LogError("ResolveFlow: Eye tracker url does not match the tracker url argument");
                HandleDone(ConfigurationResult.Error);
                return;
            }

            // Unspecified is rejected here before any child is created, so Run reports Error
            // without touching _currentFlow.
            if (_configuration.ConfigurationStatus == ConfigurationStatus.Unspecified)
            {
                this.LogError("ResolveConfigurationFlow: Configuration status is unspecified error or we don't get a valid value from interaction engine..nothing to do");
                HandleDone(ConfigurationResult.Error);
                return;
            }

            InitAndRunFlow(_configuration.ConfigurationStatus);
        }

        private void InitAndRunFlow(ConfigurationStatus configurationStatus)
        {
            this.LogInfo($"Init and run configuration flow for status {configurationStatus}");
            switch (configurationStatus)
            {
                case ConfigurationStatus.InvalidMonitorConfiguration:
                    // For display setup, the previous child is disposed synchronously. If it is
                    // itself a display setup flow, its mapping window is closed first.
                    DisposeCurrentFlow();

                    _currentFlow = _configurationFlowFactory.CreateSetupDisplayConfigurationFlow();
                    _currentFlow.Done += SetupDisplayFlowDone;
                    _currentFlow.Run(_configuration.EyeTrackerUrl);
                    break;

                case ConfigurationStatus.NotHaveAnyProfile:
                case ConfigurationStatus.Profile:
                    // This branch is reached from SetupDisplayFlowDone while the display setup
                    // child is still raising Done. The previous child is captured and disposed
                    // 1000 ms later through the invoker, not torn down inside its own event.
                    if (_currentFlow != null)
                    {
                        var previousFlow = _currentFlow;
                        Task.Delay(1000)
                            .ContinueWith(t =>
                                          {
                                              _invoker.BeginInvoke(() =>
                                                                   {
                                                                       DisposeFlow(previousFlow);
                                                                   });
                                          });
                    }

                    // An empty or null profile name starts the new-profile flow; any other name,
                    // for example "Guest", starts a Recalibrate calibration flow.
                    _currentFlow = string.IsNullOrEmpty(_configuration.ProfileName) ? _configurationFlowFactory.CreateNewProfileFlow() : _configurationFlowFactory.CreateCalibrationFlow(Common.Calibration.CalibrationType.Recalibrate);
                    // These children report through AllFlowDone, which passes their result on
                    // unchanged.
                    _currentFlow.Done += AllFlowDone;
                    _currentFlow.Run(_configuration.EyeTrackerUrl);
                    break;
                case ConfigurationStatus.Unspecified:
                case ConfigurationStatus.HeadProfileError:
                case ConfigurationStatus.MonitorSwitchInProgress:
                    // These statuses end the resolve flow with Error and drop any current child.
                    this.LogInfo($"ResolveConfigurationFlow: Configuration status is {configurationStatus}. Nothing to do for resolve flow.");
                    DisposeCurrentFlow();
                    HandleDone(ConfigurationResult.Error);
                    break;

                default:
                    // A status value outside the known cases throws rather than being reported as
                    // Done.
                    throw new ArgumentOutOfRangeException(nameof(configurationStatus), configurationStatus, null);
            }
        }

        private void SetupDisplayFlowDone(object sender, ConfigurationResultEventArgs eventArgs)
        {
            this.LogInfo("setup display flow done");
            // Any non-success result from display setup, such as Aborted, is passed on as is, and
            // no further flow starts.
            if (eventArgs.ConfigurationResult != ConfigurationResult.Success)
            {
                this.LogWarning("setup display flow failed with error code " + eventArgs.ConfigurationResult);
                HandleDone(eventArgs.ConfigurationResult);
                return;
            }

            ConfigurationStatus status;
            // The poll runs synchronously on the thread that raised the child's Done and can block
            // it for up to the 2000 ms timeout.
            using (var cts = new CancellationTokenSource(TimeoutMsToWaitForValidation))
            {
                if (!TryWaitForConfigurationStatusToChangeFromInvalidMonitorConfiguration(cts.Token, out status))
                {
                    this.LogWarning("resolve flow can not continue as we are still in configuration status Invalid Monitor Configuration");
                    // Reports an error, since the resolve flow cannot continue.
                    HandleDone(ConfigurationResult.Error);
                    return;
                }
            }

            // The status here is never InvalidMonitorConfiguration, so display setup is not
            // restarted in a loop. Profile statuses start the next child, and Unspecified or the
            // error statuses end with Error.
            InitAndRunFlow(status);
        }

        private bool TryWaitForConfigurationStatusToChangeFromInvalidMonitorConfiguration(CancellationToken token, out ConfigurationStatus newConfigurationStatus)
        {
            while (!token.IsCancellationRequested)
            {
                // A failed status read counts as no change and is retried after the sleep.
                if (_deviceStateProvider.TryGetEyeTrackingConfigurationStatus(out newConfigurationStatus) && newConfigurationStatus != ConfigurationStatus.InvalidMonitorConfiguration)
                {
                    return true;
                }

                Thread.Sleep(100);
            }

            // On timeout the out value is set to the status that was still in force, and false
            // makes the caller report Error.
            newConfigurationStatus = ConfigurationStatus.InvalidMonitorConfiguration;
            return false;
        }

        private void DisposeCurrentFlow()
        {
            if (_currentFlow == null)
            {
                return;
            }

            DisposeFlow(_currentFlow);
            // Clearing the field keeps Dispose from releasing the same child a second time.
            _currentFlow = null;
        }

        private void DisposeFlow(IConfigurationFlow configurationFlow)
        {
            if (configurationFlow == null)
            {
                return;
            }

            this.LogInfo($"Dispose flow {configurationFlow.Type}");

            // The handler removed matches the one added in InitAndRunFlow: SetupDisplayFlowDone
            // for display setup, AllFlowDone for all other children. A display setup child also
            // gets its mapping window closed before it is disposed.
            if (configurationFlow.Type == FlowType.SetupDisplay)
            {
                (configurationFlow as SetupDisplayFlow)?.Close();
                configurationFlow.Done -= SetupDisplayFlowDone;
            }
            else
            {
                configurationFlow.Done -= AllFlowDone;
            }

            configurationFlow.Dispose();
        }

        private void AllFlowDone(object sender, ConfigurationResultEventArgs eventArgs)
        {
            HandleDone(eventArgs.ConfigurationResult);
        }

        private void HandleDone(ConfigurationResult result)
        {
            this.LogInfo("ResolveConfigurationFlow: Done");
            // Done carries either a child's result or the Error this flow chose; nothing is raised
            // if no one has subscribed.
            Done?.Invoke(this, new ConfigurationResultEventArgs(result));
        }
    }
}
