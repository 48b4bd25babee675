/*
 * Declares an IProperty that also holds the typed property collection it belongs to.
 */
#region

using Tobii.EyeX.Common.PropertyBag;

#endregion

namespace Tobii.EyeX.Foundation
{
    public interface IFuncProperty<T> : IProperty
    {
        PropertyCollection<T> PropertyCollection { get; set; }
    }
}
