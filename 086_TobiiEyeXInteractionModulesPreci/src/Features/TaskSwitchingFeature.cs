using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using JetBrains.Annotations;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Foundation.InternalEvents;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features
{
    /// <summary>
    /// Tracks three-finger touchpad gestures and task switcher visibility, hiding the cursor while
    /// switching and restoring it once a switcher closes.
    /// </summary>
    public class TaskSwitchingFeature : RunnableBase
    {
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IPtpCommunicationFeature _communicationFeature;
        private readonly IEventPublisher _eventPublisher;
        private readonly PtpCursorManager _cursorManager;

        private IDisposable _altTabSubscription;
        private IDisposable _winTabSubscription;

        /// <summary>
        /// Set by a three-finger start and cleared by the first three-finger or all-finger end after
        /// it; Alt-Tab visibility is ignored while it is false.
        /// </summary>
        private bool _isThreeFingerGesture;
        /// <summary>
        /// Mirrors the last Win-Tab visibility event so lifting the fingers can hide the cursor while
        /// that switcher is open.
        /// </summary>
        private bool _winTabTaskSwitcherIsVisible;

        public TaskSwitchingFeature(
            [NotNull] IStatisticsRecorder statisticsRecorder,
            IPtpCommunicationFeature communicationFeature,
            IEventPublisher eventPublisher,
            PtpCursorManager cursorManager)
        {
            _statisticsRecorder = statisticsRecorder;
            _communicationFeature = communicationFeature;
            _eventPublisher = eventPublisher;
            _cursorManager = cursorManager;
        }

        protected override string FeatureName
        {
            get { return "Task switching"; }
        }

        protected override Task OnRun()
        {
            // Only the IsVisible flag is kept; each subscription is stored so OnHalt can dispose
            // it.
            _altTabSubscription = _eventPublisher.ObservableFor<AltTabTaskSwitcherVisibility>().Select(v => v.IsVisible).Subscribe(AltTabTaskSwitcherVisibilityChanged);
            _winTabSubscription = _eventPublisher.ObservableFor<WinTabTaskSwitcherVisibility>().Select(v => v.IsVisible).Subscribe(WinTabTaskSwitcherVisibilityChanged);
            _communicationFeature.GestureDetected += CommunicationFeatureOnGestureDetected;
            return Task.CompletedTask;
        }

        private void CommunicationFeatureOnGestureDetected(object sender, GestureEventArgs gestureEventArgs)
        {
            switch (gestureEventArgs.Gesture)
            {
                case GestureType.ThreeFingerStart:
                    this.LogDebug("Enter three finger mode!");

                    // Set before hiding the cursor, so a later Alt-Tab visibility change is
                    // handled as part of this gesture.
                    _isThreeFingerGesture = true;
                    _cursorManager.HideCursor();
                    break;
                case GestureType.ThreeFingerMoveHorizontal:
                case GestureType.ThreeFingerMoveVertical:
                    _eventPublisher.Publish(TouchpadThreeFingerEvent.CreateMotion());
                    break;
                // These are all invalidating the three finger gesture:
                case GestureType.AllFingerEnd:
                case GestureType.ThreeFingerEnd:
                    // The activation event is published once per three-finger gesture, on the
                    // first ending gesture; later ones see the flag cleared.
                    if (_isThreeFingerGesture)
                    {
                        _isThreeFingerGesture = false;
                        this.LogDebug("Detected three finger end gesture");
                        _eventPublisher.Publish(TouchpadThreeFingerEvent.CreateActivation());
                    }

                    // Only the all-finger end counts here; the three-finger end leaves the cursor as it is
                    // while the Win-Tab switcher is shown.
                    if (gestureEventArgs.Gesture == GestureType.AllFingerEnd && _winTabTaskSwitcherIsVisible)
                    {
                        // Hide the cursor when the fingers leave the touchpad in Win-Tab task switcher
                        _cursorManager.HideCursor();
                    }

                    break;
                // Ignore for these until we decide otherwise:
                case GestureType.OneFingerStart:
                case GestureType.OneFingerStill:
                case GestureType.OneFingerMove:
                case GestureType.TwoFingerStart:
                case GestureType.TwoFingerStill:
                case GestureType.TwoFingerMove:
                case GestureType.TwoFingerEnd:
                    break;
            }
        }

        protected override Task OnHalt()
        {
            // Detached before the subscriptions are disposed, so no gesture can act on state from
            // a halted run.
            _communicationFeature.GestureDetected -= CommunicationFeatureOnGestureDetected;

            // Always unsubscribe task visibility events to reset them as well
            _altTabSubscription?.Dispose();
            _altTabSubscription = null;

            _winTabSubscription?.Dispose();
            _winTabSubscription = null;
            return Task.CompletedTask;
        }

        private void AltTabTaskSwitcherVisibilityChanged(bool isVisible)
        {
            this.LogDebug($"AltTabTaskSwitcherVisibilityChanged: {isVisible}");

            if (!_isThreeFingerGesture)
            {
                // Not three fingers => Nothing todo!
                return;
            }

            // The driver recognizer runs in task mode while the Alt-Tab switcher is visible and in
            // standard mode otherwise.
            _communicationFeature.SetGestureRecognizerMode(isVisible);

            if (isVisible == false)
            {
                // It seems that the user succesfully switched task, let cursor appear again.
                _statisticsRecorder.Record("touchpad.ptp.activation.successful.switchtask");

                _cursorManager.RevealCursorAndRestorePosition();
            }
        }

        private void WinTabTaskSwitcherVisibilityChanged(bool isVisible)
        {
            _winTabTaskSwitcherIsVisible = isVisible;
            this.LogDebug($"WinTabTaskSwitcherVisibilityChanged: {isVisible}");

            // Unlike Alt-Tab, closing the Win-Tab switcher restores the cursor whether or not a
            // three-finger gesture is active.
            if (!isVisible)
            {
                // It seems that the user succesfully switched task, let cursor appear again.
                _statisticsRecorder.Record("touchpad.ptp.activation.successful.switchtask");

                _cursorManager.RevealCursorAndRestorePosition();
            }
        }
    }
}
