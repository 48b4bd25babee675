using System;
using Tobii.EyeX.Client;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction.Model
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    /// <summary>
    /// The bounds of an interactor, a snapshot or a query; rectangular bounds carry a rectangle.
    /// </summary>
    public class Bounds : InteractionObject<Bounds>, IBounds
    {
        internal Bounds(Context context, IntPtr hBounds) : base(context, hBounds)
        {
        }

        public BoundsType BoundsType
        {
            get
            {
                BoundsType boundsType;
                EyeX.GetBoundsType(this, out boundsType).Validate();
                return boundsType;
            }
        }

        /// <summary>
        /// False for bounds that are not rectangular.
        /// </summary>
        public bool TryGetRectangularData(out Rect rect)
        {
            return EyeX.GetRectangularBoundsData(this, out rect).Validate(ResultCode.InvalidBoundsType);
        }

        public void SetRectangularData(Rect rect)
        {
            EyeX.SetRectangularBoundsData(this, ref rect).Validate();
        }

        /// <summary>
        /// The bounds' data bag: X, Y, Width and Height of rectangular bounds.
        /// </summary>
        IPropertyBag IBounds.Data
        {
            get
            {
                Rect rect;
                var data = Context.CreatePropertyBag();
                if (TryGetRectangularData(out rect))
                {
                    data.Populate(rect);
                }
                return data;
            }
        }
    }
}
