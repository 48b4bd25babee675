namespace Tobii.GazeSelection.Taskbar
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Tobii.GazeSelection.Common.DisplayAreaHandling;
    using Tobii.GazeSelection.Common.EyeTracking;
    using Tobii.GazeSelection.Common.Feedback;
    using Tobii.GazeSelection.Common.Settings;
    using Tobii.GazeSelection.Core;
    using Tobii.GazeSelection.StateMachine;
    using Tobii.GazeSelection.Taskbar.Model;
    using Tobii.GazeSelection.Taskbar.ViewModels;
    using Tobii.GazeSelection.Taskbar.Views;
    using Tobii.GazeSelection.Taskbar.Views.BarWindows;
    using ZalreRia.SharedComponents.IO.Keyboard;
    using ZalreRia.SharedComponents.Localization;

    /// <summary>
    /// Puts up the taskbar with its feature, docked on the display area at the side and width the
    /// settings give, and the windows of the workflows (gaze keyboard, shortcuts), which follow
    /// what the workflows show. The taskbar keeps out of the way of the display setup tool, and
    /// when the gaze has gone (starvation) it hides if auto-hide is on for the activation method.
    /// </summary>
    public static class TaskbarLauncher
    {
        public static IDockWindowHandler LaunchTaskbar(ITaskbarModel model, ICoordinateProvider coordinateProvider, IGazeDataProvider gazeDataProvider,
                                                       IEyeTrackingDeviceStatusProvider deviceStatusProvider, IDisplayAreaProvider displayAreaProvider,
                                                       ILocalizedResources localizedResources, IDockWindowFeature dockWindowFeature, ITrigger coordinateStarvationTrigger,
                                                       ISettingsStore settingsStore, IDisplaySetupStateProvider displaySetupStateProvider,
                                                       IActivationFeedbackProvider activationFeedbackProvider)
        {
            var window = new DockedTaskbarWindow(model, coordinateProvider, gazeDataProvider, deviceStatusProvider, localizedResources, settingsStore, activationFeedbackProvider)
            {
                DockSide = settingsStore.GetValueOrDefault(GazeSelectionSettings.TaskbarDockSide),
                DisplayArea = displayAreaProvider.PixelBounds
            };
            dockWindowFeature.AddFeatureToWindow(window);

            settingsStore.RegisterSettingsChangedListener(GazeSelectionSettings.TaskbarDockSide, (sender, args) => window.Dispatcher.BeginInvoke(new Action(() => window.DockSide = args.NewValue)));
            displayAreaProvider.DisplayAreaChanged += (sender, args) => window.Dispatcher.BeginInvoke(new Action(() => window.DisplayArea = args.PixelBounds));

            var wasVisibleBeforeDisplaySetup = false;
            if (displaySetupStateProvider != null)
            {
                displaySetupStateProvider.DisplaySetupStateChanged += (sender, args) => window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (args.IsDisplaySetupInProgress)
                    {
                        wasVisibleBeforeDisplaySetup = window.IsVisible;
                        window.HideDockWindow(hideAndDisableTasks: true, showOnHoverIfAllowed: false);
                    }
                    else if (wasVisibleBeforeDisplaySetup)
                    {
                        window.ShowDockWindow();
                    }
                }));
            }

            coordinateStarvationTrigger.Triggered += (sender, args) => window.Dispatcher.BeginInvoke(new Action(() =>
            {
                var autoHide = settingsStore.GetValueOrDefault(GazeSelectionSettings.ActivationMethod) == ActivationMethod.Switch
                    ? settingsStore.GetValueOrDefault(GazeSelectionSettings.SwitchAutoHideTaskbar)
                    : settingsStore.GetValueOrDefault(GazeSelectionSettings.GazeAutoHideTaskbar);
                if (autoHide && window.IsVisible)
                {
                    window.HideDockWindow(hideAndDisableTasks: false);
                }
            }));

            return new DockWindowHandler(window, model, settingsStore);
        }

        private sealed class DockWindowHandler : IDockWindowHandler
        {
            private readonly DockedTaskbarWindow _window;
            private readonly KeyboardWindow _keyboardWindow;
            private readonly ShortcutsWindow _shortcutsWindow;

            public DockWindowHandler(DockedTaskbarWindow window, ITaskbarModel model, ISettingsStore settingsStore)
            {
                _window = window;
                _keyboardWindow = new KeyboardWindow(
                    () =>
                    {
                        model.SetCurrentTask(WorkflowNameDefinitions.CloseGazeKeyboardWorkflowName);
                        model.RunCurrentTask();
                    },
                    settingsStore.GetValueOrDefault(GazeSelectionSettings.KeyboardFirstActivationTimeout));
                _shortcutsWindow = new ShortcutsWindow(new ShortcutsViewModel(new Keyboard()));
                WorkflowPresentation.Instance.Changed += (sender, args) => _window.Dispatcher.BeginInvoke(new Action(UpdateWorkflowWindows));
            }

            public DockedWindow Window
            {
                get { return _window; }
            }

            public IEnumerable<Window> Windows()
            {
                return new Window[] { _window, _window.ShowWindow }.Where(window => window != null);
            }

            public void ToggleVisibility()
            {
                if (_window.IsVisible)
                {
                    _window.HideDockWindow(hideAndDisableTasks: false);
                }
                else
                {
                    _window.ShowDockWindow();
                }
            }

            public void Close()
            {
                foreach (var window in Windows().Concat(new Window[] { _keyboardWindow, _shortcutsWindow }))
                {
                    window.Close();
                }
            }

            private void UpdateWorkflowWindows()
            {
                var presentation = WorkflowPresentation.Instance;
                if (presentation.IsKeyboardOpen)
                {
                    var bounds = presentation.KeyboardBounds;
                    var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(_window);
                    _keyboardWindow.Left = bounds.Left / dpi.DpiScaleX;
                    _keyboardWindow.Top = bounds.Top / dpi.DpiScaleY;
                    _keyboardWindow.Width = bounds.Width / dpi.DpiScaleX;
                    _keyboardWindow.Height = bounds.Height / dpi.DpiScaleY;
                    _keyboardWindow.Show();
                }
                else
                {
                    _keyboardWindow.Hide();
                }

                if (presentation.IsShortcutsOpen)
                {
                    _shortcutsWindow.Show();
                }
                else
                {
                    _shortcutsWindow.Hide();
                }
            }
        }
    }
}
