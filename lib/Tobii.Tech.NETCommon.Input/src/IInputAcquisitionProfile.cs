using System;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input
{
    /// <summary>
    /// Decides which input the application swallows: a key or button reported acquired is not passed
    /// on to other programs.
    /// </summary>
    public interface IInputAcquisitionProfile
    {
        event EventHandler AnyMouseButtonAcquiredChanged;

        bool AnyMouseButtonAcquired { get; }

        bool IsMouseMoveAcquired { get; }

        bool IsMouseVerticalScrollAcquired { get; }

        bool IsMouseHorizontalScrollAcquired { get; }

        bool IsButtonAcquired(KeyData keyData);

        void Clear();
    }
}
