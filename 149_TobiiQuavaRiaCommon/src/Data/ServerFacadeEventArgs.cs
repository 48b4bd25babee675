using System;

namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// Event arguments of IServerFacade events that carry no data of their own.
    /// </summary>
    public sealed class ClickButtonEventArgs : EventArgs
    {
    }

    public sealed class StableEyeTrackingChangedEventArgs : EventArgs
    {
    }

    public sealed class GazeOnScreenChangedEventArgs : EventArgs
    {
    }
}
