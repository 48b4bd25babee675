/*
 * Read-only context for two-finger behaviors: an injection point and whether that point comes from
 * gaze, the target window's handle, bounds and process name, and the last fixation. ValidateFor
 * takes a TwoFingerBehavior, while BehaviorEnabled and MultiFingerEnabled answer whether a
 * behavior, or multi-finger input, is enabled.
 */
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface ITwoFingerBehaviorValidator
    {
        Win32Point InjectionPoint { get; }
        bool InjectionPointIsGaze { get; }
        System.IntPtr WindowHandle { get; }
        Rectangle WindowBounds { get; }
        string WindowProcessName { get; }
        Vector2 LastFixation { get; }

        void ValidateFor(TwoFingerBehavior twoFingerBehavior);
        bool BehaviorEnabled(TwoFingerBehavior twoFingerBehavior);
        bool MultiFingerEnabled();
    }
}
