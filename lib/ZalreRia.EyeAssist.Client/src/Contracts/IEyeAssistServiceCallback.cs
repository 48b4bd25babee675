namespace ZalreRia.EyeAssist.Client.Contracts
{
    using System;
    using System.ServiceModel;
    using Calibration;
    using InteractionFrameworkClient;
    using Settings;

    /// <summary>
    /// What the EyeAssist server tells its clients. All calls are one-way: the server never waits on a
    /// client. The events are how the client side hears the calls that the client layer itself handles.
    /// </summary>
    public interface IEyeAssistServiceCallback
    {
        /// <summary>
        /// The server asks the client program to exit.
        /// </summary>
        event EventHandler ClientShutdownRequested;

        event EventHandler<SettingChangedEventArgs> SettingChanged;

        event EventHandler CalibrationStarted;

        event EventHandler<CalibrationCompletedEventArgs> CalibrationCompleted;

        event EventHandler<EyeTrackerIdentityEventArgs> EyeTrackerChanged;

        [OperationContract(IsOneWay = true)]
        void NotifySettingChanged(string name, string value);

        [OperationContract(IsOneWay = true)]
        void NotifyActiveInteractionClientChanged(ActiveInteractionClientChangedEventArgs args);

        [OperationContract(IsOneWay = true)]
        void NotifyMouseMoved(MouseClientEventArgs mouseArgs);

        [OperationContract(IsOneWay = true)]
        void NotifyMouseClicked(MouseClientEventArgs mouseArgs);

        [OperationContract(IsOneWay = true)]
        void NotifyMouseOverrideActiveChanged(MouseMovementClientEventArgs mouseArgs);

        [OperationContract(IsOneWay = true)]
        void NotifyKeyboardOverrideActiveChanged(KeyboardTypingClientEventArgs keyboardArgs);

        [OperationContract(IsOneWay = true)]
        void NotifyKeyboardKeyPressed(KeyboardClientEventArgs keyboardArgs);

        [OperationContract(IsOneWay = true)]
        void Pause();

        [OperationContract(IsOneWay = true)]
        void Resume(bool isMouseOverride, bool isKeyboardTyping);

        [OperationContract(IsOneWay = true)]
        void NotifySecureDesktopActiveChanged(SecureDesktopChangedEventArgs secureDesktopArgs);

        [OperationContract(IsOneWay = true)]
        void NotifyCalibrationStarted();

        [OperationContract(IsOneWay = true)]
        void NotifyCalibrationCompleted(CalibrationCompletedEventArgs args);

        [OperationContract(IsOneWay = true)]
        void NotifyEyeTrackerChanged(EyeTrackerIdentity identity);

        [OperationContract(IsOneWay = true)]
        void RequestClientShutdown();
    }
}
