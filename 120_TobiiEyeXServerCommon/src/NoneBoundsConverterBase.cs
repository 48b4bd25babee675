/*
 * Converter for bounds of type None, whose conversions in both directions leave the bounds
 * unchanged.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Server.Common
{
    public class NoneBoundsConverterBase : BoundsConverterBase
    {
        public override BoundsType ConverterFor
        {
            get { return BoundsType.None; }
        }

        public override void ToMmSpace(IBounds bounds, bool checkForCachedRectangle)
        {
        }

        public override void ToPixelSpace(IBounds bounds)
        {
        }
    }
}
