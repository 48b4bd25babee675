/*
 * Connects a MonitorMappingViewModel taken from DataContext to the UI. On Loaded it subscribes to
 * the model's ShowMessageBox event and starts the model, and on Unloaded it unsubscribes, so
 * message requests go through MessageBoxPresenter only while the view is in the tree. A retry
 * handler forwards to the model. A hyperlink handler opens the link target and then closes the
 * hosting window. If DataContext is not that view model type, every handler does nothing.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Navigation;
using Tobii.Configuration.Common.Presentation;
using Tobii.Configuration.Common.Presentation.Controls;
using Tobii.Configuration.MonitorMapping.ViewModels;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class MonitorMappingView : UserControl
    {
        public MonitorMappingView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// UI automation sees this view through a CalibrationViewAutomationPeer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CalibrationViewAutomationPeer(this);
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var model = DataContext as MonitorMappingViewModel;
            if (model != null)
            {
                model.ShowMessageBox -= ModelOnShowMessageBox;
            }
        }

        private void ModelOnShowMessageBox(object sender, MessageBoxEventArgs messageBoxEventArgs)
        {
            MessageBoxPresenter.ShowMessageBox(this, messageBoxEventArgs);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var model = DataContext as MonitorMappingViewModel;
            if (model != null)
            {
                model.ShowMessageBox += ModelOnShowMessageBox;
                // Start is called after the subscription, so a message box requested while
                // starting already has a handler.
                model.Start();
            }
        }

        private void OnRetry(object sender, RoutedEventArgs e)
        {
            var model = DataContext as MonitorMappingViewModel;
            model?.Retry();
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The window closes only if Process.Start returns without throwing; any exception
                // is swallowed and the window stays open.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
                var parentWindow = Window.GetWindow(this);
                parentWindow?.Close();
            }
            catch
            {
            }
        }
    }
}
