using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An interface of a Mask object.
    /// </summary>
    public interface IMask : IInteractionObject, IMutablePropertyBag
    {
        /// <summary>
        /// An integer describing the number of columns in the mask.
        /// </summary>
        int ColumnCount { get; }

        /// <summary>
        /// An integer describing the number of rows in the mask
        /// </summary>
        int RowCount { get; }

        /// <summary>
        /// The binary data representing the mask
        /// </summary>
        byte[] Data { get; }
    }
}
