using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Tobii.GazeSelection.Common.Settings;
using Tobii.GazeSelection.EyeAssistInteraction.LowLevelHooks;
using Xunit;
using ZalreRia.EyeAssist.Client.Calibration;
using ZalreRia.EyeAssist.Client.Contracts;
using ZalreRia.EyeAssist.Client.Server;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.SharedComponents.Utilities;

namespace Tobii.GazeSelection.EyeAssistInteraction.Tests
{
    /// <summary>
    /// The EyeAssist interaction without its client class, which Mono cannot load (its region
    /// interaction access point has a WPF window property).
    /// </summary>
    public class EyeAssistInteractionTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly string _gazeSelectionSettingsFile = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_gazeSelectionSettingsFile);
        }

        [Fact]
        public void A_key_the_service_reports_reaches_the_handler_registered_for_that_key_and_message_while_notifications_are_on()
        {
            var callback = new EyeAssistServiceCallback();
            var hooks = new EyeAssistHooksWrapper(callback);
            var received = new BlockingCollection<LowLevelKeyboardEventArgs>();
            hooks.RegisterKeyEventHandler(Key.F10, KeyMessage.KeyUp, (sender, args) => received.Add(args));

            callback.NotifyKeyboardKeyPressed(new KeyboardClientEventArgs(Key.F10, KeyboardEvent.KeyDown, false));
            callback.NotifyKeyboardKeyPressed(new KeyboardClientEventArgs(Key.F9, KeyboardEvent.KeyUp, false));
            callback.NotifyKeyboardKeyPressed(new KeyboardClientEventArgs(Key.F10, KeyboardEvent.KeyUp, true));

            LowLevelKeyboardEventArgs keyUp;
            Assert.True(received.TryTake(out keyUp, Wait));
            Assert.Equal(Key.F10, keyUp.Key);
            Assert.Equal(KeyMessage.KeyUp, keyUp.KeyMessage);
            Assert.True(keyUp.Injected);

            hooks.EnableHookNotifications(false);
            callback.NotifyKeyboardKeyPressed(new KeyboardClientEventArgs(Key.F10, KeyboardEvent.KeyUp, false));
            Assert.False(received.TryTake(out keyUp, TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void EyeAssist_settings_are_copied_into_the_gaze_selection_settings_and_follow_their_changes()
        {
            var eyeAssist = new SettingsServer();
            eyeAssist.SetSetting("GlobalActivationMethod", "SwitchClick");
            eyeAssist.SetSetting("GlobalKeyboardDwellTime", "1100");
            eyeAssist.SetSetting("WindowsControlTaskbarSize", "Medium");
            eyeAssist.SetSetting("WindowsControlKeyboardSize", "30");
            SettingsStorageHandler.SettingsFilePath = _gazeSelectionSettingsFile;
            var store = SettingsStore.Instance;

            new EyeAssistToGazeSelectionSettingsMapping(new SettingsProvider(eyeAssist), store).InitializeSettingsMapping();

            Assert.Equal(ActivationMethod.Switch, store.GetValueOrDefault(GazeSelectionSettings.ActivationMethod));
            Assert.Equal(1100, store.GetValueOrDefault(GazeSelectionSettings.KeyboardFirstActivationTimeout));
            Assert.Equal(1200, store.GetValueOrDefault(GazeSelectionSettings.KeyboardSecondActivationTimeout));
            Assert.Equal(112, store.GetValueOrDefault(GazeSelectionSettings.TaskbarWidth));
            Assert.Equal(KeyboardSize.Large, store.GetValueOrDefault(GazeSelectionSettings.KeyboardSize));
            Assert.Contains("Switch", File.ReadAllText(_gazeSelectionSettingsFile));

            eyeAssist.SetSetting("GlobalKeyboardDwellTime", "2200");

            Assert.Equal(2200, store.GetValueOrDefault(GazeSelectionSettings.KeyboardFirstActivationTimeout));
            Assert.Equal(2200, store.GetValueOrDefault(GazeSelectionSettings.KeyboardSecondActivationTimeout));
        }

        /// <summary>
        /// The EyeAssist server's settings, told to its one client at once.
        /// </summary>
        private sealed class SettingsServer : IServerManager
        {
            private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

            public event EventHandler<CommunicationStateChangedEventArgs> CommunicationStateChanged;

            public event EventHandler<SettingChangedEventArgs> SettingChanged;

            public event EventHandler CalibrationStarted;

            public event EventHandler<CalibrationCompletedEventArgs> CalibrationCompleted;

            public event EventHandler<EyeTrackerIdentityEventArgs> EyeTrackerChanged;

            public bool IsConnected
            {
                get { return true; }
            }

            public string GetSetting(string name)
            {
                string value;
                return _settings.TryGetValue(name, out value) ? value : null;
            }

            public void SetSetting(string name, string value)
            {
                _settings[name] = value;
                SettingChanged?.Invoke(this, new SettingChangedEventArgs(name, value));
            }

            public void ClaimActiveClientStatus()
            {
            }

            public void DisclaimActiveClientStatus()
            {
            }

            public bool GetIsKeyboardOpen()
            {
                return false;
            }

            public void HideKeyboard()
            {
            }

            public void StartCalibration(CalibrationType calibrationType)
            {
            }

            public EyeTrackerIdentity GetEyeTrackerIdentity()
            {
                return null;
            }

            public void Dispose()
            {
            }
        }
    }
}
