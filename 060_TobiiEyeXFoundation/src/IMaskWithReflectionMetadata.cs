/*
 * Exposes a mask's raw byte data plus its column and row counts as reflected properties, shadowing
 * the framework mask interface members.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public interface IMaskWithReflectionMetadata : Framework.IMask
    {
        [Property]
        [ReflectingPropertyName("Data")]
        new byte[] Data { get; }

        [Property]
        [ReflectingPropertyName("ColumnCount")]
        new int ColumnCount { get;  }

        [Property]
        [ReflectingPropertyName("RowCount")]
        new int RowCount { get; }

    }
}
