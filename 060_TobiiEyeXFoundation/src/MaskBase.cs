/*
 * Declares the abstract base for masks, whose subclasses provide the column count, row count and
 * byte data; it can be built with or without a reflection model.
 */
using Tobii.EyeX.Framework;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public abstract class MaskBase : InteractionObjectBaseOld, IMaskWithReflectionMetadata
    {
        public abstract int ColumnCount { get; }
        public abstract int RowCount { get; }
        public abstract byte[] Data { get; }


        protected MaskBase()
        {
        }

        protected MaskBase(IReflectionModel reflectionModel)
            : base(reflectionModel)
        {
        }
    }
}
