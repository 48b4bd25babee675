namespace ZalreRia.SharedComponents.IO.Keyboard
{
    using System.Windows.Input;

    /// <summary>
    /// On Windows 7 the app switcher opened with ALT+TAB inverts its selection unless the states of
    /// ALT and CTRL have been set at least once from .NET; this sets them once by pressing and
    /// releasing both.
    /// </summary>
    public static class Windows7AltTabInversionBugFix
    {
        private static readonly object SyncRoot = new object();
        private static bool _isPerformed;

        public static void PerformWindows7AltTabInversionBugFix()
        {
            lock (SyncRoot)
            {
                if (_isPerformed)
                {
                    return;
                }

                var keyboard = new Keyboard();
                keyboard.PressKey(Key.LeftAlt);
                keyboard.PressKey(Key.LeftCtrl);
                keyboard.ReleaseKey(Key.LeftCtrl);
                keyboard.ReleaseKey(Key.LeftAlt);
                _isPerformed = true;
            }
        }
    }
}
