using Tobii.EyeX.Framework;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Mediation
{
    /// <summary>
    /// A space converter for one type of behavior.
    /// </summary>
    public interface IBehaviorConverter : ISpaceConverter<BehaviorType, IBehavior>
    {
    }
}
