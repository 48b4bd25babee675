using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An object that can be initialized with information from a property bag, this is used for example when accessing user data in server proper.
    /// </summary>
    public interface IInitializableInteractionObject : IInteractionObject, IMutablePropertyBag
    {
        /// <summary>
        /// Initializes this object.
        /// </summary>
        /// <param name="sourceBag">Bag to initialize from</param>
        /// <param name="onlyInitializeLooseProperties">Only initialize info not included in specific members</param>
        void Initialize(IPropertyBag sourceBag, bool onlyInitializeLooseProperties);
    }
}
