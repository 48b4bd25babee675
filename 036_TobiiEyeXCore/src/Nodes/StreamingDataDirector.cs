/*
 * Abstract leaf node that turns each incoming event into one interaction event per recipient and
 * hands it to an event target. Subclasses supply the behaviors built from the event data and may
 * override how the event is created; by default EngineInteractionEvent.Create combines the
 * recipient with those behaviors. Handling failures are logged as warnings per recipient.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Dispatches incoming data to the recipients of the data.
    /// It sends out messages of type InteractionEvent to its event target.
    /// </summary>
    /// <typeparam name="TData">Type of incoming message.</typeparam>
    abstract class StreamingDataDirector<TData> : LeafNode<InteractionEventData<TData>>
    {
        private readonly IInteractionEventTarget _eventTarget;

        protected StreamingDataDirector(IInteractionEventTarget eventTarget)
        {
            _eventTarget = eventTarget;
        }

        public override void OnDataReceived(InteractionEventData<TData> data)
        {
            foreach (var recipient in data.Recipients)
            {
                // Behaviors are created anew for each recipient, so every event gets its own list.
                var behaviors = CreateBehaviors(data.EventData);
                var eventOrNull = CreateEvent(recipient, data.EventData, behaviors);

                // Exceptions thrown by the target are logged, and the loop then moves on to the
                // remaining recipients.
                try
                {
                    _eventTarget.HandleEvent(eventOrNull);
                }
                catch (InvalidEventException e)
                {
                    this.LogWarning("On data received failed", e);
                }
                catch (Exception e)
                {
                    this.LogWarning("On data received failed", e);
                }
            }
        }

        protected abstract IList<IBehavior> CreateBehaviors(TData eventData);

        /// <summary>
        /// The default ignores eventData; overrides can use it to build a richer event.
        /// </summary>
        protected virtual IInteractionEvent CreateEvent(IInteractor interactor, TData eventData, IList<IBehavior> behaviors)
        {
            return EngineInteractionEvent.Create(interactor, behaviors);
        }
    }
}
