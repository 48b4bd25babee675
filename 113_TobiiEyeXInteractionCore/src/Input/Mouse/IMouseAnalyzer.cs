/*
 * Analyzes mouse movement history. Callers feed move events through AddHistory, then query speed,
 * stillness, recent wheel or button use, and movement since a given time. Each check takes the
 * current monotonic timestamp from the caller.
 */
using System;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public interface IMouseAnalyzer : IDisposable
    {
        /// <summary>
        /// Callers set the button and wheel times, unlike LastMouseTime, which is read-only.
        /// </summary>
        MonotonicTimestamp LastButtonToggle { get; set; }
        MonotonicTimestamp LastWheelTime { get; set; }
        MonotonicTimestamp LastMouseTime { get;  }

        /// <summary>
        /// Pixels per second
        /// </summary>
        int LastMouseSpeed { get;  }
        TimeSpan TimeSinceLastMouseMove(MonotonicTimestamp now);

        bool AddHistory(MouseMoveEventArgs mouseMoveEventArgs);

        bool WasRecentlyStill(MonotonicTimestamp now);
        bool WasNonMoveInputRecentlyUsed(MonotonicTimestamp now);
        bool WasScrollWheelRecentlyUsed(MonotonicTimestamp now);

        MovementVector GetMovementSince(MonotonicTimestamp time);

        void ResetSpeed();
        void AdjustDampeningSpeed(bool recentlyTeleported);
        void AdjustAccelerationSpeed(MonotonicTimestamp now, bool isOldGazePoint, bool readyForTeleport, Tobii.Tech.NETCommon.Mathematics.Vector2 currentGaze);
    }
}
