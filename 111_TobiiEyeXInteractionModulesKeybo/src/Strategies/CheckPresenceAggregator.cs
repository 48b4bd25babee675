/*
 * Tracks the latest user presence by handling the aggregator's AggregatedPresence events between
 * Run and Stop. Current is only read by callers such as GazeStrategy, which polls it on each
 * update.
 */
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Strategies
{
    public class CheckPresenceAggregator : ICheckPresence
    {
        private readonly IPresenceAggregator _presenceAggregator;

        public CheckPresenceAggregator(IPresenceAggregator presenceAggregator)
        {
            // Current stays Unknown until the first non-default presence event arrives.
            Current = UserPresence.Unknown;
            _presenceAggregator = presenceAggregator;
        }

        public UserPresence Current { get; private set; }

        public void Run()
        {
            StartPresenceAggregatorBySubscribing();
        }

        public void Stop()
        {
            StopPresenceAggregatorByStopSubscribing();
        }

        void _presenceAggregator_PresenceChanged(object sender, UserPresence e)
        {
            // Events carrying the enum's default (zero) value are ignored, so Current keeps its
            // last value.
            if (e == default(UserPresence))
                return;
            Current = e;
        }

        /// <summary>
        /// Calling Run twice subscribes twice. The extra handler only writes the same value again,
        /// and each Stop removes one subscription.
        /// </summary>
        private void StartPresenceAggregatorBySubscribing()
        {
            _presenceAggregator.AggregatedPresence += _presenceAggregator_PresenceChanged;
        }

        /// <summary>
        /// Current is not reset here, so it keeps its last value after Stop.
        /// </summary>
        private void StopPresenceAggregatorByStopSubscribing()
        {
            _presenceAggregator.AggregatedPresence -= _presenceAggregator_PresenceChanged;
        }
    }
}
