/*
 * Base for gaze nodes whose filtering step smooths gaze points with a time- and speed-weighted
 * filter over a fixed time window; the rest of the pipeline comes from the base class.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Mathematics.Filtering;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking.Toolkit;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Core.Nodes
{
    internal abstract class TimeAndWeightFilteredGazeDataNodeBase : FilteredGazeDataNodeBase
    {
        private readonly ITimestampedDataFilter<Vector2> _filter;

        protected TimeAndWeightFilteredGazeDataNodeBase(System.TimeSpan timeWindow, Core.IEyeDataVisualizer eyeDataVisualizer,
            Framework.States.IStateManager stateManager, bool moreThanOneLink)
            : base(eyeDataVisualizer, stateManager, moreThanOneLink)
        {
            // One filter instance is built per node and keeps its history across every processed
            // point.
            _filter = new TimeAndSpeedWeightedFilter(timeWindow);
        }

        protected override ITimestampedData<Vector2> ApplyFilter(ITimestampedData<Vector2> gazePoint)
        {
            // The filter's result is rewrapped as a TimestampedVector2.
            return new TimestampedVector2(_filter.Process(gazePoint));
        }

        void ResetFilter(double time)
        {
            _filter.Reset();
        }
    }
}
