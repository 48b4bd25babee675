namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;
    using System.ServiceModel;
    using Calibration;
    using Contracts;
    using InteractionFrameworkClient;
    using SharedComponents.Extensions;

    /// <summary>
    /// The receiver of the server's calls, handed to the <see cref="Server.ServerManager"/>. It turns
    /// setting changes, calibration, eye tracker and shutdown calls into events. The input, pause and
    /// secure-desktop calls are ignored here: a client that wants them overrides them.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SettingsCallback : IEyeAssistServiceCallback
    {
        public event EventHandler ClientShutdownRequested;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public event EventHandler CalibrationStarted;

        public event EventHandler<CalibrationCompletedEventArgs> CalibrationCompleted;

        public event EventHandler<EyeTrackerIdentityEventArgs> EyeTrackerChanged;

        public virtual void NotifySettingChanged(string name, string value)
        {
            SettingChanged.Raise(this, new SettingChangedEventArgs(name, value));
        }

        public virtual void NotifyActiveInteractionClientChanged(ActiveInteractionClientChangedEventArgs args)
        {
        }

        public virtual void NotifyMouseMoved(MouseClientEventArgs mouseArgs)
        {
        }

        public virtual void NotifyMouseClicked(MouseClientEventArgs mouseArgs)
        {
        }

        public virtual void NotifyMouseOverrideActiveChanged(MouseMovementClientEventArgs mouseArgs)
        {
        }

        public virtual void NotifyKeyboardOverrideActiveChanged(KeyboardTypingClientEventArgs keyboardArgs)
        {
        }

        public virtual void NotifyKeyboardKeyPressed(KeyboardClientEventArgs keyboardArgs)
        {
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume(bool isMouseOverride, bool isKeyboardTyping)
        {
        }

        public virtual void NotifySecureDesktopActiveChanged(SecureDesktopChangedEventArgs secureDesktopArgs)
        {
        }

        public virtual void NotifyCalibrationStarted()
        {
            CalibrationStarted.Raise(this);
        }

        public virtual void NotifyCalibrationCompleted(CalibrationCompletedEventArgs args)
        {
            CalibrationCompleted.Raise(this, args);
        }

        public virtual void NotifyEyeTrackerChanged(EyeTrackerIdentity identity)
        {
            EyeTrackerChanged.Raise(this, new EyeTrackerIdentityEventArgs(identity));
        }

        public virtual void RequestClientShutdown()
        {
            ClientShutdownRequested.Raise(this);
        }
    }

    public class EyeTrackerIdentityEventArgs : EventArgs
    {
        public EyeTrackerIdentityEventArgs(EyeTrackerIdentity identity)
        {
            Identity = identity;
        }

        public EyeTrackerIdentity Identity { get; private set; }
    }
}
