using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Runners
{
    /// <summary>
    /// Scrolls a window: continuously at a velocity, by a jump, or by a flick, until stopped.
    /// </summary>
    public interface IPanRunner
    {
        bool IsRunning { get; }

        void Pan(Vector2 velocity, Rectangle bounds, IntPtr windowHandle);

        void Jump(Vector2 jumpDelta, Rectangle bounds, IntPtr windowHandle, double noNewScrollMessagesDuration);

        void Flick(Vector2 direction, Rectangle bounds, IntPtr windowHandle);

        void Stop();
    }
}
