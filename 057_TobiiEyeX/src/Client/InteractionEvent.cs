/*
 * Wraps a native interaction event handle. The target interactor's id and the event's behaviors
 * are read through native calls each time a property is read, and every behavior wrapper gets this
 * event's Context.
 */
using System;
using System.Collections.Generic;
using Tobii.Interaction.Model;
using Tobii.Interaction.Client;
using Tobii.EyeX.Framework;
using IBehavior = Tobii.EyeX.Framework.IBehavior;

namespace Tobii.EyeX.Client
{
    public class InteractionEvent : InteractionObject<InteractionEvent>, IInteractionEvent
    {
        internal InteractionEvent(Context context, IntPtr hEvent) : base(context, hEvent)
        {
        }

        public string InteractorId
        {
            get { return this.GetString(Interop.EyeX.GetEventInteractorId); }
        }

        public IEnumerable<Behavior> Behaviors
        {
            get
            {
                return this.GetObjects<Behavior>(Interop.EyeX.GetEventBehaviors, CreateBehaviorWrapper);
            }
        }

        /// <summary>
        /// Serves the interface by returning the same Behavior sequence, which is an IEnumerable of
        /// IBehavior through covariance.
        /// </summary>
        IEnumerable<IBehavior> IInteractionEvent.Behaviors
        {
            get
            {
                return Behaviors;
            }
        }

        private Behavior CreateBehaviorWrapper(IntPtr hBehavior)
        {
            return new Behavior(Context, hBehavior);
        }
    }
}
