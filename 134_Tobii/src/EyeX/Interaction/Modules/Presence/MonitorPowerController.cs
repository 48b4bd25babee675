/*
 * Wraps Windows power and session actions: waking the display, locking the workstation, keeping
 * the display awake, and reading or writing monitor brightness. Waking the display is
 * fire-and-forget: delayed tasks nudge the cursor and then post a monitor-power system command to
 * the window handle of the power settings watcher. Keep-awake sets and clears a display-required
 * flag of the same kind LockWindowsFeature checks before locking. Brightness calls go through
 * WmiBrightness, and its known error codes are logged rather than thrown.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class MonitorPowerController : IMonitorPowerController
    {
        /// <summary>
        /// The Win32 system-command message and its monitor-power command, both used by the
        /// PostMessage in TurnOnMonitor.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MONITORPOWER = unchecked((int)0xF170);
        private readonly global::Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods.IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly ICursorPositionManager _cursorPositionManager;

        private readonly ILastInputProvider _lastInputProvider;
        private readonly PowerManagementNativeMethods.IDisplayRequiredFlag _displayRequiredFlag;
        private readonly User32Facade _user32;

        [DllImport("user32.dll")]
        private static extern IntPtr LockWorkStation();

        public MonitorPowerController(global::Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods.IPowerSettingsWatcher powerSettingsWatcher, ICursorPositionManager cursorPositionManager, ILastInputProvider lastInputProvider, PowerManagementNativeMethods.IDisplayRequiredFlag displayRequiredFlag, User32Facade user32)
        {
            _powerSettingsWatcher = powerSettingsWatcher;
            _cursorPositionManager = cursorPositionManager;
            _lastInputProvider = lastInputProvider;
            _displayRequiredFlag = displayRequiredFlag;
            _user32 = user32;
        }

        /// <summary>
        /// Returns at once. Two cursor nudges run in sequence about 200 ms later, moving the cursor
        /// two pixels right in total, and the power message is posted about 500 ms after the call,
        /// independent of the nudges. The caller never observes exceptions raised inside these
        /// continuations.
        /// </summary>
        public void TurnOnMonitor()
        {
            Task.Delay(200)
                .ContinueWith(_ => MoveCursorOnePixelRight())
                .ContinueWith(_ => MoveCursorOnePixelRight()); //Move the cursor twice because it doesn't stick by default
            Task.Delay(500).ContinueWith(_ =>
                {
                    this.LogDebug("Screen is going to be on");
                    // PostMessage queues the command to the watcher's window and doesn't wait for
                    // it to be handled.
                    _user32.PostMessage(_powerSettingsWatcher.MsgHandle, WM_SYSCOMMAND, new IntPtr(SC_MONITORPOWER), new IntPtr(-1));
                    this.LogDebug("PostMessage sent to turn on the monitor");
                });
        }

        /// <summary>
        /// Calls the user32 LockWorkStation function, which starts the lock and returns without
        /// waiting for the session to be locked.
        /// </summary>
        public void LockWindows()
        {
            LockWorkStation();
        }

        public void StartKeepAwake()
        {
            _displayRequiredFlag.Set();
        }

        /// <summary>
        /// Input ignoring starts before the flag is cleared, so the ignore interval already covers
        /// the moment the flag changes.
        /// </summary>
        public void StopKeepAwake()
        {
            _lastInputProvider.IgnoreInputForInterval(100);
            _displayRequiredFlag.Unset();
        }

        /// <summary>
        /// Neither known error code throws: a missing management object is logged at debug level,
        /// and an exception is logged at warning and debug level with its details.
        /// </summary>
        public void SetBrightness(string monitorInstanceId, uint delay, byte targetBrightness)
        {
            var setBrightnessResult = WmiBrightness.SetBrightness(monitorInstanceId, delay, targetBrightness);
            switch (setBrightnessResult.Error)
            {
                case WmiBrightness.Error.Success:
                    break;
                case WmiBrightness.Error.FailedManagementObjectNotFound:
                    this.LogDebug($"Failed to get management object when setting brightness for {monitorInstanceId}");
                    break;
                case WmiBrightness.Error.FailedDueToException:
                    this.LogWarning("Unable to change brightness", setBrightnessResult.Exception);
                    this.LogDebug($"Unable to change brightness with exception - {setBrightnessResult.Exception}");
                    break;
                default:
                    throw new Exception("Unhandled enum error code: " + setBrightnessResult.Exception);
            }
        }

        /// <summary>
        /// Returns 0 when the value can't be read, so a caller can't tell a failure from a real
        /// brightness of 0.
        /// </summary>
        public byte GetCurrentBrightness(string monitorInstanceId)
        {
            byte monitorBrightness = 0;
            var brightnessResult = WmiBrightness.GetCurrentBrightness(monitorInstanceId);
            switch (brightnessResult.Error)
            {
                case WmiBrightness.Error.Success:
                    monitorBrightness = brightnessResult.Result;
                    break;
                case WmiBrightness.Error.FailedManagementObjectNotFound:
                    this.LogDebug("Found no active monitors that supports brightness");
                    break;
                case WmiBrightness.Error.FailedDueToException:
                    this.LogDebug($"Failed to read brightness due to exception {brightnessResult.Exception}");
                    break;
                default:
                    throw new Exception($"Unhandled enum error code: {brightnessResult.Error}");
            }
            return monitorBrightness;
        }

        private static ManagementObject GetMonitorObjectFromInstanceId(string instanceId, SelectQuery query)
        {
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(@"root\WMI"), query))
            using (var objectCollection = searcher.Get())
            {
                foreach (ManagementObject m in objectCollection)
                {
                    foreach (var property in m.Properties)
                    {
                        if (property.Name != "InstanceName")
                        {
                            continue;
                        }

                        if (property.Value.ToString()?.Contains(instanceId) != true)
                        {
                            continue;
                        }

                        return m;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Does nothing when the position is unknown. CursorPositionRestore.No leaves the cursor at
        /// its new position.
        /// </summary>
        private void MoveCursorOnePixelRight()
        {
            var cursorPosition = _cursorPositionManager.CurrentPosition;
            if (cursorPosition != null)
            {
                _cursorPositionManager.MoveTo(new Vector2(cursorPosition.Value.X + 1, cursorPosition.Value.Y), CursorPositionRestore.No);
            }
        }
    }
}
