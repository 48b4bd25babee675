/*
 * An activatable gaze behavior with two options, tentative focus and small item detection. It
 * writes them into a snapshot behavior as 1 or 0 values. It turns incoming engine events into .NET
 * events: HandleEvent passes the event to ActivatableEventHelper, which calls back
 * HandleActivatedEvent or HandleActivationFocusChangedEvent, and each of these raises its event
 * under a string token. A checksum over the behavior type and both options is cached and reset
 * whenever either option changes.
 */
using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.FrameworkSupport;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    public class ActivatableBehavior : EventHandlingBase, IBehavior, IChecksummable
    {
        /// <summary>
        /// Both options start off.
        /// </summary>
        public ActivatableBehavior() : this(false, false) {}

        public ActivatableBehavior(bool enableTentativeFocus = false, bool enableSmallItemDetection = false)
        {
            TentativeFocusEnabled = enableTentativeFocus;
            SmallItemDetectionEnabled = enableSmallItemDetection;

            // The helper gets both callbacks here, so events arriving through HandleEvent reach
            // RaiseEvent only through these two methods.
            _eventHelper = new ActivatableEventHelper(HandleActivatedEvent, HandleActivationFocusChangedEvent);
        }

        public event EventHandler<BehaviorEventArgs> Activated
        {
            // The wrapper lambda passes this behavior as the sender, so subscribers receive the
            // behavior itself along with the args.
            add { this.AddActivatedEventHandler(value, args => value(this, args)); }
            remove { this.RemoveActivatedEventHandler(value); }
        }

        public event EventHandler<ActivationFocusChangedEventArgs> ActivationFocusChanged
        {
            add { this.AddActivationFocusChangedEventHandler(value, args => value(this, args)); }
            remove { this.RemoveActivationFocusChangedEventHandler(value); }
        }

        /// <summary>
        /// These token strings are the names passed to RaiseEvent by the two handler methods below.
        /// </summary>
        public const string ActivatedToken = "Activated";
        public const string ActivationFocusChangedToken = "ActivationFocusChanged";

        BehaviorType IBehavior.BehaviorType { get { return BehaviorType.Activatable; } }

        public bool TentativeFocusEnabled
        {
            get { return _tentativeFocusEnabled; }
            // Clearing the flag makes the next GetChecksum recompute with the new value instead of
            // returning a stale one.
            set { _tentativeFocusEnabled = value; _hasCachedChecksum = false; }
        }

        public bool SmallItemDetectionEnabled
        {
            get { return _smallItemDetectionEnabled; }
            set { _smallItemDetectionEnabled = value; _hasCachedChecksum = false; }
        }

        void IBehavior.PopulateSnapshotBehavior(Model.IBehavior targetBehavior) { PopulateSnapshotBehavior(targetBehavior); }
        void IBehavior.HandleEvent(string interactorId, Model.IBehavior behavior) { HandleEvent(interactorId, behavior); }
        bool IBehavior.IsEnabled { get { return IsEnabled; } }

        private void PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
            // Each option is stored as 1 when true and 0 when false.
            var newActivatableParams = new ActivatableParams { EnableTentativeFocus = TentativeFocusEnabled ? 1 : 0, EnableSmallItemDetection = SmallItemDetectionEnabled ? 1 : 0 };
            targetBehavior.SetActivatableParams(ref newActivatableParams);
        }

        private void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            _eventHelper.HandleEvent(interactorId, behavior);
        }

        /// <summary>
        /// Because this always returns true, IBehavior.IsEnabled never reports the behavior as
        /// disabled.
        /// </summary>
        private static bool IsEnabled { get { return true; } } // Always enabled for WPF / .NET

        private void HandleActivatedEvent(string interactorId)
        {
            RaiseEvent(ActivatedToken, new BehaviorEventArgs(interactorId));
        }

        private void HandleActivationFocusChangedEvent(string interactorId, bool hasTentativeActivationFocus, bool hasActivationFocus)
        {
            RaiseEvent(ActivationFocusChangedToken, new ActivationFocusChangedEventArgs(interactorId, hasTentativeActivationFocus, hasActivationFocus));
        }


        int IChecksummable.GetChecksum()
        {
            if (!_hasCachedChecksum)
            {
                // bool.GetHashCode gives 1 for true and 0 for false, so with type hash h and both
                // options on, the result is ((391 + h) * 23 + 1) * 23 + 1.
                _cachedChecksum = 391 + ((IBehavior)this).BehaviorType.GetHashCode();
                _cachedChecksum = _cachedChecksum * 23 + TentativeFocusEnabled.GetHashCode();
                _cachedChecksum = _cachedChecksum * 23 + SmallItemDetectionEnabled.GetHashCode();
                _hasCachedChecksum = true;
            }

            return _cachedChecksum;
        }

        private FrameworkSupport.ActivatableEventHelper _eventHelper;
        private bool _tentativeFocusEnabled;
        private bool _smallItemDetectionEnabled;
        /// <summary>
        /// Stays false until the first GetChecksum call, and turns false again after any option
        /// setter runs.
        /// </summary>
        private bool _hasCachedChecksum;
        private int _cachedChecksum;
    }

    public class ActivationFocusChangedEventArgs : BehaviorEventArgs
    {
        /// <summary>
        /// The two focus flags are set once here and cannot be changed from outside, because their
        /// setters are private.
        /// </summary>
        public ActivationFocusChangedEventArgs(string interactorId, bool hasTentativeActivationFocus, bool hasActivationFocus)
            : base(interactorId)
        {
            HasTentativeActivationFocus = hasTentativeActivationFocus;
            HasActivationFocus = hasActivationFocus;
        }

        public bool HasTentativeActivationFocus { get; private set; }
        public bool HasActivationFocus { get; private set; }
    }
}
