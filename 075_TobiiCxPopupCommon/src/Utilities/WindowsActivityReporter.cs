using System.Runtime.InteropServices;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Keeps Windows from going to sleep while work such as a download runs.
    /// </summary>
    public class WindowsActivityReporter
    {
        private const uint EsContinuous = 0x80000000;
        private const uint EsSystemRequired = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint flags);

        /// <summary>
        /// With active true, the system must stay awake; with false, it may sleep again.
        /// </summary>
        public void ReportActivity(bool active)
        {
            SetThreadExecutionState(active ? EsContinuous | EsSystemRequired : EsContinuous);
        }
    }
}
