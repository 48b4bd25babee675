/*
 * Diagnoses Stream Engine eye trackers by listing tracker URLs, logging the named pipes whose
 * names contain "TOBII-", and then, for each URL, connecting, logging device info, checking the
 * display area size, validating gaze origin data and dumping the firmware log. Gaze validation
 * starts a background event loop that waits for and processes tracker callbacks, which feed gaze
 * origin samples into one shared validator. The current tracker, its loop task and its
 * cancellation source are shared fields; a finally block tears them down before the next URL
 * reuses them. A failed check reports progress and sets Passed to false, while a failed gaze check
 * or a TobiiApiException moves on to the next URL. The constructor's factory Init is paired with
 * Terminate in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers.GazeValidation;
using Tobii.EyeX.Troubleshoot.StreamEngine;
using Tobii.EyeX.Troubleshoot.Utils;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Net;
using TobiiError = Tobii.StreamEngine.tobii_error_t;

namespace Tobii.EyeX.Troubleshoot.Scanning.Analysers
{
    public class StreamEngineAnalyser: ComponentAnalyserBase, IStreamEngineAnalyser
    {
        /// <summary>
        /// Fed from the event loop thread by EyeTrackerOnGazeOrigin while Validate blocks the
        /// scanning thread.
        /// </summary>
        private readonly GazePointValidator _gazePointValidator;
        /// <summary>
        /// These three fields describe only the tracker being scanned right now; they are replaced
        /// for each URL and cleared by BreakEventLoopAndDisposeEyeTracker.
        /// </summary>
        private CancellationTokenSource _eventLoopCts;
        private Task _eyeTrackerEventLoop;
        private IEyeTracker _eyeTracker;
        /// <summary>
        /// Set by TryListEyeTrackers and iterated in RunAnalysis; it is only read after a true
        /// return, so it is never null there.
        /// </summary>
        private List<string> _eyeTrackerUrls;

        public StreamEngineAnalyser()
        {
            // Don't get logs for errors that occur when stream engine fails to load, when the internal logging part starts up
            EyeTrackerFactory.Init(null);
            // One validator instance is reused for every tracker, so its thresholds (60 samples in 3
            // seconds, 7 second timeout) apply per tracker in turn.
            _gazePointValidator = new GazePointValidator(
                requiredSamples: 60,
                sampleTimeSeconds: 3,
                validationTimeoutSeconds: 7
                );
        }

        public override ComponentId ComponentId => ComponentId.StreamEngine;
        public override ScanningSteps ScanningStep => ScanningSteps.ListTrackers;

        protected override void RunAnalysis(CancellationToken cancellationToken)
        {
            // The named pipes are checked on both branches, so the log lists pipes even when no
            // tracker URL is found.
            if (!TryListEyeTrackers())
            {
                ValidateNamedPipes();
                return; // Nothing to connect to
            }
            ValidateNamedPipes();

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // loop and take any connected tracker
            foreach (var url in _eyeTrackerUrls)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    // A failed connect skips to the next URL; the finally below still runs, but
                    // there is no new tracker or loop to tear down.
                    if (!TryConnectToTracker(url))
                    {
                        continue;
                    }
                    // Failures in device info or display area set Passed to false but do not stop
                    // the gaze validation that follows.
                    ReadDeviceInfo();
                    ValidateDisplayArea();
                    ReportProgress(
                        new ProgressInfo(ScanningSteps.ValidateStreamEngineGazeData, ProgressInfoType.Message,
                            @"Validating gaze point data, please look at tracked screen..."));
                    bool validateGazeDataSuccess = VallidateGazeData(cancellationToken);

                    AppendLogLine("Retrieving firmware log file...");
                    var logDumper = new FirmwareLogDumper();
                    // Runs whatever the gaze result and before the finally block, because it needs
                    // the live tracker; it blocks for at most 5000 ms, and a timeout only adds a
                    // log line.
                    if (! logDumper.TryDumpFirmwareLog(_eyeTracker, cancellationToken, this, ScanningSteps.ValidateStreamEngineGazeData).Wait(5000))
                    {
                        AppendLogLine("Failed to dump firmware log within timeout");
                    }

                    if (!validateGazeDataSuccess)
                    {
                        ReportProgress(new ProgressInfo(ScanningSteps.ValidateStreamEngineGazeData, ProgressInfoType.Error,
                            $@"Failed to get valid gaze data for tracker with url {url}."));
                        Passed = false;
                        // continue to test any next tracker
                        continue;
                    }
                }
                catch (TobiiApiException e)
                {
                    ReportProgress(new ProgressInfo(ScanningSteps.ValidateStreamEngineGazeData, ProgressInfoType.Error,
                        "An error occurred, see logs for more information", e));
                    Passed = false;
                    // continue to test any next tracker
                    continue;
                }
                finally
                {
                    // Must finish before the next iteration, because TryConnectToTracker
                    // overwrites _eyeTracker and decides success by checking it for null.
                    BreakEventLoopAndDisposeEyeTracker();
                }
            }
        }

        /// <summary>
        /// No matching pipe counts as a failure and clears Passed, while an exception during
        /// listing is only a warning and leaves Passed unchanged.
        /// </summary>
        private void ValidateNamedPipes()
        {
            try
            {
                var namedPipes = NamedPipeFinder.ListNamedPipes("TOBII-");
                if (!namedPipes.Any())
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, "No named pipe for tracker named TOBII- can be found"));
                    Passed = false;
                    return;
                }

                AppendLogLine("Available named pipes containing TOBII-");
                foreach (var namedPipe in namedPipes)
                {
                    AppendLogLine(namedPipe);
                }
            }
            catch (Exception e)
            {
                ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Warning, $"Failed to list named pipes - {e}"));
            }
        }

        /// <summary>
        /// Stops any running loop and disposes the tracker before terminating the factory, the
        /// reverse of the order in which the constructor and the scan set them up.
        /// </summary>
        public override void Dispose()
        {
            BreakEventLoopAndDisposeEyeTracker();
            EyeTrackerFactory.Terminate();
        }

        /// <summary>
        /// Returns false, with Passed cleared, when the list is empty or listing throws a
        /// TobiiApiException; other exceptions propagate to the caller.
        /// </summary>
        private bool TryListEyeTrackers()
        {
            try
            {
                _eyeTrackerUrls = EyeTrackerFactory.ListEyeTrackers();
                if (!_eyeTrackerUrls.Any())
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error,
                        @"ListEyeTrackers found no eye trackers"));
                    Passed = false;
                    return false;
                }

                ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Message,
                    @"ListEyeTrackers found the following eye trackers: "));
                foreach (var t in _eyeTrackerUrls)
                {
                    ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Message, $@"url : {t}"));
                }
                // Writes a blank line to separate the URL list from the log lines that follow.
                AppendLogLine(string.Empty);

                return true;
            }
            catch (TobiiApiException e)
            {
                ReportProgress(new ProgressInfo(this.ScanningStep, ProgressInfoType.Error, @"Failed to list eye trackers", e));
                Passed = false;
                return false;
            }
        }

        private void BreakEventLoopAndDisposeEyeTracker()
        {
            // Cancel first so the loop exits at its next check, then wait for it to end before
            // disposing the tracker whose Context the loop uses.
            _eventLoopCts?.Cancel();
            _eyeTrackerEventLoop?.Wait();
            _eyeTracker?.Dispose();
            _eyeTracker = null;
        }

        /// <summary>
        /// Success is judged only by _eyeTracker being non-null afterwards, so a Create exception
        /// is reported as a warning here and then becomes the error below.
        /// </summary>
        private bool TryConnectToTracker(string url)
        {
            try
            {
                var validationResults = new List<tobii_license_validation_result_t>();
                _eyeTracker = EyeTrackerFactory.Create(
                    url: url.TrimEnd('/'),
                    license: new [] {LicenseKeyProvider.GetLicenseKey()},
                    licenseResults: validationResults);

                // A license result other than OK is only a warning; the connection still counts as
                // successful if a tracker was created.
                foreach (var validationResult in validationResults)
                {
                    if (validationResult != tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_OK)
                    {
                        ReportProgress(new ProgressInfo(ScanningSteps.ConnectToTrackers, ProgressInfoType.Warning, $@"Invalid license. Reason: {validationResult}"));
                    }
                }
            }
            catch (TobiiApiException e)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ConnectToTrackers, ProgressInfoType.Warning, $@"Exception occurred when connecting to eye tracker", e));
            }

            if (_eyeTracker == null)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ConnectToTrackers, ProgressInfoType.Error, $@"Failed to connect to eye tracker with url {url}"));
                Passed = false;
                return false;
            }

            ReportProgress(new ProgressInfo(ScanningSteps.ConnectToTrackers, ProgressInfoType.Done, $@"Connected succesfully to eye tracker with url {url}"));
            return true;
        }

        /// <summary>
        /// LongRunning gives the blocking loop its own thread instead of holding a pool thread; the
        /// token passed to StartNew only prevents a start that is already cancelled, so the loop
        /// checks _eventLoopCts itself.
        /// </summary>
        private void StartEventLoop()
        {
            _eventLoopCts = new CancellationTokenSource();
            _eyeTrackerEventLoop = Task.Factory.StartNew(RunEventLoop, _eventLoopCts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void ReadDeviceInfo()
        {
            var deviceInfo = _eyeTracker.GetDeviceInfo();
            // An all-default struct is treated as a failed read; Passed is cleared but the scan
            // goes on.
            if (deviceInfo.Equals(default(tobii_device_info_t)))
            {
                ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error,
                    @"Failed to read device info from eye tracker"));
                Passed = false;
                return;
            }

            AppendLogLine(string.Empty);
            AppendLogLine(@"Eye Tracker device info");
            AppendLogLine($@"Model Name:  {deviceInfo.model}");
            AppendLogLine($@"Firmware Version:  {deviceInfo.firmware_version}");
            AppendLogLine($@"Generation:  {deviceInfo.generation}");
            AppendLogLine($@"Serial Number:  {deviceInfo.serial_number}");

        }

        private void ValidateDisplayArea()
        {
            // Read through Interop with the raw Context, so failures come back as an error code
            // rather than as a TobiiApiException.
            var error = Interop.tobii_get_display_area(_eyeTracker.Context, out var displayArea);
            if (error != TobiiError.TOBII_ERROR_NO_ERROR)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateDisplayArea, ProgressInfoType.Error,
                    @"Failed to read display area", new Exception($"{error}")));
                Passed = false;
                return;
            }

            AppendLogLine($"Eye Tracker Display Area: " +
                          $"BottomLeft  ({displayArea.bottom_left_mm_xyz.x}, {displayArea.bottom_left_mm_xyz.y}, {displayArea.bottom_left_mm_xyz.z}) " +
                          $"TopLeft ({displayArea.top_left_mm_xyz.x}, {displayArea.top_left_mm_xyz.y}, {displayArea.top_left_mm_xyz.z}), " +
                          $"TopRight ({displayArea.top_right_mm_xyz.x}, {displayArea.top_right_mm_xyz.y}, {displayArea.top_right_mm_xyz.z})"
                );

            var monitorSize = CalculateMonitorSizeInMMFromDisplayArea(displayArea);
            AppendLogLine($"Calculated monitor size based on display area {monitorSize.Width}, {monitorSize.Height}");
            // For example, a computed width of 80 mm or a negative width fails this check even if
            // the height is fine.
            if (monitorSize.IsEmpty || monitorSize.Width < 100 || monitorSize.Height < 100)
            {
                // 100 mm seems quite small, but let's give smaller TVs the benefit of the doubt
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateDisplayArea, ProgressInfoType.Error,
                    $@"Display area does not seem to be set correctly in tracker"));
                Passed = false;
            }
        }

        /// <summary>
        /// Width is only the X difference between the top corners, while height is the full 3D
        /// length of the left edge; for example TL (-250,300,0), TR (250,300,0), BL (-250,0,0)
        /// gives 500 × 300.
        /// </summary>
        private Tobii.Tech.NETCommon.Mathematics.Size CalculateMonitorSizeInMMFromDisplayArea(tobii_display_area_t displayArea)
        {
            var displayParallelogram = new Tobii.Tech.NETCommon.Mathematics.Parallelogram3(
                new Tobii.Tech.NETCommon.Mathematics.Vector3(displayArea.top_left_mm_xyz.x, displayArea.top_left_mm_xyz.y,
                    displayArea.top_left_mm_xyz.z),
                new Tobii.Tech.NETCommon.Mathematics.Vector3(displayArea.top_right_mm_xyz.x, displayArea.top_right_mm_xyz.y,
                    displayArea.top_right_mm_xyz.z),
                new Tobii.Tech.NETCommon.Mathematics.Vector3(displayArea.bottom_left_mm_xyz.x, displayArea.bottom_left_mm_xyz.y,
                    displayArea.bottom_left_mm_xyz.z));

            double monitorWidthMM = displayParallelogram.TopRight.X - displayParallelogram.TopLeft.X;
            var leftHeight = displayParallelogram.TopLeft - displayParallelogram.BottomLeft;
            double monitorHeightMM = leftHeight.Length();
            return new Tobii.Tech.NETCommon.Mathematics.Size(monitorWidthMM, monitorHeightMM);
        }

        /// <summary>
        /// Starts the loop before subscribing and then blocks on Result, so samples arrive on the
        /// loop thread while this thread waits; the loop keeps running after this method returns
        /// until RunAnalysis tears it down.
        /// </summary>
        private bool VallidateGazeData(CancellationToken cancellationToken)
        {
            try
            {
                StartEventLoop();
                _eyeTracker.GazeOrigin += EyeTrackerOnGazeOrigin;
                // Faults from the validator task surface through Result as an AggregateException,
                // which the general catch below reports as a validation failure.
                var validationResult = _gazePointValidator.Validate(cancellationToken).Result;
                if (!validationResult.Passed)
                {
                    ReportProgress(new ProgressInfo(ScanningSteps.ValidateStreamEngineGazeData, ProgressInfoType.Error, @"Failed to stream gaze data"));
                }
                else
                {
                    ReportProgress(new ProgressInfo(ScanningSteps.ValidateStreamEngineGazeData, ProgressInfoType.Done, @"Received valid gaze data"));
                }
                AppendLogLine(validationResult.Message);
                return validationResult.Passed;
            }
            catch (Exception e)
            {
                ReportProgress(new ProgressInfo(ScanningSteps.ValidateStreamEngineGazeData, ProgressInfoType.Error, @"Failed to validate gaze point data", e));
                return false;
            }
            finally
            {
                try
                {
                    _eyeTracker.GazeOrigin -= EyeTrackerOnGazeOrigin;
                }catch(Exception){} //this has been known to fail sometimes after timeout
            }
        }

        /// <summary>
        /// Invoked on the event loop thread from inside ProcessCallbacks; only the x and y of each
        /// eye's origin are passed on, and z is dropped.
        /// </summary>
        private void EyeTrackerOnGazeOrigin(ref tobii_gaze_origin_t gazeOrigin, IntPtr userData)
        {
            var leftGazeOriginMm = new Tobii.Tech.NETCommon.Mathematics.Vector2(gazeOrigin.left.x, gazeOrigin.left.y);
            var rightGazeOriginMm = new Tobii.Tech.NETCommon.Mathematics.Vector2(gazeOrigin.right.x, gazeOrigin.right.y);
            _gazePointValidator?.HandleGazeData(leftGazeOriginMm, rightGazeOriginMm);
        }

        /// <summary>
        /// Will run until cancelled.
        /// </summary>
        private void RunEventLoop()
        {
            AppendLogLine("Starting event loop for eye tracker");
            // The wait call takes an array of contexts; here it holds just this tracker's context.
            var intpr = new IntPtr[] { _eyeTracker.Context };
            while (!_eventLoopCts.IsCancellationRequested)
            {
                // This wait is given no token, so a Cancel issued during it is only seen by the
                // check right after it returns.
                Interop.tobii_wait_for_callbacks(IntPtr.Zero, intpr);

                if (_eventLoopCts.IsCancellationRequested)
                {
                    return;
                }

                // Starts as NO_ERROR so that an exception from ProcessCallbacks is logged and the
                // loop keeps going instead of ending.
                var error = TobiiError.TOBII_ERROR_NO_ERROR;
                try
                {
                    error = _eyeTracker.ProcessCallbacks();
                }
                catch (Exception e)
                {
                    AppendLogLine($"RunEventLoop..ProcessCallbacks failed with exception {e.GetType()} - {e.Message}");
                }

                // Retries the reconnect every 500 ms while it keeps failing; WaitOne returns true
                // when cancellation is signalled, which ends the loop, and false after 500 ms,
                // which leads to another retry.
                while (error == TobiiError.TOBII_ERROR_CONNECTION_FAILED)
                {
                    AppendLogLine("RunEventLoop..Connection failed, retry");
                    error = Interop.tobii_device_reconnect(_eyeTracker.Context);
                    if (error == TobiiError.TOBII_ERROR_CONNECTION_FAILED && _eventLoopCts.Token.WaitHandle.WaitOne(500))
                    {
                        return; // cancelled
                    }
                }

                // Any other error, including one returned by a reconnect attempt, stops the loop
                // for good, so no more gaze samples reach the validator for this tracker.
                if (error != TobiiError.TOBII_ERROR_NO_ERROR)
                {
                    AppendLogLine($"Event loop failed with error code {error}");
                    return;
                }

                if (_eventLoopCts.IsCancellationRequested)
                {
                    return;
                }

                // Sleeps in windows might sleep to long, but it works
                Thread.Sleep(1);
            }
            // Reached only when the while condition sees cancellation; the early returns above
            // skip this line.
            AppendLogLine("Stop eye tracker event loop");
        }
    }
}
