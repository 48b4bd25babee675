/*
 * Reports whether the user is active and lets callers retune the absence timeout and the input
 * polling interval.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Windows
{
    public interface IHidStatusProvider
    {
        bool IsUserActive();
        void Change(TimeSpan inputPresentToAbsentTime, TimeSpan checkInputInterval);
    }

    public delegate void HidStatusCallback(bool isUserActive);
}
