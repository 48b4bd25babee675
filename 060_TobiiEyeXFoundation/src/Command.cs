using System;
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Instructs the engine to perform an action.
    /// </summary>
    public class Command
        : InteractionObjectBase, ICommand, ICopyable<Command>, ICopyableObject
    {
        /// <summary>
        /// Gets or sets the type of the command.
        /// </summary>
        /// <value>The type of the command.</value>
        public CommandType CommandType { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public IPropertyBag Data { get; set; }

        /// <summary>
        /// Creates a command.
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        /// <param name="data">The data.</param>
        /// <returns>The created instance</returns>
        public static Command Create(CommandType commandType, IPropertyBag data)
        {
            return new Command
            {
                CommandType = commandType,
                Data = data
            };
        }

        /// <summary>
        /// Creates a command.
        /// </summary>
        /// <param name="commandBag">The command bag.</param>
        /// <returns>The created instance</returns>
        public static Command Create(IPropertyBag commandBag)
        {
            // Both values come from the bag by name; Data is expected to be another property bag.
            return new Command
            {
                CommandType = commandBag.GetValueLean<CommandType>("CommandType"),
                Data = commandBag.GetValueLean<IPropertyBag>("Data")
            };
        }


        /// <summary>
        /// Creates a command.
        /// </summary>
        /// <returns>The created instance.</returns>
        public static Command Create()
        {
            return new Command();
        }

        /// <summary>
        /// Create a deep copy of this instance.
        /// </summary>
        /// <returns>The deep copy of this instance.</returns>
        public Command CreateDeepCopy()
        {
            // CommandType is a value, so it is copied directly; Data needs a real deep copy.
            var command = new Command { CommandType = CommandType };

            IPropertyBag dataDeepCopy = null;

            // Data field has been assigned?
            var deepCopyable = Data as ICopyableObject;
            if (deepCopyable != null)
            {
                // A Data object that copies itself returns an object; if that result is not a
                // property bag, the as cast yields null and the fallback below is used.
                dataDeepCopy = deepCopyable.CreateDeepObjectCopy() as IPropertyBag;
            }

            // No custom deep copy method? Try creating the deep copy with an overload
            command.Data = dataDeepCopy ?? IPropertyBagExtensions.CreateDeepCopy(Data);

            // Extra properties are copied last, after the type-defined values, so the copy matches
            // this instance.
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
        private PropertyCollection<Command> EnsureFuncProperties()
        {
            var propCollection = new PropertyCollection<Command>
            {
                InteractionObject = this
            };

            // Writing through these properties changes this command's fields, not copies of them.
            propCollection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "CommandType", new FuncProperty<Command, CommandType>("CommandType", command => command.CommandType, (command, value) => { command.CommandType = value; }) { PropertyCollection = propCollection }
                },
                {
                    "Data", new FuncProperty<Command, IPropertyBag>("Data", command => command.Data, (command, value) => { command.Data = value; }) { PropertyCollection = propCollection }
                },
            };

            return propCollection;
        }
    }
}
