using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    /// <summary>
    /// A pan the mouse emulator plays frame by frame: each frame scrolls by PositionDelta until
    /// IsDone. The caller that starts the pan supplies it.
    /// </summary>
    public abstract class ContinuousPan
    {
        public abstract Vector2 PositionDelta { get; }

        public abstract bool IsDone { get; }
    }
}
