/*
 * Declares callback shapes for timeout, on/off and fractional power-setting changes, plus a
 * watcher contract that exposes a native handle, raises one event per watched setting, and starts
 * or stops Windows notifications through paired subscribe and unsubscribe calls.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.PowerManagement
{
    public delegate void TimeoutChange(int timeout);
    public delegate void StatusChange(bool status);
    public delegate void ValueChange(double value);
    public interface IPowerSettingsWatcher
    {
        IntPtr MsgHandle { get; }
        event ValueChange BatterySaverBrightnessPercentageChagned;

        event StatusChange BatterySaverStateChanged;

        event StatusChange LidSwitchStatusChanged;

        event StatusChange MonitorPowerChanged;

        event TimeoutChange PutComputerToSleepTimeoutChanged;

        event TimeoutChange VideoPowerDownTimeoutChanged;

        void SubscribeToWindowsPowerSettings();
        void UnsubscribeToWindowsPowerSettings();
    }
}
