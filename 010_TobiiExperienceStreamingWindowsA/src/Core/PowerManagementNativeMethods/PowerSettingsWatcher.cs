using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tobii.Experience.Streaming.Domain.Windows;
using static Tobii.Experience.Logging.Abstractions.LogExtensions;

namespace Tobii.Experience.Streaming.WindowsAdapter.Core.PowerManagementNativeMethods
{
    /// <summary>
    /// Follows the power settings Windows broadcasts to a message window registered for them:
    /// monitor display state, battery saver, lid switch, power source, and the sleep and display
    /// timeouts. Each change raises its event; the first broadcast of each setting comes at once
    /// after registration and sets the current values.
    /// </summary>
    public sealed class PowerSettingsWatcher : IPowerSettingsWatcher, IDisposable
    {
        private const int WmPowerBroadcast = 0x0218;
        private const int PbtPowerSettingChange = 0x8013;
        private const int DeviceNotifyWindowHandle = 0;

        private static readonly Guid ConsoleDisplayState = new Guid("6FE69556-704A-47A0-8F24-C28D936FDA47");
        private static readonly Guid PowerSavingStatus = new Guid("E00958C0-C213-4ACE-AC77-FECCED2EEEA5");
        private static readonly Guid LidSwitchStateChange = new Guid("BA3E0F4D-B817-4094-A2D1-D56379E6A0F3");
        private static readonly Guid AcDcPowerSource = new Guid("5D3E9A59-E9D5-4B00-A6BD-FF34FF516548");
        private static readonly Guid VideoPowerDownTimeout = new Guid("3C0BC021-C8A8-4E07-A973-6B14CBCB2B7E");
        private static readonly Guid StandbyTimeout = new Guid("29F6C1DB-86DA-48C5-9FDB-F2B67B1F44DA");

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct PowerBroadcastSetting
        {
            public Guid PowerSetting;
            public int DataLength;
            public int Data;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr recipient, ref Guid powerSettingGuid, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterPowerSettingNotification(IntPtr handle);

        private readonly IWinApiPowerManagementWrapper _powerManagementWrapper;
        private readonly WndProcMessagesHandler _messagesHandler;
        private readonly List<IntPtr> _registrations = new List<IntPtr>();

        public event ValueChange BatterySaverBrightnessPercentageChanged;
        public event StatusChange BatterySaverStateChanged;
        public event StatusChange LidSwitchStatusChanged;
        public event StatusChange PowerSourceChanged;
        public event MonitorDisplayStateChange MonitorDisplayStateChanged;
        public event TimeoutChange PutComputerToSleepTimeoutChanged;
        public event TimeoutChange VideoPowerDownTimeoutChanged;

        public IntPtr MsgHandle => _messagesHandler.Handle;
        public MonitorDisplayState MonitorDisplayState { get; private set; } = MonitorDisplayState.On;
        public bool IsBatterySaverOn { get; private set; }

        /// <summary>
        /// Windows does not broadcast the battery saver's brightness, so it stays unknown.
        /// </summary>
        public int? BatterySaverBrightnessPercentage => null;

        public PowerSettingsWatcher(IWinApiPowerManagementWrapper powerManagementWrapper)
        {
            _powerManagementWrapper = powerManagementWrapper;
            _messagesHandler = new WndProcMessagesHandler();
            _messagesHandler.MessageReceived += OnMessageReceived;
            foreach (var setting in new[] { ConsoleDisplayState, PowerSavingStatus, LidSwitchStateChange, AcDcPowerSource, VideoPowerDownTimeout, StandbyTimeout })
            {
                var guid = setting;
                var registration = RegisterPowerSettingNotification(_messagesHandler.Handle, ref guid, DeviceNotifyWindowHandle);
                if (registration == IntPtr.Zero)
                {
                    this.LogWarning($"Could not register for power setting {setting}");
                    continue;
                }
                _registrations.Add(registration);
            }
        }

        private void OnMessageReceived(Message message)
        {
            if (message.Msg != WmPowerBroadcast || message.WParam.ToInt32() != PbtPowerSettingChange || message.LParam == IntPtr.Zero)
            {
                return;
            }

            var setting = (PowerBroadcastSetting)Marshal.PtrToStructure(message.LParam, typeof(PowerBroadcastSetting));
            var value = setting.Data;
            if (setting.PowerSetting == ConsoleDisplayState)
            {
                MonitorDisplayState = (MonitorDisplayState)value;
                MonitorDisplayStateChanged?.Invoke(MonitorDisplayState);
            }
            else if (setting.PowerSetting == PowerSavingStatus)
            {
                IsBatterySaverOn = value != 0;
                BatterySaverStateChanged?.Invoke(IsBatterySaverOn);
            }
            else if (setting.PowerSetting == LidSwitchStateChange)
            {
                LidSwitchStatusChanged?.Invoke(value != 0);
            }
            else if (setting.PowerSetting == AcDcPowerSource)
            {
                // 0 is mains power, 1 battery, 2 a short-term source such as a UPS.
                PowerSourceChanged?.Invoke(value == 0);
            }
            else if (setting.PowerSetting == VideoPowerDownTimeout)
            {
                VideoPowerDownTimeoutChanged?.Invoke(value);
            }
            else if (setting.PowerSetting == StandbyTimeout)
            {
                PutComputerToSleepTimeoutChanged?.Invoke(value);
            }
        }

        public void Dispose()
        {
            _registrations.ForEach(r => UnregisterPowerSettingNotification(r));
            _registrations.Clear();
            _messagesHandler.MessageReceived -= OnMessageReceived;
            _messagesHandler.Dispose();
        }
    }
}
