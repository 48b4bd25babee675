/*
 * Exposes power-related system state as change events plus current-value properties: battery saver
 * state and brightness, lid switch, power source, monitor display state, and sleep and video
 * power-down timeouts. Subscribers receive each change through the small one-value delegates
 * declared at the end.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Windows
{
    public interface IPowerSettingsWatcher
    {
        event ValueChange BatterySaverBrightnessPercentageChanged;
        event StatusChange BatterySaverStateChanged;
        event StatusChange LidSwitchStatusChanged;
        /// <summary>
        /// True when the computer moved to mains power, false when it moved to battery.
        /// </summary>
        event StatusChange PowerSourceChanged;

        event MonitorDisplayStateChange MonitorDisplayStateChanged;
        event TimeoutChange PutComputerToSleepTimeoutChanged;
        event TimeoutChange VideoPowerDownTimeoutChanged;
        IntPtr MsgHandle { get;  }
        MonitorDisplayState MonitorDisplayState { get; }
        bool IsBatterySaverOn { get;  }
        /// <summary>
        /// Nullable, so callers must handle the case where no value is present.
        /// </summary>
        int? BatterySaverBrightnessPercentage { get; }
    }

    public enum MonitorDisplayState
    {
        Off,
        On,
        /// <summary>
        /// Dimmed is fixed at 2, while Off and On take 0 and 1 implicitly.
        /// </summary>
        Dimmed = 2
    }

    public delegate void MonitorDisplayStateChange(MonitorDisplayState monitorDisplayState);

    public delegate void ValueChange(double value);

    public delegate void StatusChange(bool status);

    public delegate void TimeoutChange(int timeout);
}
