/*
 * Validity of a head rotation for each axis, exported as three booleans in a property bag.
 */
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// A default instance reports all three axes as invalid, because each flag defaults to false.
    /// </summary>
    public struct HeadRotationValidity : IPropertyBagConvertible
    {
        public HeadRotationValidity(bool hasRotationX, bool hasRotationY, bool hasRotationZ)
        {
            HasHeadRotationX = hasRotationX;
            HasHeadRotationY = hasRotationY;
            HasHeadRotationZ = hasRotationZ;
        }

        public bool HasHeadRotationX { get; }

        public bool HasHeadRotationY { get; }

        public bool HasHeadRotationZ { get; }

        /// <summary>
        /// Each key carries its axis letter, so a reader can check X, Y and Z independently.
        /// </summary>
        public IPropertyBag ConvertToPropertyBag()
        {
            var propertyBagBuilder = new PropertyBagBuilder();
            propertyBagBuilder.Add("HasHeadRotationX", HasHeadRotationX);
            propertyBagBuilder.Add("HasHeadRotationY", HasHeadRotationY);
            propertyBagBuilder.Add("HasHeadRotationZ", HasHeadRotationZ);
            return propertyBagBuilder.Build();
        }
    }
}
