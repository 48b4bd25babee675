using Tobii.EyeX.Common;

namespace Tobii.EyeX.Core.Nodes.Panning
{
    /// <summary>
    /// Per-region panning state that records whether gaze is panning, the last timestamped pan info
    /// and the running aggregate.
    /// </summary>
    internal class PanRegionState {
        /// <summary>
        /// The pan region state is used to keep track of when a gaze in a pan region is in motion i.e. panning.
        /// </summary>
        public PanRegionState(bool inMotion, TimestampedPanInfo panInfo, double aggregate)
        {
            InMotion = inMotion;
            PanInfo = panInfo;
            Aggregate = aggregate;
        }

        public bool InMotion { get; set; }

        public TimestampedPanInfo PanInfo { get; set; }

        /// <summary>
        /// Accumulated progress value for the region; for step regions it doubles as the dwell and
        /// step timer updated by UpdateAggregate.
        /// </summary>
        public double Aggregate { get; set; }
    }
}
