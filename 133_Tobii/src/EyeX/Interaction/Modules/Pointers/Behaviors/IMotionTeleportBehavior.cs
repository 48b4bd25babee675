/*
 * Contract for a mouse-motion teleport behavior: reload settings, query or cancel standby,
 * teleport to a point, and compute the deadzone radius.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    interface IMotionTeleportBehavior
    {
        void UpdateSettings();
        void CancelTeleportStandby(bool showCursor = true);
        bool IsStandingByForTeleport();
        void TeleportTo(Vector2 target);
        int CalculateDeadzoneRadius();
    }
}
