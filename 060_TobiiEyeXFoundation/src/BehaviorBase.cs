/*
 * Declares the abstract base for behaviors, which subclasses complete by supplying a behavior type
 * and a property bag of data.
 */
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public abstract class BehaviorBase : InteractionObjectBaseOld, IBehaviorWithReflectionMetadata
    {
        public abstract IPropertyBag Data { get; }
        public abstract BehaviorType BehaviorType { get; }

        /// <summary>
        /// Hands the reflection model straight to the base class.
        /// </summary>
        protected BehaviorBase(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {
        }

    }
}
