using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Represents a bitmap mask.
    /// </summary>
    public class Mask
        : InteractionObjectBase, IMask, ICopyable<Mask>, ICopyableObject
    {
        /// <summary>
        /// Gets or sets the number of columns.
        /// </summary>
        /// <value>The number of columns.</value>
        public int ColumnCount { get; set; }

        /// <summary>
        /// Gets or sets the number of rows.
        /// </summary>
        /// <value>The number of rows.</value>
        public int RowCount { get; set; }

        /// <summary>
        /// Gets or sets the bitmap data.
        /// </summary>
        /// <value>The binary mask.</value>
        public byte[] Data { get; set; }

        /// <summary>
        /// Creates an mask.
        /// </summary>
        /// <param name="mask">The mask.</param>
        /// <returns>The created instance</returns>
        public static Mask Create(IPropertyBag mask)
        {
            // The three values are read independently; nothing checks that Data holds enough bytes
            // for ColumnCount by RowCount.
            var columnCount = mask.GetValueLean<int>("ColumnCount");
            var rowCount = mask.GetValueLean<int>("RowCount");
            var data = mask.GetValueLean<byte[]>("Data");
            return new Mask { ColumnCount = columnCount, RowCount = rowCount, Data = data };
        }


        /// <summary>
        /// Creates a mask.
        /// </summary>
        /// <returns>The created instance.</returns>
        public static Mask Create()
        {
            return new Mask();
        }

        /// <summary>
        /// Create a deep copy of this instance.
        /// </summary>
        /// <returns>The deep copy of this instance.</returns>
        public Mask CreateDeepCopy()
        {
            // Data is cloned with ToArray so the copy owns its own bitmap; a null Data stays null.
            var mask = new Mask
            {
                ColumnCount = ColumnCount,
                RowCount = RowCount,
                Data = Data?.ToArray()
            };

            if (ExtraProperties != null)
            {
                InteractionObjectBase obj = mask;
                CopyExtraProperties(ref obj);
            }
            return mask;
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
        private PropertyCollection<Mask> EnsureFuncProperties()
        {
            var propCollection = new PropertyCollection<Mask>
            {
                InteractionObject = this
            };

            // Data is exposed as the live array, so writes to its elements through the bag change
            // this mask.
            propCollection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "ColumnCount", new FuncProperty<Mask, int>("ColumnCount", mask => mask.ColumnCount, (mask, value) => { mask.ColumnCount = value; }) { PropertyCollection = propCollection }
                },
                {
                    "RowCount", new FuncProperty<Mask, int>("RowCount", mask => mask.RowCount, (mask, value) => { mask.RowCount = value; }) { PropertyCollection = propCollection }
                },
                {
                    "Data", new FuncProperty<Mask, byte[]>("Data", command => command.Data, (command, value) => { command.Data = value; }) { PropertyCollection = propCollection }
                },
            };

            return propCollection;
        }
    }
}
