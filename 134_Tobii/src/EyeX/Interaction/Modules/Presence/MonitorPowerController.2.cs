/*
 * Controls the monitor and the session through Win32 and WMI. It wakes the monitor by nudging the
 * cursor and posting a power-on system command, and locks the workstation through user32.
 * Keep-awake is toggled through the display-required flag. Brightness is read and written through
 * WmiBrightness, whose error codes become log entries, with an exception only for unknown codes.
 */
using System;
using System.Management;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class MonitorPowerController : IMonitorPowerController
    {
        [DllImport("user32.dll", EntryPoint = "LockWorkStation")]
        private static extern IntPtr LockWorkStation();

        private const int WM_SYSCOMMAND = 0x112;
        /// <summary>
        /// Sent as the wParam of WM_SYSCOMMAND; an lParam of -1 asks Windows to power the monitor
        /// on.
        /// </summary>
        private const int SC_MONITORPOWER = 0x0000F170;

        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly ILastInputProvider _lastInputProvider;
        private readonly IDisplayRequiredFlag _displayRequiredFlag;
        private readonly User32Facade _user32;

        public MonitorPowerController(IPowerSettingsWatcher powerSettingsWatcher, ICursorPositionManager cursorPositionManager, ILastInputProvider lastInputProvider, IDisplayRequiredFlag displayRequiredFlag, User32Facade user32)
        {
            _powerSettingsWatcher = powerSettingsWatcher;
            _cursorPositionManager = cursorPositionManager;
            _lastInputProvider = lastInputProvider;
            _displayRequiredFlag = displayRequiredFlag;
            _user32 = user32;
        }

        /// <summary>
        /// Returns at once. At about 200 ms two one-pixel moves run back to back, so a cursor at
        /// x=100 ends at 102 and is not restored. At about 500 ms the command is posted to the
        /// power settings watcher's window. All of it runs on thread-pool continuations.
        /// </summary>
        public void TurnOnMonitor()
        {
            Task.Delay(200).ContinueWith(t => MoveCursorOnePixelRight()).ContinueWith(t => MoveCursorOnePixelRight());
            Task.Delay(500).ContinueWith(t =>
            {
                this.LogDebug($"Screen is going to be on");
                _user32.PostMessage(_powerSettingsWatcher.MsgHandle, WM_SYSCOMMAND, new IntPtr(SC_MONITORPOWER),
                    new IntPtr(-1));
                this.LogDebug($"PostMessage sent to turn on the monitor");
            });
        }

        public void LockWindows()
        {
            // The native return value is discarded.
            LockWorkStation();
        }

        public void StartKeepAwake()
        {
            _displayRequiredFlag.Set();
        }

        public void StopKeepAwake()
        {
            // Input is marked to be ignored for an interval of 100, in the provider's units,
            // before the flag is cleared.
            _lastInputProvider.IgnoreInputForInterval(100);
            _displayRequiredFlag.Unset();
        }

        /// <summary>
        /// Missing monitors and exceptions are only logged, so callers get no signal that the
        /// change failed.
        /// </summary>
        public void SetBrightness(string monitorInstanceId, uint delay, byte targetBrightness)
        {
            var wmiResult = WmiBrightness.SetBrightness(monitorInstanceId, delay, targetBrightness);
            switch (wmiResult.Error)
            {
                case WmiBrightness.Error.Success:
                    break;
                case WmiBrightness.Error.FailedManagementObjectNotFound:
                    this.LogDebug($"Failed to get management object when setting brightness for {monitorInstanceId}");
                    break;
                case WmiBrightness.Error.FailedDueToException:
                    this.LogWarning($"Unable to change brightness", wmiResult.Exception);
                    this.LogDebug($"Unable to change brightness with exception - {wmiResult.Exception}");
                    break;
                default:
                    throw new Exception("Unhandled enum error code: " + wmiResult.Exception);
            }
        }
        
        /// <summary>
        /// Returns 0 on any failure, which cannot be told apart from a real reading of 0.
        /// </summary>
        public byte GetCurrentBrightness(string monitorInstanceId)
        {
            byte result = 0;
            var wmiResult = WmiBrightness.GetCurrentBrightness(monitorInstanceId);
            switch (wmiResult.Error)
            {
                case WmiBrightness.Error.Success:
                    result = wmiResult.Result;
                    break;
                case WmiBrightness.Error.FailedManagementObjectNotFound:
                    this.LogDebug($"Found no active monitors that supports brightness");
                    break;
                case WmiBrightness.Error.FailedDueToException:
                    this.LogDebug($"Failed to read brightness due to exception {wmiResult.Exception}");
                    break;
                default:
                    throw new Exception($"Unhandled enum error code: {wmiResult.Error}");
            }
            return result;
        }
        
        /// <summary>
        /// Queries root\WMI and returns the first object whose InstanceName contains instanceId as
        /// a substring, or null when none matches.
        /// </summary>
        private static ManagementObject GetMonitorObjectFromInstanceId(string instanceId, SelectQuery query)
        {
            var scope = new ManagementScope(@"root\WMI");
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                using (var result = searcher.Get())
                {
                    foreach (ManagementObject monitorObject in result)
                    {
                        foreach (PropertyData propertyData in monitorObject.Properties)
                        {
                            if (propertyData.Name == "InstanceName")
                            {
                                if (propertyData.Value.ToString()?.Contains(instanceId) == true)
                                {
                                    return monitorObject;
                                }
                            }
                        }
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Does nothing when the cursor position is unknown.
        /// </summary>
        private void MoveCursorOnePixelRight()
        {
            var location = _cursorPositionManager.CurrentPosition;
            if (location != null)
            {
                _cursorPositionManager.MoveTo(new Vector2(location.Value.X + 1, location.Value.Y), CursorPositionRestore.NoRestore);
            }
        }
    }
}
