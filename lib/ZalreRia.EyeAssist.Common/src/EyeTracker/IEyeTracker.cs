namespace ZalreRia.EyeAssist.Common.EyeTracker
{
    using System;
    using Client.EyeTracker;

    /// <summary>
    /// The eye tracker the EyeAssist programs use.
    /// </summary>
    public interface IEyeTracker : IDisposable
    {
        event EventHandler<IsConnectedChangedEventArgs> IsConnectedChanged;

        bool IsConnected { get; }

        string SerialNumber { get; }

        string Model { get; }

        string PlatformType { get; }

        string FirmwareVersion { get; }
    }
}
