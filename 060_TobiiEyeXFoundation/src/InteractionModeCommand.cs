using System;
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Enables and disables action mode.
    /// </summary>
    /// <seealso cref="Tobii.EyeX.Framework.ICommand" />
    public class InteractionModeCommand
        : InteractionObjectBase, Framework.IInteractionModeCommand, ICopyable<InteractionModeCommand>, ICopyableObject
    {
        /// <summary>
        /// Gets or sets the type of the action.
        /// </summary>
        /// <value>The type of the action.</value>
        public ActionType ActionType { get; set; }

        /// <summary>
        /// Creates a command.
        /// </summary>
        /// <param name="actionType">Type of the action.</param>
        /// <returns>The created instance</returns>
        public static InteractionModeCommand Create(ActionType actionType)
        {
            return new InteractionModeCommand
            {
                ActionType = actionType
            };
        }

        /// <summary>
        /// Creates an action type command.
        /// </summary>
        /// <param name="commandBag">The command bag.</param>
        /// <returns>The created instance</returns>
        public static InteractionModeCommand Create(ICommand commandBag)
        {
            // The action type is read from the ActionType property inside the command's Data bag.
            IProperty actionTypeProp;
            var dataBag = commandBag.GetValueOrDefault<IPropertyBag>("Data");
            if (dataBag == null || !dataBag.TryGetProperty("ActionType", out actionTypeProp))
            {
                throw new ArgumentOutOfRangeException("sourceBag", "Invalid action type");
            }
            var actionTypeValue = actionTypeProp.Value;
            // Enum.IsDefined rejects values that are not declared members of ActionType, so an
            // out-of-range integer is not silently cast. It also throws if the value's type is
            // neither ActionType nor its underlying type.
            if (!Enum.IsDefined(typeof(ActionType), actionTypeValue))
            {
                throw new ArgumentOutOfRangeException("sourceBag", "Invalid action type");
            }
            return new InteractionModeCommand { ActionType = (ActionType)actionTypeValue };
        }

        /// <summary>
        /// Creates an interaction mode command.
        /// </summary>
        /// <returns>The created instance.</returns>
        public static InteractionModeCommand Create()
        {
            return new InteractionModeCommand();
        }

        /// <summary>
        /// Create a deep copy of this instance.
        /// </summary>
        /// <returns>The deep copy of this instance.</returns>
        public InteractionModeCommand CreateDeepCopy()
        {
            // ActionType is an enum value, so assigning it is a full copy.
            var command = new InteractionModeCommand { ActionType = ActionType };

            if (ExtraProperties != null)
            {
                InteractionObjectBase obj = command;
                CopyExtraProperties(ref obj);
            }
            return command;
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
        private PropertyCollection<InteractionModeCommand> EnsureFuncProperties()
        {
            var propCollection = new PropertyCollection<InteractionModeCommand>
            {
                InteractionObject = this
            };

            // ActionType is the only type property; anything else lives in the extra properties.
            propCollection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "ActionType", new FuncProperty<InteractionModeCommand, ActionType>("ActionType", command => command.ActionType, (command, value) => { command.ActionType = value; }) { PropertyCollection = propCollection }
                }
            };

            return propCollection;
        }
    }
}
