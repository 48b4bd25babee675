/*
 * Connects the touchpad driver client to the other precision touchpad features. OnRun creates a
 * communicator from the factory, hooks its gesture callback and starts detection with the system
 * double-click time and the warp and scroll thresholds, then starts the cursor manager; OnHalt
 * undoes this. Each driver gesture is recorded as a statistics event. When scrolling is enabled it
 * updates the flush flag and the cursor timer; otherwise, with warp or task switching on, a
 * two-finger move forces a flush. The gesture is then re-raised as GestureDetected. The flush flag
 * is shared between Flush callers and the gesture handler under one lock.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.PtpDriverClient;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features
{
    public class PtpCommunicationFeature : RunnableBase, IPtpCommunicationFeature
    {
        private readonly IUserSettings _settings;
        private readonly IPtpCommunicatorFactory _factory;
        private readonly PtpCursorManager _cursorManager;
        /// <summary>
        /// Created in OnRun, then disposed and cleared in OnHalt; Flush and
        /// SetGestureRecognizerMode expect it to be set, that is, the feature to be running.
        /// </summary>
        private IPtpCommunicator _communicator;

        /// <summary>
        /// Set by a two-finger move when scrolling is enabled, and cleared by a sent flush or by
        /// all fingers leaving; it is read and written only under _flushLock.
        /// </summary>
        private bool _needsFlush = false;
        private readonly object _flushLock = new object();

        public PtpCommunicationFeature(
            [NotNull] IUserSettings settings,
            [NotNull] IPtpCommunicatorFactory factory,
            [NotNull] PtpCursorManager cursorManager)
        {
            _settings = settings;
            _factory = factory;
            _cursorManager = cursorManager;
        }

        public event EventHandler<GestureEventArgs> GestureDetected;

        protected override string FeatureName
        {
            get { return "PTP communication"; }
        }

        public void Flush(bool force = false)
        {
            lock (_flushLock)
            {
                // Without force, the driver is flushed only if a two-finger move happened since the
                // fingers last left the pad or the last flush.
                if (_needsFlush || force)
                {
                    _communicator.Flush();
                    _needsFlush = false;
                    this.LogInfo("PTP communication: Flush sent");
                }
            }
        }

        protected override Task OnHalt()
        {
            this.LogInfo("PTP communication OnHalt");
            // The cursor manager is stopped first, the reverse of OnRun, where it is started last.
            _cursorManager.Stop();
            
            if (_communicator != null)
            {
                _communicator.StopGestureDetection();
                _communicator.GestureDetected -= CommunicatorOnGestureDetected;
                _communicator.Dispose();
                // Clearing the field makes the next OnRun ask the factory for a fresh
                // communicator.
                _communicator = null;
            }
            return Task.CompletedTask;
        }

        protected override Task OnRun()
        {
            this.LogInfo("PTP communication OnRun");

            // A missing driver returns before the cursor manager starts, whereas a failure inside
            // the try below is only logged and the cursor manager still starts.
            if (_factory.VerifyCanCreate() == CreateStatus.DriverNotAvailable)
            {
                this.LogWarning("PTP driver not available. NOTE: settings constraint should ensure that this never happens");
                return Task.CompletedTask;
            }

            try
            {
                // Reuses a communicator left over from an earlier run, otherwise asks the factory
                // for one.
                _communicator = _communicator ?? (_communicator = _factory.Create());
                _communicator.GestureDetected += CommunicatorOnGestureDetected;
                // The double-click time is cast to int; the three thresholds are read from
                // settings once, here, when detection starts.
                _communicator.StartGestureDetection((int) MouseControlPanel.GetDoubleClickTime(),
                    _settings.PrecisionTouchpad.Warp.OneFingerHeldDurationThresholdMs,
                    _settings.PrecisionTouchpad.Scroll.TwoFingerDragDistanceThresholdMm,
                    _settings.PrecisionTouchpad.Scroll.TwoFingerDragVelocityThreshold);
            }
            catch (Exception e)
            {
                this.LogError("Error starting PTP communication feature", e);
            }

            _cursorManager.Start();
            return Task.CompletedTask;
        }

        private void CommunicatorOnGestureDetected(object sender, GestureData gesture)
        {
            this.LogDebug($"CommunicatorOnGestureDetected - {gesture.GestureType}");

            // Every driver gesture is recorded before any setting decides how it is handled.
            EventRecorder.Record("touchpad.ptpdriver.event", gesture.GestureType.ToString());

            if (_settings.PrecisionTouchpad.Scroll.Enabled)
            {
                switch (gesture.GestureType)
                {
                    // Track whether the state of needing a flush at the next all-finger-end event
                    case GestureType.TwoFingerMove:
                        // When scrolling is enabled, the flush is postponed until a caller asks
                        // for it, and the fingers' leaving drops it again.
                        lock (_flushLock)
                        {
                            _needsFlush = true;
                        }
                        break;
                    case GestureType.AllFingerEnd:
                        lock (_flushLock)
                        {
                            _needsFlush = false;
                        }
                        break;
                }

                switch (gesture.GestureType)
                {
                    // Gesture is working and the cursor should be hidden while it is used.
                    case GestureType.TwoFingerMove:
                        _cursorManager.ResetRevealAndRestoreCursorTimer();
                        break;
                    case GestureType.OneFingerStart:
                        _cursorManager.StartRevealAndRestoreCursorTimer();
                        break;
                }
            }
            else if (_settings.PrecisionTouchpad.Warp.Enabled || _settings.PrecisionTouchpad.TaskSwitching.Enabled)
            {
                // Ensure that flush gets through on the last two-finger move before AllFingerEnd.
                switch (gesture.GestureType)
                {
                    case GestureType.TwoFingerMove:
                        // Force is needed because _needsFlush is only set in the scroll branch, so
                        // an unforced Flush would send nothing here.
                        this.Flush(true);
                        break;
                }
            }
            // Raised for every gesture after the flush and cursor handling above, so subscribers
            // see that state already updated.
            GestureDetected?.Invoke(this, new GestureEventArgs {Gesture = gesture.GestureType});
        }

        public void SetGestureRecognizerMode(bool taskSwitcherIsVisible)
        {
            // Small-movement thresholding is used while the task switcher is visible, normal
            // recognition otherwise.
            _communicator.SetMode(taskSwitcherIsVisible
                                      ? GestureRecognizerMode.ThresholdSmallMovements
                                      : GestureRecognizerMode.Normal);
        }
    }
}
