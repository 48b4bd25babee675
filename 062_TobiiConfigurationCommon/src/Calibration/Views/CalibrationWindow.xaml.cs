/*
 * Hosts calibration in a window that closes itself when its CalibrationViewModel raises
 * CloseWindow. The CloseWindow handler follows DataContext changes, moving from the old view model
 * to the new one. While the window is Topmost, locking the Windows session cancels the calibration
 * and closes the window.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using Tobii.Configuration.Common.Calibration.ViewModels;
using Tobii.Configuration.Common.ResourceHandling;

namespace Tobii.Configuration.Common.Calibration.Views
{
    public partial class CalibrationWindow
    {
        public CalibrationWindow()
        {
            ResourceDictionaryResolver.ResolveStyles();
            InitializeComponent();
            DataContextChanged += (sender, args) =>
            {
                // Unsubscribing from the old context before subscribing to the new one means only
                // the current view model can close the window.
                if (args.OldValue != null)
                {
                    ((CalibrationViewModel) args.OldValue).CloseWindow -= OnCloseWindow;
                }
                if (args.NewValue != null)
                {
                    ((CalibrationViewModel)args.NewValue).CloseWindow += OnCloseWindow;
                }
            };
            // The handler is attached to a static event and is detached when the window closes.
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            Closed += (sender, args) => SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    // Session locks are ignored unless the window is Topmost. Other switch reasons
                    // do nothing.
                    if (!Topmost) return;
                    (DataContext as CalibrationViewModel)?.Cancel();
                    Close();
                    break;
            }
        }

        private void OnCloseWindow(object sender, EventArgs args)
        {
            if (DataContext is CalibrationViewModel calibrationViewModel)
            {
                // Detaches before closing so the view model no longer holds a reference to this
                // window.
                calibrationViewModel.CloseWindow -= OnCloseWindow;
            }
            Close();
        }
    }
}
