using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Represents a rectangle or square.
    /// </summary>
    public class RectangularPayload
        : InteractionObjectBase, ICopyable<RectangularPayload>, ICopyableObject
    {
        /// <summary>
        /// Rectangle.
        /// </summary>
        protected Rectangle Rect;

        /// <summary>
        /// Rectangle.
        /// </summary>
        public Rectangle Rectangle { get { return Rect; } set { Rect = value; } }


        /// <summary>
        /// Create a new RectangularPayload from a source property bag.
        /// </summary>
        /// <param name="sourceBag">The source property bag.</param>
        /// <returns>The RectangularPayload.</returns>
        public static RectangularPayload Create(IPropertyBag sourceBag)
        {
            // ToRectangle reads the geometry; only the remaining properties are
            // copied below as extra properties.
            Rectangle rect = sourceBag.ToRectangle();
            
            var rectangularPayload = new RectangularPayload { Rect = rect };

            var props = sourceBag.GetProperties();
            // Only a bag with more than the four geometry properties can carry extras, so the
            // filter is skipped otherwise.
            if (props.Length > 4)
            {
                // X, Y, Width and Height are excluded because they are already type properties;
                // adding them again as extras would give duplicate names in GetProperties.
                foreach (var property in props.Where(prop => prop.Name != "X" && prop.Name != "Y" && prop.Name != "Width" && prop.Name != "Height"))
                {
                    // CreateProperty throws if a name occurs twice, so the source bag must not
                    // hold duplicate extra names.
                    rectangularPayload.CreateProperty(property.Name, property.Value, property.ValueType, property.Attributes);
                }
            }
            return rectangularPayload;
        }

        /// <summary>
        /// Create a deep copy of this instance.
        /// </summary>
        /// <returns>The deep copy of this instance.</returns>
        public RectangularPayload CreateDeepCopy()
        {
            // Rectangle is assigned by value, so the copy does not share geometry with this
            // instance.
            var rectangularPayload = new RectangularPayload { Rect = Rect };

            if (ExtraProperties != null)
            {
                InteractionObjectBase obj = rectangularPayload;
                // The base helper writes into the destination's ExtraProperties; the copy is
                // passed through a base-typed local because ref needs that exact type.
                CopyExtraProperties(ref obj);
            }

            return rectangularPayload;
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
        private PropertyCollection<RectangularPayload> EnsureFuncProperties()
        {
            var propCollection = new PropertyCollection<RectangularPayload>
            {
                InteractionObject = this
            };

            // Each accessor reads and writes Rect on the payload held by the collection, so a
            // property bag view always reflects the live rectangle.
            propCollection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "X", new FuncProperty<RectangularPayload, double>("X", payload => payload.Rect.X, (payload, value) => { payload.Rect.X = value; }) { PropertyCollection = propCollection }
                },
                {
                    "Y", new FuncProperty<RectangularPayload, double>("Y", payload => payload.Rect.Y, (payload, value) => { payload.Rect.Y = value; }) { PropertyCollection = propCollection }
                },
                {
                    "Width", new FuncProperty<RectangularPayload, double>("Width", payload => payload.Rect.Width, (payload, value) => { payload.Rect.Width = value; }) { PropertyCollection = propCollection }
                },
                {
                    "Height", new FuncProperty<RectangularPayload, double>("Height", payload => payload.Rect.Height, (payload, value) => { payload.Rect.Height = value; }) { PropertyCollection = propCollection }
                }
            };
            return propCollection;
        }
    }
}
