/*
 * Code-behind for the mapping window, driven by a MonitorMappingModel found in DataContext.
 * Cancel, next-display, previous-display and duplicate-display commands are forwarded to the
 * model. The model's ShowMessageBox and NotifyCloseWindow events are subscribed whenever
 * DataContext changes to such a model. A close request unsubscribes both handlers and then closes
 * the window, and locking the Windows session stops the mapping.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Tobii.Configuration.Common.ResourceHandling;
using Tobii.Configuration.MonitorMapping.ViewModels;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class MonitorMappingWindow
    {
        public MonitorMappingWindow()
        {
            // Styles are resolved before InitializeComponent loads the window's markup.
            ResourceDictionaryResolver.ResolveStyles();
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            // SystemEvents.SessionSwitch is static and keeps this window reachable through the
            // handler, so the Closed lambda removes it to let the window be collected.
            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            Closed += (s, e) => SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
        }
        
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Only SessionLock is acted on; unlock, logoff and every other reason fall through
            // with no effect.
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    var vm = DataContext as MonitorMappingModel;
                    vm?.StopMapping();
                    break;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var model = DataContext as MonitorMappingModel;
            if (model != null)
            {
                model.NotifyCloseWindow += ModelOnNotifyCloseWindow;
                model.ShowMessageBox += ModelOnShowMessageBox;
            }
        }

        private void OnCancel(object sender, ExecutedRoutedEventArgs e)
        {
            var model = DataContext as MonitorMappingModel;
            model?.StopMapping();
        }

        private void OnMoveToNextDisplay(object sender, ExecutedRoutedEventArgs e)
        {
            var model = DataContext as MonitorMappingModel;
            model?.MoveToNextDisplay();
        }
        
        private void OnMoveToPreviousDisplay(object sender, ExecutedRoutedEventArgs e)
        {
            var model = DataContext as MonitorMappingModel;
            model?.MoveToPreviousDisplay();
        }

        private void OnDuplicatedMonitorSelected(object sender, ExecutedRoutedEventArgs e)
        {
            var model = DataContext as MonitorMappingModel;
            // The command parameter is cast to string and passed as the target display; a
            // non-string, non-null parameter throws InvalidCastException.
            model?.MoveToDisplay((string) e.Parameter);
        }

        private void ModelOnNotifyCloseWindow(object sender, EventArgs eventArgs)
        {
            var model = DataContext as MonitorMappingModel;
            if (model != null)
            {
                // Both handlers are removed before Close, so the model stops calling into a window
                // that is closing.
                model.NotifyCloseWindow -= ModelOnNotifyCloseWindow;
                model.ShowMessageBox -= ModelOnShowMessageBox;
            }
            Close();
        }

        private void ModelOnShowMessageBox(object sender, Common.Presentation.Controls.MessageBoxEventArgs messageBoxEventArgs)
        {
            Common.Presentation.Controls.MessageBoxPresenter.ShowMessageBox(this, messageBoxEventArgs);
        }
    }
}
