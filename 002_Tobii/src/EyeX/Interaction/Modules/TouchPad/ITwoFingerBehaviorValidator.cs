/*
 * Exposes an injection point and whether it is gaze, a window's handle, bounds and process name,
 * and a last fixation, plus per-behavior validation and enabled checks and a multi-finger check.
 */
using System;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface ITwoFingerBehaviorValidator
    {
        Win32Point InjectionPoint { get; } 
        bool InjectionPointIsGaze { get; }
        IntPtr WindowHandle { get; }
        Rectangle WindowBounds { get; }
        string WindowProcessName { get; }
        Vector2 LastFixation { get; }

        void ValidateFor(TwoFingerBehavior twoFingerBehavior);

        bool BehaviorEnabled(TwoFingerBehavior twoFingerBehavior);

        bool MultiFingerEnabled();
    }
}
