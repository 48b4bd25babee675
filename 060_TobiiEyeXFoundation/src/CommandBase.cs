/*
 * Declares the abstract base for commands; subclasses provide the command type and a property bag
 * of data, and the reflection model passes through to the base.
 */
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public abstract class CommandBase : InteractionObjectBaseOld, ICommandWithReflectionMetadata
    {
        public abstract IPropertyBag Data { get; }
        public abstract CommandType CommandType { get; }

        protected CommandBase(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {
        }
    }
}
