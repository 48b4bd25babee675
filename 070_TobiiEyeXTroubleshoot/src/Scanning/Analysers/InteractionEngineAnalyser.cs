/*
 * Connects to the Interaction Engine through a Host, reads a series of engine states, and then
 * checks live gaze data, reporting each step as progress and clearing Passed on failures.
 * RunAnalysis sets the order: connect with a five-second wait, check that eye tracking is enabled
 * and then the device status, check screen bounds, display size and profile, and only if both
 * tracking checks succeeded stream lightly filtered gaze points. Samples reach the shared
 * GazePointValidator through the stream's Next handler, which is attached only while validation
 * runs. The host is disconnected and released at the end of every run, while the validator lives
 * until Dispose.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Troubleshoot.Monitor;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers.GazeValidation;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers
{
    public class InteractionEngineAnalyser : ComponentAnalyserBase, IInteractionEngineAnalyser
    {
        private Host _eyeXHost;
        /// <summary>
        /// Created once in the constructor and kept across runs; StreamOnNext feeds it samples and
        /// Dispose releases it.
        /// </summary>
        private readonly GazePointValidator _gazePointValidator;
        private GazePointDataStream _stream;

        /// <summary>
        /// Screen bounds are compared in pixels and display size in millimetres, each side on its
        /// absolute value, so a negative extent counts by its magnitude.
        /// </summary>
        private const int MinimumScreenBoundsWidthPixels = 10;
        private const int MinimumScreenBoundsHeightPixels = 10;
        private const int MinimumDisplaySizeWidthMm = 100;
        private const int MinimumDisplaySizeHeightMm = 100;

        public InteractionEngineAnalyser()
        {
            // Passes 60 required samples, a 3 second sample time and a 7 second validation
            // timeout; how these combine is decided inside GazePointValidator.
            _gazePointValidator = new GazePointValidator(requiredSamples:60,
                sampleTimeSeconds: 3,
                validationTimeoutSeconds: 7);
        }

        public override ComponentId ComponentId => ComponentId.InteractionEngine;
        public override ScanningSteps ScanningStep => ScanningSteps.ConnectToInteractionEngine;

        /// <summary>
        /// Only the validator is released here, because the host is disposed at the end of each
        /// RunAnalysis call.
        /// </summary>
        public override void Dispose()
        {
            _gazePointValidator?.Dispose();
        }

        protected override void RunAnalysis(CancellationToken cancellationToken)
        {
            try
            {
                _eyeXHost = new Host(null);
                // The connection is enabled before waiting, so the state-change events the wait
                // relies on can arrive.
                _eyeXHost.EnableConnection();

                // Wait(5000) blocks for up to five seconds and returns false on timeout; the early
                // return still passes through finally, so the host is released.
                if (!WaitForConnectionToInteractionEngine(cancellationToken).Wait(5000))
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, $"Failed to connect to Interaction Engine, it is in state {_eyeXHost.Context.ConnectionState}"));
                    Passed = false;
                    return;
                }
                ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Done, $"Connected to Interaction Engine, it is in state {_eyeXHost.Context.ConnectionState}"));

                // The && short-circuits, so device status is read only when tracking is enabled;
                // for example, a disabled tracker skips the status query and the gaze stream.
                var trackingWasOk = ValidateEyeTrackingIsEnabled();
                trackingWasOk = trackingWasOk && ValidateDeviceStatusIsTracking();

                // These checks run whatever the tracking result and clear Passed themselves
                // without stopping the analysis.
                ValidateScreenBoundsAndDisplaySize();
                ValidateProfile();

                if (trackingWasOk)
                {
                    _stream = _eyeXHost.Streams.CreateGazePointDataStream(GazePointDataMode.LightlyFiltered, true);

                    VallidateGazeData(cancellationToken);
                }
            }
            catch (Exception ex)
            {
                // Catches anything from the steps above, including exceptions that blocking
                // .Result calls on engine states raise wrapped in AggregateException.
                ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, "Failed with exception", ex));
                Passed = false;
            }
            finally
            {
                // Null-conditional because the Host constructor may have thrown before the field
                // was set; nulling the field keeps a later run from reusing a disposed host.
                _eyeXHost?.DisableConnection();
                _eyeXHost?.Dispose();
                _eyeXHost = null;
            }

            // Steps only ever clear Passed; reaching the end with it still set reports Done and
            // marks the run as passed.
            if (!Passed)
            {
                return;
            }

            ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Done, "Done"));
            Passed = true;
        }

        /// <summary>
        /// Returns an already completed task when cancellation is requested or the engine is
        /// already connected; otherwise it returns a task that the state-change handler completes
        /// on the first Connected event, or on any event seen after cancellation. TrySetResult
        /// ignores later events once the task is done.
        /// </summary>
        private Task WaitForConnectionToInteractionEngine(CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();

            EventHandler<ConnectionStateChangedEventArgs> connectionStateChanged = (sender, e) =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    tcs.TrySetResult(true);
                    return;
                }

                if (e.State == ConnectionState.Connected)
                {
                    tcs.TrySetResult(true);
                }
            };

            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromResult(true);
            }

            // Subscribing before reading the current state means a connection made between the two
            // steps still completes the task.
            _eyeXHost.Context.ConnectionStateChanged += connectionStateChanged;

            if (_eyeXHost.Context.ConnectionState == ConnectionState.Connected)
            {
                return Task.FromResult(true);
            }

            ReportProgress(new ProgressInfo(ScanningSteps.ConnectToInteractionEngine, ProgressInfoType.Message, "Waiting for connection to Interaction Engine..."));

            return tcs.Task;
        }

        /// <summary>
        /// Attaches the sample handler, blocks until the validator returns a result, and reports
        /// pass or fail; the result message is logged in both cases, and finally detaches the
        /// handler on every path.
        /// </summary>
        private void VallidateGazeData(CancellationToken cancellationToken)
        {
            try
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateInteractionEngineGazeData, ProgressInfoType.Message, "Verifying streaming gaze data, please look at tracked screen..."));
                _stream.Next += StreamOnNext;

                // .Result blocks this thread while samples keep arriving through stream events on
                // the handler attached above.
                var result = _gazePointValidator.Validate(cancellationToken).Result;
                if (result.Passed == false)
                {
                    ReportProgress(new ProgressInfo(ScanningSteps.ValidateInteractionEngineGazeData, ProgressInfoType.Error, "Failed to stream gaze data"));
                    Passed = false;
                    AppendLogLine(result.Message);
                    return;
                }

                ReportProgress(new ProgressInfo(ScanningSteps.ValidateInteractionEngineGazeData, ProgressInfoType.Done, "Received valid gaze data"));
                AppendLogLine(result.Message);
            }
            catch (Exception ex)
            {
                // Covers any exception in the try block, including one thrown from Validate, not
                // just the handler registration.
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateInteractionEngineGazeData, ProgressInfoType.Error, "Failed to register listener to gaze data", ex));
                Passed = false;
            }
            finally
            {
                _stream.Next -= StreamOnNext;
            }
        }

        private void StreamOnNext(object sender, StreamData<GazePointData> streamData)
        {
            // Only the X and Y coordinates are passed on, packed into a Vector2 for the validator.
            var gazePoint = new Vector2(streamData.Data.X, streamData.Data.Y);
            _gazePointValidator?.HandleGazePoint(gazePoint);
        }

        /// <summary>
        /// An invalid state for screen bounds or display size fails the analysis. Small screen
        /// bounds are only logged, while a display size under the minimum fails. The serial number
        /// and integration type are read afterwards, and an external display queues a further
        /// analyser.
        /// </summary>
        private void ValidateScreenBoundsAndDisplaySize()
        {
            var screenState = _eyeXHost.States.GetScreenBoundsAsync().Result;
            if (!screenState.IsValid)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateScreenBoundsAndDisplaySize, ProgressInfoType.Error, "Screen bounds state value is invalid"));
                Passed = false;
            }
            else if (Math.Abs(screenState.Value.Height) < MinimumScreenBoundsHeightPixels || Math.Abs(screenState.Value.Width) < MinimumScreenBoundsWidthPixels)
            {
                // Either side under 10 pixels is only logged and Passed is left untouched; for
                // example, 1920 by 5 pixels is logged as invalid.
                AppendLogLine($"Invalid screen bounds (pixels): {screenState}");
            }
            else
            {
                AppendLogLine($"Screen bounds (pixels) {screenState}");
            }

            var displaySizeState = _eyeXHost.States.GetDisplaySizeAsync().Result;
            if (!displaySizeState.IsValid)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateScreenBoundsAndDisplaySize, ProgressInfoType.Error, "Display size state value is invalid"));
                Passed = false;
            }
            else if (Math.Abs(displaySizeState.Value.Height) < MinimumDisplaySizeHeightMm || Math.Abs(displaySizeState.Value.Width) < MinimumDisplaySizeWidthMm)
            {
                // For example, 300 by 90 mm fails because the height is under 100 mm.
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateScreenBoundsAndDisplaySize, ProgressInfoType.Error, $"Display size (mm) {displaySizeState} does not seem to be valid"));
                Passed = false;
            }
            else
            {
                AppendLogLine($"Display size: {displaySizeState}");
            }

            // The serial is read first because the extra analyser needs it; if it cannot be read,
            // the method returns with a warning and skips the integration check and the final Done
            // report.
            var serialState = _eyeXHost.States.GetStateAsync<string>("eyeTracking.info.serialnumber").Result;
            if (!serialState.IsValid)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateScreenBoundsAndDisplaySize, ProgressInfoType.Warning, "Eye tracker serial number could not be read"));
                return;
            }

            var integrationState = _eyeXHost.States.GetStateAsync<string>("eyeTracking.info.integrationtype").Result;
            if (!integrationState.IsValid)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateScreenBoundsAndDisplaySize, ProgressInfoType.Warning, "Integration type value is invalid"));
            }
            else
            {
                AppendLogLine($"Integration type: {integrationState.Value}");
                // Exact, case-sensitive comparison; only this value adds a HawkMonitorAnalyser,
                // built with the serial, to RequestedAnalysis.
                if (integrationState.Value == "External_display")
                {
                    RequestedAnalysis.Add(new HawkMonitorAnalyser(serialState.Value));
                }
            }

            ReportProgress(new ProgressInfo(ScanningSteps.ValidateScreenBoundsAndDisplaySize, ProgressInfoType.Done, "Finished. Result=?"));
        }

        /// <summary>
        /// Returns true only for a valid state whose value is Tracking. Any other outcome clears
        /// Passed and returns false, and InvalidConfiguration also logs the configuration status.
        /// </summary>
        private bool ValidateDeviceStatusIsTracking()
        {
            var statusState = _eyeXHost.States.GetEyeTrackingDeviceStatusAsync().Result;
            if (!statusState.IsValid)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.CheckDeviceStatus, ProgressInfoType.Error, "Device status state value is invalid"));
                Passed = false;
                return false;
            }
            else if (statusState.Value != EyeTrackingDeviceStatus.Tracking)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.CheckDeviceStatus, ProgressInfoType.Error, $"Device status is not Tracking, it is {statusState.Value}"));
                Passed = false;

                if (statusState.Value != EyeTrackingDeviceStatus.InvalidConfiguration)
                {
                    return false;
                }

                var configStatusState = _eyeXHost.States.GetStateAsync<EyeTrackingConfigurationStatus>("eyeTracking.configurationStatus").Result;
                var configStatus = configStatusState.Value;
                AppendLogLine($"Configuration Status: {configStatus}");

                return false;
            }

            ReportProgress(new ProgressInfo(ScanningSteps.CheckDeviceStatus, ProgressInfoType.Done, $"Device status: {statusState}"));
            AppendLogLine($"Device status: {statusState}");
            return true;
        }

        /// <summary>
        /// Returns true only when the enabled state is valid and true; an invalid or false state
        /// clears Passed.
        /// </summary>
        private bool ValidateEyeTrackingIsEnabled()
        {
            var isEnabledState = _eyeXHost.States.GetStateAsync<bool>("global.eyeTrackingEnabled").Result;
            if (!isEnabledState.IsValid)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.CheckDeviceStatus, ProgressInfoType.Error, "Eye tracking enabled state value is invalid"));
                Passed = false;
                return false;
            }
            if (!isEnabledState.Value)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.CheckDeviceStatus, ProgressInfoType.Error, "Eye tracking is not enabled"));
                Passed = false;
                return false;
            }
            ReportProgress(new ProgressInfo(ScanningSteps.CheckDeviceStatus, ProgressInfoType.Done, "Eye tracking is enabled"));
            AppendLogLine("Eye tracking is enabled");
            return true;
        }

        /// <summary>
        /// An invalid or null/empty profile name clears Passed, but because nothing is returned it
        /// never gates the gaze stream.
        /// </summary>
        private void ValidateProfile()
        {
            var profileState = _eyeXHost.States.GetUserProfileNameAsync().Result;
            if (!profileState.IsValid)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateProfile, ProgressInfoType.Error, "Profile name state value is invalid"));
                Passed = false;
                return;
            }
            if (string.IsNullOrEmpty(profileState.Value))
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateProfile, ProgressInfoType.Error, "Profile name is empty"));
                Passed = false;
                return;
            }
            ReportProgress(new ProgressInfo(ScanningSteps.ValidateProfile, ProgressInfoType.Done, $"Calibration profile is {profileState.Value}"));
            AppendLogLine($"Calibration profile is {profileState.Value}");
        }
    }
}
