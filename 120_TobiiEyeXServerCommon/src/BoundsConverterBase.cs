/*
 * Defines an abstract converter base fixed to bound types and bound values, for concrete space
 * converters.
 */
using Tobii.Interaction.Framework;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.Server.Common
{
    public abstract class BoundsConverterBase : SpaceConverterBase<BoundsType, IBounds>, IBoundsConverter
    {
        protected BoundsConverterBase()
        {
        }
    }
}
