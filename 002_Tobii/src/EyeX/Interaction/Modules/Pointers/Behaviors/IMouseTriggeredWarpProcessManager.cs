/*
 * Keeps prioritized callbacks that supply cursor warp targets, reports whether a mouse button is
 * held, and accepts direct warp requests. By default a request requires different screens and
 * disallows mouse-down.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public interface IMouseTriggeredWarpProcessManager
    {
        void RegisterMouseTriggeredWarpProcess(int priority, Func<CursorWarpTarget> callback);
        void UnRegisterMouseTriggeredWarpProcess(Func<CursorWarpTarget> callback);

        bool IsMouseButtonHeld { get; }

        void RequestWarpTo(CursorWarpTarget warpTarget, bool requireDifferentScreens = true, bool allowMouseDown = false);

    }
}
