using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{

    /// <summary>
    /// Represents a collection of behaviors.
    /// </summary>
    /// <seealso cref="Tobii.EyeX.Framework.IInteractionEvent"/>
    public class InteractionEvent
        : InteractionObjectBase, IClientSpaceConvertable, IInteractionEvent, ICopyable<InteractionEvent>, ICopyableObject
    {
        /// <summary>
        /// The interactor identifier
        /// </summary>
        protected string _interactorId;

        /// <summary>
        /// Gets the identifier of an the interactor that caused this event.
        /// </summary>
        /// <value>The identifier of an interactor.</value>
        public string InteractorId
        {
            get { return _interactorId; }
            set { _interactorId = value; }
        }

        /// <summary>
        /// Gets the behaviors.
        /// </summary>
        /// <value>The behaviors.</value>
        public IEnumerable<IBehavior> Behaviors { get; set; }

        /// <summary>
        /// Creates the specified behaviors.
        /// </summary>
        /// <param name="behaviors">The behaviors.</param>
        /// <param name="interactorId">The interactor identifier.</param>
        /// <returns>Interaction event.</returns>
        public static InteractionEvent Create(IEnumerable<IBehavior> behaviors, string interactorId)
        {
            return new InteractionEvent
            {
                InteractorId = interactorId,
                Behaviors = behaviors
            };
        }

        /// <summary>
        /// Creates the interaction event.
        /// </summary>
        /// <returns>The created InteractionEvent.</returns>
        public static InteractionEvent Create()
        {
            return new InteractionEvent();
        }

        /// <summary>
        /// Create a deep copy of this instance.
        /// </summary>
        /// <returns>The deep copy of this instance.</returns>
        public InteractionEvent CreateDeepCopy()
        {
            // The identifier is a string, so sharing the reference is enough for the copy.
            var interactionEvent = new InteractionEvent { _interactorId = _interactorId };
            if (Behaviors != null)
            {
                // A behavior that does not implement ICopyable<IBehavior> becomes null in the
                // copied array, so the copy can contain null entries. ToArray materializes the
                // sequence so later changes to the source do not affect it.
                interactionEvent.Behaviors = Behaviors.Select(behavior => (behavior as ICopyable<IBehavior>)?.CreateDeepCopy()).ToArray();
            }
            if (ExtraProperties != null)
            {
                InteractionObjectBase obj = interactionEvent;
                CopyExtraProperties(ref obj);
            }
            return interactionEvent;
        }

        /// <summary>
        /// Create a deep copy of this instance.
        /// </summary>
        /// <returns>The deep copy of this instance.</returns>
        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        /// <summary>
        /// Converts the behaviors to client coordinates.
        /// </summary>
        /// <param name="spaceChanger">The space changer.</param>
        public void ConvertToClientCoordinates(ISpaceChanger spaceChanger)
        {
            // Behaviors must be set before this call; only behaviors that can convert themselves
            // are converted, others are left as they are.
            foreach (var behavior in Behaviors.OfType<IClientSpaceConvertable>())
            {
                behavior.ConvertToClientCoordinates(spaceChanger);
            }
        }

        /// <summary>
        /// Ensure that the properties are created and returns the created properties.
        /// </summary>
        /// <returns>Created properties.</returns>
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        /// <summary>
        /// Creates the properties.
        /// </summary>
        private PropertyCollection<InteractionEvent> EnsureFuncProperties()
        {
            var propCollection = new PropertyCollection<InteractionEvent>
            {
                InteractionObject = this
            };

            // The properties expose the backing field directly, so setting InteractorId through
            // the bag bypasses the property setter.
            propCollection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "InteractorId", new FuncProperty<InteractionEvent, string>("InteractorId", @event => @event._interactorId, (@event, value) => { @event._interactorId = value; }) { PropertyCollection = propCollection }
                },
                {
                    "Behaviors", new FuncProperty<InteractionEvent, IEnumerable<IBehavior>>("Behaviors", @event => @event.Behaviors, (@event, value) => { @event.Behaviors = value; }) { PropertyCollection = propCollection }
                },
            };

            return propCollection;
        }
    }
}
