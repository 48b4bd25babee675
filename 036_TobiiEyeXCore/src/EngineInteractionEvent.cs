/*
 * Builds interaction events from an interactor id or from an IInteractor, together with a set of
 * behaviors. The id-based overloads leave Interactor unset, while the IInteractor overloads take
 * the id from the interactor and keep a reference to it. The params overloads forward their arrays
 * as sequences.
 */
using System.Collections.Generic;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core
{
    internal class EngineInteractionEvent : InteractionEvent
    {
        private static EngineInteractionEvent Create(string interactorId, IEnumerable<IBehavior> behaviors)
        {
            return new EngineInteractionEvent { _interactorId = interactorId, Behaviors = behaviors };
        }

        public static EngineInteractionEvent Create(IInteractor interactor, IEnumerable<IBehavior> behaviors)
        {
            var engineInteractionEvent = Create(interactor.Id, behaviors);
            engineInteractionEvent.Interactor = interactor;
            return engineInteractionEvent;
        }

        public static EngineInteractionEvent Create(string interactorId, params IBehavior[] behaviors)
        {
            return Create(interactorId, behaviors as IEnumerable<IBehavior>);
        }

        public static EngineInteractionEvent Create(IInteractor interactor, params IBehavior[] behaviors)
        {
            return Create(interactor, behaviors as IEnumerable<IBehavior>);
        }

        /// <summary>
        /// This stays null for events created from an id alone.
        /// </summary>
        internal IInteractor Interactor { get; private set; }
    }
}
