/*
 * Gaze-point stream. GazePoint registers a handler called with X, Y and Timestamp for every
 * sample; EngineTimestamp and the interactor id are not passed on.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
	public class GazePointDataStream : DataStreamBase<GazePointDataBehavior, GazePointData>
	{
        public GazePointDataStream(GazePointDataBehavior gazePointDataBehavior, Action hasSubscribersChanged, bool enabled)
			: base(gazePointDataBehavior, enabled)
		{
            ((ISubscriberAwareObservable)gazePointDataBehavior).HasSubscribersChanged = hasSubscribersChanged;
		}

        public GazePointDataStream GazePoint(Action<double, double, double> action)
        {
            AddActionObserver((id, data) => action(data.X, data.Y, data.Timestamp));
            return this;
        }
    }
}
