namespace ZalreRia.SharedComponents.Utilities
{
    using System;
    using Microsoft.Win32;
    using Extensions;

    /// <summary>
    /// Follows the Windows tablet mode (HKCU\...\ImmersiveShell, TabletMode); the change event is
    /// raised when the user preferences change and the mode differs from before.
    /// </summary>
    public sealed class TabletModeListener : DisposableBase
    {
        private const string ImmersiveShellKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\ImmersiveShell";

        public TabletModeListener()
        {
            IsTabletMode = ReadTabletMode();
            SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
        }

        public event EventHandler TabletModeSettingsChanged;

        public bool IsTabletMode { get; private set; }

        protected override void Dispose(bool disposeManaged)
        {
            SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
        }

        private static bool ReadTabletMode()
        {
            return Registry.GetValue(ImmersiveShellKey, "TabletMode", 0) is int value && value == 1;
        }

        private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            var isTabletMode = ReadTabletMode();
            if (isTabletMode == IsTabletMode)
            {
                return;
            }

            IsTabletMode = isTabletMode;
            TabletModeSettingsChanged.Raise(this);
        }
    }
}
