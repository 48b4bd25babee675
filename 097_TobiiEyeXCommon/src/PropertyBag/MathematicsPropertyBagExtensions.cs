using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Common.PropertyBag
{
    /// <summary>
    /// Geometry values as property bags: a rectangle as X, Y, Width, Height; a size as Width, Height; a vector as X, Y, Z.
    /// </summary>
    public static class MathematicsPropertyBagExtensions
    {
        public static Rectangle ToRectangle(this IPropertyBag self)
        {
            return new Rectangle(self.GetValue<double>("X"), self.GetValue<double>("Y"), self.GetValue<double>("Width"), self.GetValue<double>("Height"));
        }

        public static IPropertyBag ConvertToPropertyBag(this Rectangle self)
        {
            return new PropertyBagBuilder { { "X", self.X }, { "Y", self.Y }, { "Width", self.Width }, { "Height", self.Height } }.Build();
        }

        public static IPropertyBag ConvertToPropertyBag(this Size self)
        {
            return new PropertyBagBuilder { { "Width", self.Width }, { "Height", self.Height } }.Build();
        }

        public static Vector3 ToVector3(this IPropertyBag self)
        {
            return new Vector3(self.GetValue<double>("X"), self.GetValue<double>("Y"), self.GetValue<double>("Z"));
        }

        public static IPropertyBag ConvertToPropertyBag(this Vector3 self)
        {
            return new PropertyBagBuilder { { "X", self.X }, { "Y", self.Y }, { "Z", self.Z } }.Build();
        }
    }
}
