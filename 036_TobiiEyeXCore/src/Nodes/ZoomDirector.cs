using System;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Sends each zoom to its zoomable interactor as a zoom event at the gaze point.
    /// </summary>
    internal class ZoomDirector : LeafNode<TimestampedZoomInfo, TimestampedEngineInteractionModeMessage[]>
    {
        private readonly IInteractionEventTarget _eventTarget;

        public ZoomDirector(IInteractionEventTarget eventTarget)
        {
            _eventTarget = eventTarget;
        }

        public override void OnDataReceived1(TimestampedZoomInfo data)
        {
            try
            {
                var behavior = ZoomableEventBehavior.Create(new TimestampedVector2(data.GazePoint, data.Timestamp), data.ZoomDirection.ToString());
                _eventTarget.HandleEvent(EngineInteractionEvent.Create(data.Interactor, behavior));
            }
            catch (Exception e)
            {
                this.LogWarning("Send zoom event failed", e);
            }
        }

        /// <summary>
        /// Mode messages carry nothing a zoom event needs.
        /// </summary>
        public override void OnDataReceived2(TimestampedEngineInteractionModeMessage[] data)
        {
        }
    }
}
