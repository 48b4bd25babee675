using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Client.Interop;
using Tobii.EyeX.Troubleshoot.Monitor;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers.GazeValidation;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Interaction.Framework;
using Tobii.StreamEngine.Simulation;
using Xunit;

namespace Tobii.EyeX.Troubleshoot.Tests
{
    /// <summary>
    /// Scan &amp; Fix analysers on the stream-library and engine stand-ins (the view model that runs them needs WPF).
    /// </summary>
    public class ScanAndFixTests
    {
        private static List<ProgressInfo> Run(ComponentAnalyserBase analyser, out bool passed, System.Func<ProgressInfo, bool> cancelWhen = null)
        {
            var progress = new List<ProgressInfo>();
            using (var cancellation = new CancellationTokenSource())
            {
                analyser.ProgressMessage += (sender, info) =>
                {
                    lock (progress) progress.Add(info);
                    if (cancelWhen != null && cancelWhen(info)) cancellation.Cancel();
                };
                passed = analyser.Run(cancellation.Token).Result.Passed;
            }
            return progress;
        }

        [Fact]
        public void The_stream_engine_scan_lists_the_tracker()
        {
            using (var analyser = new StreamEngineAnalyser())
            {
                // Cancelled once the tracker is listed, before it is connected to (the licence key lookup needs the
                // program as entry assembly).
                var progress = Run(analyser, out _, info => info.Message == "url : " + SimulatedEyeTracker.Url);

                Assert.Contains(progress, p => p.ScanningStep == ScanningSteps.ListTrackers && p.Message == "url : " + SimulatedEyeTracker.Url);
                Assert.DoesNotContain(progress, p => p.Type == ProgressInfoType.Error);
            }
        }

        [Fact]
        public void An_engine_whose_tracker_is_not_tracking_fails_the_device_status_step()
        {
            Engine.SetState("global.eyeTrackingEnabled", true);
            Engine.SetState(StatePaths.EyeTrackingState, EyeTrackingDeviceStatus.DeviceNotConnected);
            using (var analyser = new InteractionEngineAnalyser())
            {
                var progress = Run(analyser, out var passed);

                Assert.False(passed);
                Assert.Contains(progress, p => p.ScanningStep == ScanningSteps.ConnectToInteractionEngine && p.Type == ProgressInfoType.Done);
                Assert.Contains(progress, p => p.ScanningStep == ScanningSteps.CheckDeviceStatus && p.Type == ProgressInfoType.Error
                                               && p.Message == "Device status is not Tracking, it is DeviceNotConnected");
            }
        }

        [Fact]
        public void A_hawk_monitor_scan_with_a_malformed_serial_number_fails()
        {
            using (var analyser = new HawkMonitorAnalyser("IS4LA-17X2000345"))
            {
                var progress = Run(analyser, out var passed);

                Assert.False(passed);
                Assert.Contains(progress, p => p.ScanningStep == ScanningSteps.PerformHawkMonitorAnalysis && p.Type == ProgressInfoType.Error);
            }
        }

        [Fact]
        public void A_second_gaze_validation_gets_its_full_time()
        {
            using (var validator = new GazePointValidator(requiredSamples: 1, sampleTimeSeconds: 1, validationTimeoutSeconds: 3))
            {
                // The first run sees no gaze and fails after its last second.
                Assert.False(validator.Validate(CancellationToken.None).Result.Passed);

                // The second run's gaze arrives only in its second second.
                var second = validator.Validate(CancellationToken.None);
                Thread.Sleep(1500);
                validator.HandleGazePoint(new Vector2(0.5, 0.5));

                Assert.True(second.Result.Passed);
            }
        }
    }
}
