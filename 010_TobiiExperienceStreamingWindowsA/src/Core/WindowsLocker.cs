/*
 * Carries out the domain's lock request by forwarding it to User32Facade.LockWorkStation, without
 * returning or checking a result.
 */
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Experience.Streaming.WindowsAdapter.Core
{
    public sealed class WindowsLocker : ILockWindows
    {
        private readonly User32Facade _user32;

        public WindowsLocker(User32Facade user32)
        {
            _user32 = user32;
        }

        public void LockWindows()
        {
            _user32.LockWorkStation();
        }
    }
}
