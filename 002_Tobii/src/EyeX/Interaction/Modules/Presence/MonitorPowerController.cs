/*
 * Carries out Windows power actions for the presence features: locking the workstation, waking the
 * monitor and setting or clearing the display-required flag. Waking combines a nudged cursor with
 * a delayed monitor-power system command posted to the power settings watcher's message window;
 * both run on background delays and the method returns at once. Keep-awake only forwards to the
 * display-required flag, after briefly ignoring input when stopping.
 */
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class MonitorPowerController : IMonitorPowerController
    {
        /// <summary>
        /// Win32 message and command values for a system-command monitor-power request.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MONITORPOWER = 0xF170;

        private readonly IPowerSettingsWatcher _powerSettingsWatcher;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly ILastInputProvider _lastInputProvider;
        private readonly IDisplayRequiredFlag _displayRequiredFlag;
        private readonly User32Facade _user32;

        public MonitorPowerController(
            IPowerSettingsWatcher powerSettingsWatcher,
            ICursorPositionManager cursorPositionManager,
            ILastInputProvider lastInputProvider,
            IDisplayRequiredFlag displayRequiredFlag,
            User32Facade user32)
        {
            _powerSettingsWatcher = powerSettingsWatcher;
            _cursorPositionManager = cursorPositionManager;
            _lastInputProvider = lastInputProvider;
            _displayRequiredFlag = displayRequiredFlag;
            _user32 = user32;
        }

        /// <summary>
        /// Win32 call that locks the workstation; its return value is not used.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LockWorkStation")]
        private static extern System.IntPtr LockWorkStation();

        /// <summary>
        /// Returns at once: both steps are fire-and-forget tasks. About 200 ms later the cursor
        /// moves right twice, for example from (100, 50) to (102, 50); at about 500 ms the power-on
        /// message is posted.
        /// </summary>
        public void TurnOnMonitor()
        {
            // hack is necessary because turning screen on programmatically doesn't work on disconnected devices
             Task
                .Delay(200)
                .ContinueWith(_ => MoveCursorOnePixelRight())
                // ReSharper disable once MethodSupportsCancellation
                .ContinueWith(_ => MoveCursorOnePixelRight());

            // Post with some delay because otherwise screen might turn off after turning it on!
            Task.Delay(500).ContinueWith(_ =>
            {
                this.LogDebug("Screen is going to be on");

                // An lParam of -1 with SC_MONITORPOWER asks Windows to turn the monitor on.
                _user32.PostMessage(_powerSettingsWatcher.MsgHandle, WM_SYSCOMMAND, new System.IntPtr(SC_MONITORPOWER), new System.IntPtr(-1));

                this.LogDebug("PostMessage sent to turn on the monitor");
            });
        }

        public void LockWindows()
        {
            LockWorkStation();
        }

        public void StartKeepAwake()
        {
            _displayRequiredFlag.Set();
        }

        /// <summary>
        /// Input is ignored for an interval of 100 before the display-required flag is cleared, in
        /// that order.
        /// </summary>
        public void StopKeepAwake()
        {
            _lastInputProvider.IgnoreInputForInterval(100);
            _displayRequiredFlag.Unset();
        }

        private static ManagementObject GetMonitorObjectFromInstanceId(string instanceId, SelectQuery query)
        {
            using (var moSearcher = new ManagementObjectSearcher(new ManagementScope(@"root\WMI"), query))
            using (var m = moSearcher.Get())
            {
                foreach (var o in m)
                {
                    var mo = (ManagementObject)o;

                    foreach (var x in mo.Properties)
                    {
                        if (x.Name != "InstanceName") continue;

                        if (x.Value.ToString()?.Contains(instanceId) == true)
                        {
                            return mo;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Does nothing when the cursor position is unknown; otherwise moves it by one unit on X
        /// and keeps Y.
        /// </summary>
        private void MoveCursorOnePixelRight()
        {
            var currentPosition = _cursorPositionManager.CurrentPosition;
            if (currentPosition.HasValue)
            {
                _cursorPositionManager.MoveTo(new Tech.NETCommon.Mathematics.Vector2(currentPosition.Value.X + 1, currentPosition.Value.Y));
            }
        }
    }
}
