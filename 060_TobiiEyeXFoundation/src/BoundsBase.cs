/*
 * Declares the abstract base for bounds objects, whose subclasses supply a bounds type, a property
 * bag of data and a Validate check.
 */
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public abstract class BoundsBase : InteractionObjectBaseOld, IBoundsWithReflectionMetadata
    {
        public abstract void Validate();
        public abstract IPropertyBag Data { get; }
        public abstract BoundsType BoundsType { get; }

        protected BoundsBase(IReflectionModel reflectionModel):base(reflectionModel)
        {
        }
    }
}
