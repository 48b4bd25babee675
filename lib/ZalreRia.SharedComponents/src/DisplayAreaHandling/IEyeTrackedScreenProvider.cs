namespace ZalreRia.SharedComponents.DisplayAreaHandling
{
    using System;

    /// <summary>
    /// Tells which screen the eye tracker is mounted on, and when that changes.
    /// </summary>
    public interface IEyeTrackedScreenProvider : IDisposable
    {
        event EventHandler<ScreenChangedEventArgs> EyeTrackedScreenChanged;

        IScreen EyeTrackedScreen { get; }
    }
}
