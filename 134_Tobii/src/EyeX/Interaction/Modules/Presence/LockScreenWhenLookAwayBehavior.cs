/*
 * Locks the Windows workstation once presence has reported the user absent for the configured
 * time. An absent report hands LockScreen to _throttledInvoker, with LockScreenWhenLookAwayTimeS
 * converted to milliseconds as the delay. A present or null report, or OnHalt, resets the invoker.
 * The IsPresentChanged subscription exists only between OnRun and OnHalt.
 */
using System.Runtime.InteropServices;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class LockScreenWhenLookAwayBehavior : RunnableBase
    {
        private readonly IUserSettings _userSettings;
        private readonly IPresenceManager _presenceManager;
        private readonly IThrottledInvoker _throttledInvoker;

        public LockScreenWhenLookAwayBehavior(IUserSettings userSettings, IPresenceManager presenceManager, IThrottledInvoker throttledInvoker)
        {
            _userSettings = userSettings;
            _presenceManager = presenceManager;
            _throttledInvoker = throttledInvoker;
        }

        protected override void OnRun()
        {
            _presenceManager.IsPresentChanged += OnIsPresentChanged;
        }

        protected override void OnHalt()
        {
            _presenceManager.IsPresentChanged -= OnIsPresentChanged;
            _throttledInvoker.Reset();
        }

        private void LockScreen()
        {
            LockWorkStation();
        }

        private void OnIsPresentChanged(object sender, UserPresentEventArgs e)
        {
            // A null report is handled like presence: any pending lock is reset.
            if (e.IsPresent == null || e.IsPresent.Value)
            {
                _throttledInvoker.Reset();
                return;
            }
            if (!e.IsPresent.Value)
            {
                // Seconds become whole milliseconds through the int cast; for example, 1.5 s gives
                // 1500 and 30 s gives 30000.
                _throttledInvoker.Trigger(LockScreen, delayMS: (int)(_userSettings.Presence.LockScreenWhenLookAwayTimeS * 1000));
            }
        }

        /// <summary>
        /// Win32 LockWorkStation from user32; LockScreen ignores its bool result.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LockWorkStation")]
        public static extern bool LockWorkStation();
    }
}
