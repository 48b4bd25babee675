/*
 * Eye-position stream. Its constructor hooks the behavior's subscriber-change callback, and
 * EyePosition registers a handler that receives only the data, with the interactor id dropped.
 */
using System;

namespace Tobii.Interaction
{
	public class EyePositionStream : DataStreamBase<EyePositionBehavior, EyePositionData>
	{
		protected internal EyePositionStream(EyePositionBehavior eyePositionBehavior, Action hasSubscribersChanged, bool enabled)
			: base(eyePositionBehavior, enabled)
		{
            ((ISubscriberAwareObservable)eyePositionBehavior).HasSubscribersChanged = hasSubscribersChanged;
		}

        public EyePositionStream EyePosition(Action<EyePositionData> action)
        {
            AddActionObserver((id, data) => action(data));
            // Returning the stream lets registrations be chained.
            return this;
        }
    }
}
