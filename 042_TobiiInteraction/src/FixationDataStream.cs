/*
 * Fixation stream offering three fluent registrations, each a filter over the same event flow. A
 * handler is called with X, Y and Timestamp only for samples whose EventType matches Begin, End or
 * Data. Each call adds a separate observer, so registering all three passes every sample through
 * three filters.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
	public class FixationDataStream : DataStreamBase<FixationDataBehavior, FixationData>
	{
		public FixationDataStream(FixationDataBehavior fixationDataBehavior, Action hasSubscribersChanged, bool enabled)
			: base(fixationDataBehavior, enabled)
		{
			((ISubscriberAwareObservable)fixationDataBehavior).HasSubscribersChanged = hasSubscribersChanged;
		}

		public FixationDataStream Begin(Action<double, double, double> action)
		{
            // Samples of any other event type are skipped by this observer.
            AddActionObserver((id, data) => { if (data.EventType == FixationDataEventType.Begin) action(data.X, data.Y, data.Timestamp); });
			return this;
		}

		public FixationDataStream End(Action<double, double, double> action)
		{
            AddActionObserver((id, data) => { if (data.EventType == FixationDataEventType.End) action(data.X, data.Y, data.Timestamp); });
            return this;
		}
		
		public FixationDataStream Data(Action<double, double, double> action)
		{
            AddActionObserver((id, data) => { if (data.EventType == FixationDataEventType.Data) action(data.X, data.Y, data.Timestamp); });
			return this;
		}
	}
}
