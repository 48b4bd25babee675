/*
 * State data tied to the node path it represents, with its property bag and a copy operation.
 */
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework.States
{
    public interface IStateBag : IPropertyBagConvertible, IPropertyBagFactory
    {
        PropertyPath RepresentsNode { get; }

        IPropertyBag Data { get; }

        IStateBag Copy();
    }
}
