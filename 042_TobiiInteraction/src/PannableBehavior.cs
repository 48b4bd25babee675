/*
 * Describes a region that reports pan velocities and discrete steps, configured by a panning
 * profile and a set of available directions. PopulateSnapshotBehavior copies those into a model
 * behavior. Incoming model events go through HandleEvent to a helper that calls HandlePanEvent or
 * HandleStepEvent, which raise the Pan or Step token to the registered handlers. A checksum over
 * type, profile and directions is cached until either setter runs.
 */
using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.FrameworkSupport;

namespace Tobii.Interaction
{
    /// <summary>
    ///     A behavior implementing panning when the user lookes at the screen edge
    /// </summary>
    public class PannableBehavior : EventHandlingBase, IBehavior, IChecksummable
    {
        /// <summary>
        /// Event keys shared with the add/remove extensions and with RaiseEvent, so Pan and Step
        /// handlers are stored under separate tokens.
        /// </summary>
        public const string PanToken = "Pan";
        public const string StepToken = "Step";

        readonly PannableEventHelper _pannableEventHelper;

        private PanningProfile _profile;
        private PanDirection _availableDirections;
        private bool _hasCachedChecksum;
        private int _cachedChecksum;

        /// <summary>
        ///     Instantiates a new PannableBehavior with default parameters
        /// </summary>
        public PannableBehavior() : this(PanningProfile.Smooth, default(PanDirection))
        {
        }

        /// <summary>
        ///     Instantiates a new PannableBehavior
        /// </summary>
        public PannableBehavior(PanningProfile profile, PanDirection availableDirections)
        {
            // The setters run before the helper exists, which works because they only write fields
            // and clear the checksum flag.
            Profile = profile;
            AvailableDirections = availableDirections;

            // Pan and step callbacks go to the helper, which HandleEvent uses for every incoming
            // model event.
            _pannableEventHelper = new PannableEventHelper(HandlePanEvent, HandleStepEvent);
        }

        /// <summary>
        ///     Signalled when panning
        /// </summary>
        public event EventHandler<PanEventArgs> Pan
        {
            add
            {
                // The subscriber delegate is the key, so removing the same delegate removes this
                // wrapper, and the wrapper supplies this behavior as sender.
                this.AddPanEventHandler(value, args => value(this, args));
            }
            remove
            {
                this.RemovePanEventHandler(value);
            }
        }

        /// <summary>
        ///     Signalled when stepping
        /// </summary>
        public event EventHandler<StepEventArgs> Step
        {
            add
            {
                this.AddStepEventHandler(value, args => value(this, args));
            }
            remove
            {
                this.RemoveStepEventHandler(value);
            }
        }

        /// <summary>
        ///     The panning profile
        /// </summary>
        public PanningProfile Profile
        {
            get => _profile;
            set
            {
                // Unlike GazeAwareBehavior, every assignment clears the cache, even when the value
                // is unchanged, and the checksum is recomputed on the next request.
                _profile = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        ///     The panning directions available
        /// </summary>
        public PanDirection AvailableDirections
        {
            get => _availableDirections;
            set
            {
                _availableDirections = value ;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        ///     The type of behavior
        /// </summary>
        BehaviorType IBehavior.BehaviorType => BehaviorType.Pannable;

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
            // Hands-free and peak velocity are always sent as 0, and only profile and directions
            // come from this object.
            var pannableParams = new PannableParams
            {
                Profile = Profile,
                PanDirectionsAvailable = AvailableDirections,
                IsHandsFreeEnabled = 0,
                PeakVelocity = 0
            };

            targetBehavior.SetPannableParams(ref pannableParams);
        }

        private void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            _pannableEventHelper.HandleEvent(interactorId, behavior);
        }

        private static bool IsEnabled => true;

        private void HandlePanEvent(string interactorId, double panVelocityX, double panVelocityY)
        {
            RaiseEvent(PanToken, new PanEventArgs(interactorId, panVelocityX, panVelocityY));
        }

        private void HandleStepEvent(string interactorId, double stepX, double stepY, double stepDuration)
        {
            // Step arguments carry x, y and duration from the helper unchanged.
            RaiseEvent(StepToken, new StepEventArgs(interactorId, stepX, stepY, stepDuration));
        }

        int IChecksummable.GetChecksum()
        {
            if (!_hasCachedChecksum)
            {
                // Hash combine with 17 and 23: 391 plus the type hash, then times 23 plus the
                // profile hash, then times 23 plus the directions hash.
                _cachedChecksum = 17 * 23 + ((IBehavior)this).BehaviorType.GetHashCode();
                _cachedChecksum = (_cachedChecksum * 23) + Profile.GetHashCode();
                _cachedChecksum = (_cachedChecksum * 23) + AvailableDirections.GetHashCode();
               _hasCachedChecksum = true;
            }

            return _cachedChecksum;
        }
    }
}
