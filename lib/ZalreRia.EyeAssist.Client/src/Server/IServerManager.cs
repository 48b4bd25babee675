namespace ZalreRia.EyeAssist.Client.Server
{
    using System;
    using Calibration;
    using Contracts;
    using Settings;

    /// <summary>
    /// A client's connection to the EyeAssist server. While disconnected, queries give their fallback
    /// (null, false) and commands are dropped.
    /// </summary>
    public interface IServerManager : IDisposable
    {
        event EventHandler<CommunicationStateChangedEventArgs> CommunicationStateChanged;

        event EventHandler<SettingChangedEventArgs> SettingChanged;

        event EventHandler CalibrationStarted;

        event EventHandler<CalibrationCompletedEventArgs> CalibrationCompleted;

        event EventHandler<EyeTrackerIdentityEventArgs> EyeTrackerChanged;

        bool IsConnected { get; }

        string GetSetting(string name);

        void SetSetting(string name, string value);

        /// <summary>
        /// Makes this client the one that handles interaction.
        /// </summary>
        void ClaimActiveClientStatus();

        void DisclaimActiveClientStatus();

        bool GetIsKeyboardOpen();

        void HideKeyboard();

        void StartCalibration(CalibrationType calibrationType);

        /// <summary>
        /// The connected eye tracker; null while disconnected.
        /// </summary>
        EyeTrackerIdentity GetEyeTrackerIdentity();
    }
}
