using System;

namespace Tobii.EyeX.Interaction.Core.Presence
{
    /// <summary>
    /// Decides whether the user is active from recent input; Change sets the absent delay and check
    /// interval.
    /// </summary>
    public interface IHidStatusProvider
    {
        bool IsUserActive();
        void Change(TimeSpan inputPresentToAbsentTime, TimeSpan checkInputInterval);
    }

    public delegate void HidStatusCallback(bool isUserActive);
}
