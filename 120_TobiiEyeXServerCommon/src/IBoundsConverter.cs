using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Server.Common
{
    /// <summary>
    /// A space converter for one type of bounds.
    /// </summary>
    public interface IBoundsConverter : ISpaceConverter<BoundsType, IBounds>
    {
    }
}
