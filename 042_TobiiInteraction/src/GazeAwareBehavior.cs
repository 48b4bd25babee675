/*
 * Describes a region that reports when the user's eyes arrive on it or leave it, with a mode and a
 * first-gaze delay. PopulateSnapshotBehavior copies those settings into a model behavior. Incoming
 * model events go through HandleEvent to a helper that calls back HandleGazeChangedEvent, which
 * raises the HasGazeChanged token to the registered handlers. A checksum over type, delay and mode
 * is cached and is cleared only when a setter actually changes a value.
 */
using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.FrameworkSupport;

namespace Tobii.Interaction
{
    /// <summary>
    ///     A behavior that simple reports if the user's eyes are on it.
    /// </summary>
    public class GazeAwareBehavior : EventHandlingBase, IBehavior, IChecksummable
    {
        /// <summary>
        /// Event key read by the add/remove extensions and by RaiseEvent below, so subscribers and
        /// the raiser always agree.
        /// </summary>
        public const string HasGazeChangedToken = "HazGazeChanged";

        readonly GazeAwareEventHelper _gazeAwareEventHelper;

        private int _cachedChecksum = 17;
        private bool _hasCachedChecksum = false;

        TimeSpan _delayTime;
        GazeAwareMode _mode;

        /// <summary>
        ///     Instantiates a new GazeAwareBehavior with default parameters.
        /// </summary>
        public GazeAwareBehavior() : this(GazeAwareMode.Enabled)
        {
        }

        /// <summary>
        ///     Instantiates a new GazeAwareBehavior
        /// </summary>
        public GazeAwareBehavior(GazeAwareMode mode = GazeAwareMode.Enabled, TimeSpan? delayTime = null)
        {
            // The helper receives HandleGazeChangedEvent as its callback, and HandleEvent below
            // forwards every model event to it.
            _gazeAwareEventHelper = new GazeAwareEventHelper(HandleGazeChangedEvent);

            Mode = mode;
            // A null delay becomes zero, so a default instance has mode Enabled with no delay.
            DelayTime = delayTime ?? TimeSpan.FromMilliseconds(0);
        }

        /// <summary>
        ///     Event that is signaled when gaze aware status changes.
        /// </summary>
        public event EventHandler<HasGazeChangedEventArgs> HasGazeChanged
        {
            add
            {
                // The subscribing delegate itself is the key, so removing with the same delegate
                // finds this wrapper, which passes this behavior as sender.
                this.AddHasGazeChangedEventHandler(value, args => value(this, args));
            }
            remove
            {
                this.RemoveHasGazeChangedEventHandler(value);
            }
        }

        /// <summary>
        ///     The type of behavior
        /// </summary>
        BehaviorType IBehavior.BehaviorType => BehaviorType.GazeAware;

        /// <summary>
        ///     The delay time before the region is gaze aware.  This only applies to the first gaze event.
        /// </summary>
        public TimeSpan DelayTime
        {
            get => _delayTime;
            set
            {
                // Assigning an equal value returns early and keeps the cached checksum valid.
                if (_delayTime == value)
                {
                    return;
                }
                _delayTime = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        ///     The gaze aware mode to use
        /// </summary>
        public GazeAwareMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value)
                {
                    return;
                }
                _mode = value;
                _hasCachedChecksum = false;
            }
        }

        void IBehavior.PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
            PopulateSnapshotBehavior(targetBehavior);
        }

        void IBehavior.HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            HandleEvent(interactorId, behavior);
        }

        bool IBehavior.IsEnabled => IsEnabled;

        private void PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
            var gazeAwareParams = new GazeAwareParams
            {
                DelayTime = DelayTime.TotalMilliseconds,
                GazeAwareMode = Mode
            };

            // DelayTime is sent as fractional milliseconds, so 1.5 seconds becomes 1500.0.
            targetBehavior.SetGazeAwareParams(ref gazeAwareParams);
        }

        private void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            _gazeAwareEventHelper.HandleEvent(interactorId, behavior);
        }

        private static bool IsEnabled => true;

        private void HandleGazeChangedEvent(string interactorId, bool hasGaze)
        {
            RaiseEvent(HasGazeChangedToken, new HasGazeChangedEventArgs(interactorId, hasGaze));
        }

        int IChecksummable.GetChecksum()
        {
            if (!_hasCachedChecksum)
            {
                // Hash combine with 17 and 23: it starts at 391 plus the type hash, then
                // multiplies by 23 before adding the delay hash and again before adding the mode
                // hash.
                _cachedChecksum = 17 * 23 + ((IBehavior)this).BehaviorType.GetHashCode();
                _cachedChecksum = (_cachedChecksum * 23) + DelayTime.GetHashCode();
                _cachedChecksum = (_cachedChecksum * 23) + Mode.GetHashCode();
                _hasCachedChecksum = true;
            }

            return _cachedChecksum;
        }
    }
}
