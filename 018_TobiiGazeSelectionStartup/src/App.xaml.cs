/*
 * Builds and runs the WPF application that shows a gaze-driven taskbar, keyboard and shortcuts,
 * with a controller window for one engine context. OnStartup chooses a gaze source from the launch
 * context and creates the engine client and its providers. It then builds the kernel, taskbar,
 * controller, keyboard-typing watcher, workflows, hotkeys, lock monitor and statistics in a fixed
 * order, because each step reads fields set by the steps before it. Sleep and Wakeup pause and
 * resume the hooks, coordinate provider, task selection and windows, and remember whether the
 * taskbar was hidden so that state comes back. Shutdown saves settings and calls Dispose, which
 * unsubscribes handlers and releases every created component; crash paths unblock interaction and
 * relaunch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Tobii.GazeSelection.Common;
using Tobii.GazeSelection.Common.Application;
using Tobii.GazeSelection.Common.DisplayAreaHandling;
using Tobii.GazeSelection.Common.DisplayAreaHandling.EyeTrackedScreen;
using Tobii.GazeSelection.Common.EyeTracking;
using Tobii.GazeSelection.Common.Feedback;
using Tobii.GazeSelection.Common.InputArgument;
using Tobii.GazeSelection.Common.LowLevelHooks;
using Tobii.GazeSelection.Common.Mouse;
using Tobii.GazeSelection.Common.Settings;
using Tobii.GazeSelection.Common.SecureDesktop;
using Tobii.GazeSelection.Common.Triggers;
using Tobii.GazeSelection.Common.Win8;
using Tobii.GazeSelection.Core;
using Tobii.GazeSelection.EyeAssistInteraction;
using Tobii.GazeSelection.FrameworkAbstraction;
using Tobii.GazeSelection.InputMethods;
using Tobii.GazeSelection.Startup.Controller;
using Tobii.GazeSelection.Startup.Model;
using Tobii.GazeSelection.Taskbar;
using Tobii.GazeSelection.Taskbar.Model;
using Tobii.GazeSelection.Taskbar.ViewModels;
using Tobii.GazeSelection.Taskbar.Views;
using Tobii.GazeSelection.Taskbar.Views.BarWindows;
using Tobii.GazeSelection.TecSuiteInteraction;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine;
using Tobii.Statistics.Client.Recorders;
using ZalreRia.EyeAssist.Client.Applet;
using ZalreRia.EyeAssist.Common.Functions;
using ZalreRia.ReLaunch;
using ZalreRia.SharedComponents.Debug;
using ZalreRia.SharedComponents.DisplayAreaHandling;
using ZalreRia.SharedComponents.EventArgs;
using ZalreRia.SharedComponents.FontSize;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Logging;
using ZalreRia.SharedComponents.Utilities;
using ZalreRia.SharedComponents.Utilities.Keyboard;
using ZalreRia.SharedComponents.Utilities.Mouse;

using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace Tobii.GazeSelection.Startup
{
    // Inside the namespace, so that it is found before the namespace Tobii.Configuration.
    using Configuration = Tobii.Statistics.Client.Engine.Configuration;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Application composition root")]
    public partial class App : Application, IDisposable, IRestartable
    {
        #region Statistics
        /// <summary>
        /// Name passed to UsageStatistics.Create in InitializeStatistics to identify this
        /// application's statistics session.
        /// </summary>
        private const string ApplicationStatisticsName = "TDWindowsControl";
        #endregion

        /// <summary>
        /// Created with the App. It is only queried for IsInstalled, to choose between its
        /// notifications and a message box when no engine can be used.
        /// </summary>
        private readonly SmorgasbordApplication _smorgasbordApplication = new SmorgasbordApplication();

        /// <summary>
        /// Taskbar task model. It is created in InitializeTaskbar and set to null in Dispose, so
        /// the methods that can run after disposal check it for null first.
        /// </summary>
        private TaskbarModel _model;
        /// <summary>
        /// Docked taskbar window taken from _dockWindowHandler. Its visibility drives task
        /// selection and the model's enabled state through DockedTaskbarVisibilityChangedHandler.
        /// </summary>
        private DockedWindow _dockedTaskbarWindow;
        /// <summary>
        /// Kernel that owns the coordinate provider, workflows, triggers and display area provider.
        /// It is set to null in Dispose, and ClientIsEnabledChangedHandler uses that null to detect
        /// cleanup.
        /// </summary>
        private Kernel _kernel;
        /// <summary>
        /// Only created for the InitializeEyeXClientAndProviders context. It is null otherwise, so
        /// Shutdown and the close handler call Save through a null-conditional.
        /// </summary>
        private ControllerWindowPositioner _controllerWindowPositioner;
        /// <summary>
        /// Loads localized strings into Current.Resources and supplies translations for error
        /// messages and crash relaunch text.
        /// </summary>
        private LocalizedResourceManager _resourceManager;

        /// <summary>
        /// Kept in a field so it stays referenced for the life of the App. It switches workflows
        /// when the starvation trigger built in InitializeWorkflows fires.
        /// </summary>
        private CoordinateStarvationWorkflowSwitcher _coordinateStarvationWorkflowSwitcher;

        /// <summary>
        /// Width and dock side of the splash bar. They are read from settings at startup and
        /// re-read on each Wakeup, so the splash matches where the taskbar will appear.
        /// </summary>
        private SplashBarViewModel _splashBarViewModel;

        /// <summary>
        /// Only created after the kernel exists. Its KeyboardTypingChanged event is detached in
        /// Sleep and reattached in Wakeup, so typing is ignored while asleep.
        /// </summary>
        private KeyboardTypingController _keyboardTypingController;
        private MouseMovementController _mouseMovementController;

        /// <summary>
        /// Only created for the TecServices context. Sleep pauses it and Wakeup resumes it.
        /// </summary>
        private LowLevelMouseHook _lowLevelMouseHook;
        private LowLevelKeyboardHook _lowLevelKeyboardHook;

        private ControllerWindow _controllerWindow;
        private ControllerViewModel _controllerViewModel;

        /// <summary>
        /// Keeps WpfRegionProperties in step with the client's interaction mode, and is disposed in
        /// Dispose.
        /// </summary>
        private WpfPropertiesControllerManager _wpfPropertiesControllerManager;

        private UsageStatistics _usageStatistics;
        private CommonRecorders _commonRecorders;
        private Configuration _statisticsConfiguration;

        /// <summary>
        /// Taken from the kernel. Each DisplayAreaChanged event returns the kernel to the idle
        /// workflow; the subscription is removed on Sleep and restored on Wakeup.
        /// </summary>
        private IDisplayAreaProvider _displayAreaProvider;
        private IDockWindowHandler _dockWindowHandler;
        private ITransparentCursor _transparentCursor;
        private ILowLevelHooksWrapper _lowLevelHooksWrapper;
        private ISecureDesktopWrapper _secureDesktopWrapper;
        /// <summary>
        /// Two-way link with the kernel: the kernel requests taskbar visibility changes through it,
        /// and DockedTaskbarVisibilityChangedHandler writes the actual visibility back into it.
        /// </summary>
        private ITaskbarVisibilityMonitor _taskbarVisibilityMonitor;

        /// <summary>
        /// Makes Shutdown run only once, even though it is reached from session end, engine
        /// requests, the controller window, error paths and Restart. OnStartup also checks it to
        /// stop when client setup failed.
        /// </summary>
        private bool _shutdownInitiated;
        /// <summary>
        /// Set in Sleep when the taskbar was already hidden with a show-on-hide button. Wakeup then
        /// keeps it hidden and skips the splash, and resets the flag.
        /// </summary>
        private bool _taskbarHiddenBeforeSleep;
        /// <summary>
        /// Recorded on session lock as visible or force-hidden. On unlock the taskbar is shown
        /// again only if this is true.
        /// </summary>
        private bool _taskbarVisibleBeforeSessionLock;
        /// <summary>
        /// True between Sleep and Wakeup. ShowKeyboard and ShowShortcuts wake first when it is set,
        /// HideKeyboard does nothing, and crash handling skips the relaunch.
        /// </summary>
        private bool _isInSleep;
        /// <summary>
        /// True while the user's force-hide hotkey has hidden the taskbar. Wakeup and session lock
        /// clear it and mirror it into the controller view model.
        /// </summary>
        private bool _isInForceHideMode;

        /// <summary>
        /// Raised in Sleep, only after the engine client has been put to sleep.
        /// </summary>
        public event EventHandler<EventArgs> ApplicationSleep;

        /// <summary>
        /// Captured in OnStartup from the UI synchronization context, so continuations such as the
        /// delayed ShowShortcuts run on the UI thread.
        /// </summary>
        public TaskScheduler UserInterfaceScheduler { get; private set; }

        /// <summary>
        /// Handed to the Kernel constructor and disposed by Dispose together with the other
        /// components.
        /// </summary>
        public IInputArgumentsReader InputArgumentsReaderToBeDisposed { get; set; }

        /// <summary>
        /// Must be set before OnStartup, which reads it without a null check. The two visibility
        /// properties and the launch-mode branch at the end of startup come from it.
        /// </summary>
        public LaunchDetails LaunchDetails { get; set; }

        private IEyeTrackingEngineClient _eyeTrackingEngineClient;
        private IGazeDataProvider _gazeDataProvider;
        private IEyeTrackedScreenProvider _eyeTrackedScreenProvider;
        private IActivationFeedbackProvider _activationFeedbackProvider;
        private IEyeTrackingDeviceStatusProvider _eyeTrackingDeviceStatusProvider;
        /// <summary>
        /// Only assigned for the InitializeEyeXClientAndProviders context. While it is null,
        /// DetectIfNotCompatibleEyeTrackerConnected returns at once and the taskbar's enabled state
        /// follows visibility alone.
        /// </summary>
        private IFunctionsProvider _eyeAssistFunctionsProvider;

        /// <summary>
        /// False when the launch asks for the keyboard or for no taskbar. For example, ShowKeyboard
        /// = true makes startup and wake skip both the splash and the docked taskbar.
        /// </summary>
        private bool ShowTaskbarOnStartupOrWake
        {
            get { return !LaunchDetails.ShowKeyboard && !LaunchDetails.DoNotShowTaskbar; }
        }

        /// <summary>
        /// Uses the same launch conditions as the taskbar property, so the controller window only
        /// appears on startup or wake when the taskbar would.
        /// </summary>
        private bool ShowControllerWindowOnStartupOrWake
        {
            get { return !LaunchDetails.ShowKeyboard && !LaunchDetails.DoNotShowTaskbar; }
        }

        /// <summary>
        /// Public disposal path, also called from Shutdown. All cleanup happens in Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Order matters here: window position and dock state are saved before the windows close,
        /// and the cursor and overlay are restored before the components are disposed. The keyboard
        /// settings are reset and written to file before Dispose, and base.Shutdown comes last.
        /// </summary>
        public void Shutdown()
        {
            if (_shutdownInitiated)
            {
                return;
            }

            _shutdownInitiated = true;

            Log.Info("Shutting down Gaze Selection...");

            if (_controllerWindow != null)
            {
                // Only saved when a controller window exists. The positioner is created together
                // with the window, so this also skips the TecServices context.
                _controllerWindowPositioner?.Save();
            }

            _dockWindowHandler?.Close();

            RestoreDefaultCursor();

            ShowTaskbarOverlay(true);

            // We don't persist the keyboard dock side setting, because the user 
            // is otherwise unable to access eye tracking support.
            SettingsStore.Instance.StoreValue(GazeSelectionSettings.KeyboardDockside, KeyboardDockSide.None);
            // Reset with the dock side, so a keyboard-only launch does not carry close-on-enter
            // into the next run.
            SettingsStore.Instance.StoreValue(GazeSelectionSettings.CloseKeyboardOnEnterClick, false);
            // Writes the reset values to the settings file before disposal, so they are on disk
            // even though the process is about to end.
            SettingsStorageHandler.WriteSettingsToFile(SettingsStore.Instance);

            // Releases hooks, the engine client and providers before the WPF application stops.
            Dispose();

            // Calls Application.Shutdown, because this method hides it. Without the base call the
            // explicit shutdown mode set in OnStartup would keep the process running.
            base.Shutdown();
        }

        /// <summary>
        /// Puts the app into its hidden state without ending it. Engine sleep and the
        /// ApplicationSleep event come first, then input and gaze sources are stopped, then windows
        /// are closed or hidden, and finally _isInSleep is set. Wakeup undoes these steps.
        /// </summary>
        public void Sleep()
        {
            // Sets the overlay flag and repaints the taskbar before it is hidden.
            ShowTaskbarOverlay(true);

            // Put EyeTracker to sleep first so that the state can be saved
            _eyeTrackingEngineClient?.Sleep();

            if (_displayAreaProvider != null)
            {
                // Detached here so display changes during sleep do not switch workflows. Wakeup
                // subscribes again.
                _displayAreaProvider.DisplayAreaChanged -= DisplayAreaProviderOnDisplayAreaChanged;
            }

            // This needs to be after _eyeTrackingEngineClient sleeps, or the power state listener for first mode won't return
            ApplicationSleep?.Invoke(this, EventArgs.Empty);

            // Only if we created a keyboard typing controller (i.e. with eye assist shell user interface support)
            if (_keyboardTypingController != null)
            {
                // Detached so typing while asleep cannot re-enable the coordinate provider or
                // restart task selection.
                _keyboardTypingController.KeyboardTypingChanged -= KeyboardTypingControllerOnKeyboardTypingChanged;
            }

            if (_kernel != null)
            {
                // Stops gaze coordinates reaching workflows. Wakeup enables them again.
                _kernel.CoordinateProvider.Disable();
                // Returns to idle so that no selection workflow stays active while asleep.
                _kernel.TrySetWorkflow(_kernel.IdleWorkflowName);
            }

            // Closes the gaze keyboard if it is open, by running its close workflow through the
            // model.
            RunCloseKeyboardWorkflow();

            // Null for the client branch that does not create its own hooks, so the
            // null-conditional makes this a no-op there.
            _lowLevelMouseHook?.PauseHook();

            if (_lowLevelHooksWrapper != null)
            {
                _lowLevelHooksWrapper.MouseMoved -= ServiceCallbackOnMouseMoved;
                // Turns off hook notifications after the mouse-move handler is removed, so cursor
                // restoring stops until Wakeup.
                _lowLevelHooksWrapper.EnableHookNotifications(false);
            }

            // Stops task selection so the taskbar does not react to gaze while hidden.
            _model?.StopTaskSelection();

            // Excludes any dock windows from closing
            List<string> windowTitlesToExclude = _dockWindowHandler.Windows().Select(window => window.Title).ToList();
            // Feedback, zoom and keyboard windows are excluded along with the dock windows, so
            // they survive sleep and are not rebuilt on wake.
            windowTitlesToExclude.Add("GazeSelectionFeedbackWindow");
            windowTitlesToExclude.Add("GazeSelectionStickyDwellFeedbackWindow");
            windowTitlesToExclude.Add("GazeSelectionZoomWindow");
            windowTitlesToExclude.Add("GazeSelectionKeyboardWindow");

            //Keep the shortcuts window open
            var windowTitlesToHide =  new List<string> { "GazeSelectionShortcutsWindow", "GazeSelectionSettingsWindow", _controllerWindow?.Title };

            if (_dockedTaskbarWindow != null)
            {
                // Every other open application window is either hidden (if its title is in the
                // hide list) or closed. Matching is by exact title, so a renamed window would be
                // closed rather than kept.
                foreach (Window child in Current.Windows.Cast<Window>().Where(w => !windowTitlesToExclude.Any(title => title.Equals(w.Title))))
                {
                    if (windowTitlesToHide.Contains(child.Title))
                    {
                        child.Hide();
                    }
                    else
                    {
                        child.Close();
                    }
                }

                // Only the concrete DockedTaskbarWindow exposes ShowTheShowWindowOnHide, so the
                // hidden-before-sleep flag is only updated for that type.
                var dockedWindow = _dockedTaskbarWindow as DockedTaskbarWindow;
                if (dockedWindow != null)
                {
                    // Example: a taskbar hidden by the user with its show button enabled gives
                    // IsVisible = false and ShowTheShowWindowOnHide = true, so the flag becomes
                    // true and Wakeup keeps the taskbar hidden.
                    _taskbarHiddenBeforeSleep = !dockedWindow.IsVisible && dockedWindow.ShowTheShowWindowOnHide;
                }

                // Hide the dock and release any tasks bound to it (if applicable)
                _dockedTaskbarWindow.HideDockWindow(hideAndDisableTasks: false);
            }

            // Set only after everything has been stopped. Crash handling reads this flag to skip
            // the relaunch.
            _isInSleep = true;

            // Makes sure the user is not left with the transparent cursor while the app is hidden.
            RestoreDefaultCursor();
        }

        /// <summary>
        /// Reverses Sleep. It may show a splash, resumes task selection, coordinates and hooks, and
        /// reattaches handlers. It then shows the taskbar or keeps it hidden, reapplies language
        /// and the controller window, and wakes the engine last.
        /// </summary>
        public void Wakeup()
        {
            _isInSleep = false;
            Window splash = null;

            // The splash is only needed when no taskbar is on screen, and only when the taskbar
            // was not deliberately hidden before sleep.
            if (_dockedTaskbarWindow == null || !_dockedTaskbarWindow.IsVisible)
            {
                if (!_taskbarHiddenBeforeSleep)
                {
                    // Re-read because dock side or width may have changed in settings while
                    // asleep, for example through the F10 dock-side shortcut.
                    _splashBarViewModel.DockSide = SettingsStore.Instance.GetValueOrDefault<TaskbarDockSide>(GazeSelectionSettings.TaskbarDockSide);
                    _splashBarViewModel.Width = SettingsStore.Instance.GetValueOrDefault<int>(GazeSelectionSettings.TaskbarWidth);

                    // Returns a window even when it is not shown. The later hideSplash call closes
                    // it in either case.
                    splash = CreateAndShowSplash();
                }
            }

            if (_model != null)
            {
                // Clears any selection left from before sleep before task selection starts again.
                _model.ForceResetSelection();
                _model.StartTaskSelection();
            }

            if (_kernel != null)
            {
                _kernel.CoordinateProvider.Enable();
            }

            // No-op when no own mouse hook was created.
            _lowLevelMouseHook?.ResumeHook();

            if (_lowLevelHooksWrapper != null)
            {
                _lowLevelHooksWrapper.MouseMoved += ServiceCallbackOnMouseMoved;
                // Reattaches the cursor-restoring handler and turns hook notifications back on,
                // matching Sleep.
                _lowLevelHooksWrapper.EnableHookNotifications(true);
            }

            if (_keyboardTypingController != null)
            {
                _keyboardTypingController.KeyboardTypingChanged += KeyboardTypingControllerOnKeyboardTypingChanged;
            }

            if (_displayAreaProvider != null)
            {
                _displayAreaProvider.DisplayAreaChanged += DisplayAreaProviderOnDisplayAreaChanged;
            }

            // Closes the splash if one was created. It runs either when the taskbar reports a
            // visibility change or at once when the taskbar is not going to be shown.
            Action hideSplash = () =>
                {
                    splash?.Close();
                };

            // With a taskbar and a launch that allows it, the splash stays up until the taskbar's
            // visibility actually changes. Otherwise the splash closes at once.
            if (_dockedTaskbarWindow != null && ShowTaskbarOnStartupOrWake)
            {
                // Clears the overlay that Sleep switched on.
                ShowTaskbarOverlay(false);

                // Assigned to an empty handler first, because a lambda cannot capture a local
                // variable that is not yet definitely assigned, and the real handler below refers
                // to itself.
                EventHandler<VisibilityChangeEventArgs> handler = (s, e) => { };

                handler = (s, e) =>
                    {
                        // Because we're passing a lambda expression to the event handler,
                        // we have to create an explicit handler variable and remove the event
                        // handler as soon as we're done with it.
                        _dockedTaskbarWindow.VisibilityChanged -= handler;
                        hideSplash();
                    };

                // Subscribed before ShowDockWindow is called, so the first visibility change it
                // causes closes the splash.
                _dockedTaskbarWindow.VisibilityChanged += handler;

                if (!_taskbarHiddenBeforeSleep)
                {
                    // Show the dock so the kernels tasks are rebound accordingly
                    _dockedTaskbarWindow.ShowDockWindow();

                    // These values are stored by ShowKeyboard and cleared by Shutdown, so a
                    // keyboard opened in this session is reopened on wake at the same dock side.
                    var keyboardDockSide = SettingsStore.Instance.GetValueOrDefault<KeyboardDockSide>(GazeSelectionSettings.KeyboardDockside);
                    var closeKeyboardOnEnterClick = SettingsStore.Instance.GetValueOrDefault<bool>(GazeSelectionSettings.CloseKeyboardOnEnterClick);

                    if (keyboardDockSide != KeyboardDockSide.None)
                    {
                        ShowKeyboard(keyboardDockSide, closeKeyboardOnEnterClick);
                    }
                }
                else
                {
                    // The taskbar stays hidden as before sleep, and the flag is reset so the next
                    // sleep records it again.
                    _dockedTaskbarWindow.HideDockWindow(true);
                    _taskbarHiddenBeforeSleep = false;
                }
            }
            else
            {
                hideSplash();
            }

            if (!string.IsNullOrWhiteSpace(LaunchDetails.Language))
            {
                // Reapplied on wake from LaunchDetails, which may have been updated by a later
                // launch request.
                _resourceManager.ApplyResources(new CultureInfo(LaunchDetails.Language), Current.Resources);
            }

            if (ShowControllerWindowOnStartupOrWake && _controllerWindow != null)
            {
                _controllerWindow.Show();
                // Activate after Show brings the controller window to the front.
                _controllerWindow.Activate();
            }

            // Woken last, after hooks, workflows and windows are ready again.
            _eyeTrackingEngineClient?.Wake();

            // A wake always leaves force-hide mode, and the controller view model is updated so
            // its menu check box matches.
            _isInForceHideMode = false;
            if (_controllerViewModel != null)
            {
                _controllerViewModel.IsTaskbarHiddenUsingForceHide = _isInForceHideMode;
            }
        }


        /// <summary>
        /// Wakes the app first if it is asleep, so the keyboard opens with the taskbar state
        /// restored. It stores a dock side (LaunchDetails.KeyboardDockSide when the argument is not
        /// None, otherwise Bottom) and the close-on-enter flag for Wakeup to read back. It then
        /// runs the keyboard workflow through the model.
        /// </summary>
        public void ShowKeyboard(KeyboardDockSide dockside, bool closeKeyboardOnEnterClick)
        {
            // Wake GS if it's hidden
            if (_isInSleep)
            {
                Wakeup();
            }

            // Wakeup reads these two settings back to reopen the keyboard, and Shutdown resets
            // them before writing the settings file.
            SettingsStore.Instance.StoreValue(GazeSelectionSettings.KeyboardDockside, dockside != KeyboardDockSide.None ? LaunchDetails.KeyboardDockSide : KeyboardDockSide.Bottom);
            SettingsStore.Instance.StoreValue(GazeSelectionSettings.CloseKeyboardOnEnterClick, closeKeyboardOnEnterClick);

            // Selects the keyboard workflow as the current task, then runs it. The model is
            // assumed to exist, so this must not be called before InitializeTaskbar.
            _model.SetCurrentTask(WorkflowNameDefinitions.GazeKeyboardWorkflowName);
            _model.RunCurrentTask();
        }

        /// <summary>
        /// Closes the keyboard, and goes to sleep as well when no taskbar is visible, so a
        /// keyboard-only session hides completely. Calls made while already asleep are ignored.
        /// </summary>
        public void HideKeyboard()
        {
            if (_isInSleep)
            {
                return;
            }

            // Hide keyboard
            RunCloseKeyboardWorkflow();

            // If we are showing the taskbar, we don't want to go into sleep-mode
            if (!_dockedTaskbarWindow.IsVisible)
            {
                // Only reached when the taskbar is hidden. A visible taskbar keeps the app awake
                // after the keyboard closes.
                Sleep();
            }
        }

        /// <summary>
        /// Same pattern as ShowKeyboard: wake if asleep, then select and run the shortcuts workflow
        /// through the model.
        /// </summary>
        public void ShowShortcuts()
        {
            if (_isInSleep)
            {
                Wakeup();
            }

            _model.SetCurrentTask(WorkflowNameDefinitions.ShortcutsWorkflowName);
            _model.RunCurrentTask();
        }

        /// <summary>
        /// Tries to launch a new instance with the message, logs any failure, and shuts down either
        /// way. The shutdown is queued with BeginInvoke, so it runs after the current dispatcher
        /// work finishes.
        /// </summary>
        public void Restart(string message)
        {
            try
            {
                ReLaunchHelper.ReLaunch(message);
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }

            Dispatcher.BeginInvoke(new Action(Shutdown));
        }

        /// <summary>
        /// The exception is thrown inside a dispatcher callback, so it reaches the
        /// DispatcherUnhandledException handler. That handler relaunches unless the app is asleep
        /// or shutting down, then exits the process with code 1.
        /// </summary>
        internal void ForceCrash()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                throw new ForcedCrashException();
            }));
        }

        /// <summary>
        /// Detaches handlers before disposing each component, and sets _model, _kernel,
        /// _displayAreaProvider, _eyeTrackedScreenProvider and _resourceManager to null. Handlers
        /// that run later use those nulls to skip work.
        /// </summary>
        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                // Only if we created a keyboard typing controller (i.e. with eye assist shell user interface support)
                if (_keyboardTypingController != null)
                {
                    _keyboardTypingController.KeyboardTypingChanged -= KeyboardTypingControllerOnKeyboardTypingChanged;
                    // Disposed only after its handler is removed, so no typing event reaches the
                    // app during teardown.
                    _keyboardTypingController.Dispose();
                }

                _mouseMovementController?.Dispose();

                if (_model != null)
                {
                    _model.Dispose();
                    // Set to null so RunCloseKeyboardWorkflow and
                    // DetectIfNotCompatibleEyeTrackerConnected skip the model after disposal.
                    _model = null;
                }

                if (_dockedTaskbarWindow != null)
                {
                    // Only the visibility handler is removed; the window itself is closed through
                    // _dockWindowHandler in Shutdown.
                    _dockedTaskbarWindow.IsVisibleChanged -= DockedTaskbarVisibilityChangedHandler;
                }

                if (_kernel != null)
                {
                    _kernel.Dispose();
                    // ClientIsEnabledChangedHandler checks for this null, so an enabled-state
                    // event raised while the client is being disposed does not touch the kernel.
                    _kernel = null;
                }

                if (_lowLevelMouseHook != null)
                {
                    _lowLevelMouseHook.Dispose();
                }

                if (_lowLevelKeyboardHook != null)
                {
                    _lowLevelKeyboardHook.Dispose();
                }

                if (_lowLevelHooksWrapper != null)
                {
                    _lowLevelHooksWrapper.MouseMoved -= ServiceCallbackOnMouseMoved;
                }

                if (_displayAreaProvider != null)
                {
                    _displayAreaProvider.DisplayAreaChanged -= DisplayAreaProviderOnDisplayAreaChanged;
                    _displayAreaProvider.Dispose();
                    _displayAreaProvider = null;
                }

                if (_gazeDataProvider != null)
                {
                    _gazeDataProvider.Dispose();
                }

                _wpfPropertiesControllerManager?.Dispose();

                if (_eyeTrackingEngineClient != null)
                {
                    _eyeTrackingEngineClient.ClientShutdownRequested -= ClientShutdownRequestedHandler;
                    _eyeTrackingEngineClient.ClientIsEnabledChanged -= ClientIsEnabledChangedHandler;
                    // Unblocks interaction before the client is disposed, so the engine is not
                    // left blocking input after the app exits.
                    _eyeTrackingEngineClient.UnblockInteraction();
                    _eyeTrackingEngineClient.Dispose();
                }

                if (_eyeTrackedScreenProvider != null)
                {
                    _eyeTrackedScreenProvider.Dispose();
                    _eyeTrackedScreenProvider = null;
                }

                if (_transparentCursor != null)
                {
                    // Puts the system cursor back before the transparent cursor component is
                    // released.
                    _transparentCursor.RestoreDefaultCursor();
                    _transparentCursor.Dispose();
                }

                if (_secureDesktopWrapper != null)
                {
                    _secureDesktopWrapper.SecureDesktopChanged -= OnSecureDesktopChanged;
                }

                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                    _resourceManager = null;
                }

                _commonRecorders?.Dispose();
                _usageStatistics?.Dispose();

                if (InputArgumentsReaderToBeDisposed != null)
                {
                    InputArgumentsReaderToBeDisposed.Dispose();
                }

                if (_eyeTrackingDeviceStatusProvider != null)
                {
                    _eyeTrackingDeviceStatusProvider.EyeTrackerConnectedChanged -= OnEyeTrackerConnectedChanged;
                }

                // Disposes a shared singleton instance, so any later use of it in this process
                // sees a disposed object.
                MetroHelper.Instance.Dispose();
            }
        }

        /// <summary>
        /// Startup pipeline. It sets up logging, exception handlers, localized resources, settings
        /// and the splash, then the client and providers. If setup did not start a shutdown, it
        /// builds the remaining components in dependency order, closes the splash and applies the
        /// launch mode.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Explicit mode keeps the process alive when the splash, the last window, closes or
            // when Sleep closes or hides every window. Only Shutdown ends the app.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Create log early so that the application context can be logged from the start.
            Log.Configure("Gaze Selection");
            // Sends WPF binding errors to the log as warnings.
            BindingErrorTraceListener.SetTrace(Log.Warn);

            DispatcherUnhandledException += UnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            // Must run on the UI thread during startup so the scheduler posts back to the WPF
            // dispatcher.
            UserInterfaceScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            var executingAssembly = Assembly.GetExecutingAssembly();

            // deal with some .net peculiarity:
            // must use InvariantCulture, otherwise an empty string might be appended to the version
            // causing this to fail when running on e.g. a German OS
            var sharedResourcesAssemblyFullName = Assembly.Load(string.Format(
                CultureInfo.InvariantCulture,
                "Tobii.GazeSelection.Common, Version={0}, Culture=neutral, PublicKeyToken=null",
                executingAssembly.GetName().Version));
            _resourceManager = new LocalizedResourceManager();
            // Localized resources come from the Common assembly that has the same version number
            // as the executing assembly.
            _resourceManager.SetSourceAssembly(sharedResourcesAssemblyFullName);

            // With no language in the launch details, resources are loaded for the current
            // culture. Otherwise the named culture is applied; an invalid name makes the
            // CultureInfo constructor throw.
            if (string.IsNullOrWhiteSpace(LaunchDetails.Language))
            {
                _resourceManager.InitializeResources(Current.Resources);
            }
            else
            {
                _resourceManager.ApplyResources(new CultureInfo(LaunchDetails.Language), Current.Resources);
            }

            // Synchronizes the settings file and store before any settings are read, because the
            // splash width and dock side come from them next.
            SettingsStorageHandler.SynchronizeSettingsFileWithSettingsStore(SettingsStore.Instance);

            InitializeSplashbarViewModel();

            // Shown during the rest of startup, but only when the taskbar is meant to appear.
            var splash = CreateAndShowSplash();

            _transparentCursor = new TransparentCursor();
            // Chooses the gaze data source from the startup event arguments. A result of None
            // leads to shutdown in InitializeClientAndProviders.
            var context = e.ParseSelectedSourceContext();

            InitializeClientAndProviders(context);

            // InitializeClientAndProviders may have called Shutdown, which disposed the
            // components. Startup stops here with only the splash closed.
            if (_shutdownInitiated)
            {
                splash.Close();
                return;
            }

            ResolutionBasedFontSizeProvider.Instance.ScreenName = _eyeTrackedScreenProvider.EyeTrackedScreen.DeviceName;
            RealTimeScreenDpiProvider.Instance.ScreenName = _eyeTrackedScreenProvider.EyeTrackedScreen.DeviceName;

            // Keeps font size and DPI providers pointed at whichever screen is eye tracked when
            // that screen changes.
            _eyeTrackedScreenProvider.EyeTrackedScreenChanged += (sender, args) =>
                {
                    ResolutionBasedFontSizeProvider.Instance.ScreenName = args.Screen.DeviceName;
                    RealTimeScreenDpiProvider.Instance.ScreenName = args.Screen.DeviceName;
                };

            // Order is required: the kernel needs the gaze provider and hooks wrapper; the display
            // area provider comes from the kernel; the taskbar needs that provider and registers
            // its hotkey on the hooks wrapper. The keyboard controller reads kernel keys, and
            // workflows need the taskbar model.
            InitializeWpfPropertiesController(_eyeTrackingEngineClient);
            InitializeKernel(_eyeTrackedScreenProvider, _gazeDataProvider, _lowLevelHooksWrapper, _activationFeedbackProvider, _eyeTrackingEngineClient);
            InitializeDisplayAreaProvider(_kernel);
            InitializeTaskbar(_kernel, _eyeTrackingEngineClient, _gazeDataProvider, _eyeTrackingDeviceStatusProvider, _displayAreaProvider);
            InitializeController(context, _eyeTrackingEngineClient, _displayAreaProvider, _resourceManager);
            InitializeKeyboardTypingController(_kernel);
            InitializeWorkflows(_kernel, _lowLevelHooksWrapper, _model);
            InitializeKeyboardShortcuts();
            InitialzeLockedScreenMonitor();
            InitializeStatistics();

            // Hide splash window and fade out
            splash.Close();

            // Only one launch mode applies, with this priority: keyboard, then shortcuts, then no
            // taskbar.
            if (LaunchDetails.ShowKeyboard)
            {
                ShowKeyboard(LaunchDetails.KeyboardDockSide, LaunchDetails.CloseKeyboardOnEnterClick);
            }
            else if (LaunchDetails.ShowShortcuts)
            {
                // Shows the shortcuts after a one-second delay, continued on the UI scheduler so
                // the workflow starts on the dispatcher thread.
                Task.Delay(1000).ContinueWith(t => ShowShortcuts(), UserInterfaceScheduler);
            }
            else if (LaunchDetails.DoNotShowTaskbar)
            {
                // Goes straight to the hidden state. Without a taskbar the app waits for a later
                // show request.
                Sleep();
            }
        }

        /// <summary>
        /// Logging off or shutting down Windows runs the same Shutdown path, so settings are saved
        /// before the base handler runs.
        /// </summary>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            Shutdown();
            base.OnSessionEnding(e);
        }

        private void InitializeWpfPropertiesController(IEyeTrackingEngineClient eyeTrackingEngineClient)
        {
            // The wpfPropertiesControllerManager will respond to eye tracking interaction mode changes by updating WpfRegionProperties.
            _wpfPropertiesControllerManager = new WpfPropertiesControllerManager(eyeTrackingEngineClient);             

            // Exposes the manager's controller through a static property, so WPF region properties
            // use the current interaction mode.
            WpfRegionProperties.WpfPropertiesController = _wpfPropertiesControllerManager.WpfPropertiesController;
        }

        private void InitializeSplashbarViewModel()
        {
            // Uses the same settings the taskbar uses, so the splash bar appears with the
            // taskbar's width and on its dock side.
            int taskbarWidth = SettingsStore.Instance.GetValueOrDefault<int>(GazeSelectionSettings.TaskbarWidth);
            TaskbarDockSide taskbarDockSide =
                SettingsStore.Instance.GetValueOrDefault<TaskbarDockSide>(GazeSelectionSettings.TaskbarDockSide);

            _splashBarViewModel = new SplashBarViewModel
            {
                Width = taskbarWidth,

                // Must match the taskbar setting. The taskbar model should be restarted to set the selected workflow.
                DockSide = taskbarDockSide
            };
        }

        /// <summary>
        /// The caller gets the window even when it was not shown and must close it. Both OnStartup
        /// and Wakeup do.
        /// </summary>
        private SplashWindow CreateAndShowSplash()
        {
            var splash = new SplashWindow
            {
                DataContext = _splashBarViewModel,
            };

            if (ShowTaskbarOnStartupOrWake)
            {
                splash.Show();
            }

            return splash;
        }

        /// <summary>
        /// Passes the kernel's keyboard switch keys together with the shift, ctrl and right alt
        /// keys. How these keys affect typing detection is decided inside KeyboardTypingController.
        /// </summary>
        private void InitializeKeyboardTypingController(Kernel kernel)
        {
            // keyboard typing controller is listening to unfiltered keyboard events, even those not consumed and not forwarded.
            // this should be reconsidered after defining rules for events consumed by external components.
            _keyboardTypingController = new KeyboardTypingController(
                Current.Dispatcher,
                kernel.KeyboardSwitchKey,
                kernel.KeyboardSwitchKeyEyeMobilePlusAndISeriesOne,
                kernel.KeyboardSwitchKeyEyeMobilePlusAndISeriesTwo,
                Key.LeftShift,
                Key.LeftCtrl,
                Key.RightShift,
                Key.RightCtrl,
                Key.RightAlt);

            _keyboardTypingController.KeyboardTypingChanged += KeyboardTypingControllerOnKeyboardTypingChanged;
        }

        /// <summary>
        /// While the user types, gaze input is cut off and the kernel goes idle. When typing stops,
        /// coordinates and task selection resume, but the workflow stays idle until a new task is
        /// selected.
        /// </summary>
        private void KeyboardTypingControllerOnKeyboardTypingChanged(object sender, KeyboardTypingEventArgs e)
        {
            if (e.IsTyping)
            {
                _kernel.CoordinateProvider.Disable();
                _kernel.TrySetWorkflow(_kernel.IdleWorkflowName);
                _model.StopTaskSelection();
            }
            else
            {
                _kernel.CoordinateProvider.Enable();
                _model.StartTaskSelection();
            }
        }

        /// <summary>
        /// Flips the stored taskbar dock side: Left becomes Right, and any other value, including
        /// Right, becomes Left. The change goes through the settings store only.
        /// </summary>
        private void SwitchDockSideHandler(object sender, LowLevelKeyboardEventArgs eventArgs)
        {
            SettingsStore.Instance.StoreValue(
                GazeSelectionSettings.TaskbarDockSide,
                SettingsStore.Instance.GetValueOrDefault<TaskbarDockSide>(GazeSelectionSettings.TaskbarDockSide) ==
                TaskbarDockSide.Left ? TaskbarDockSide.Right : TaskbarDockSide.Left);
        }

        private void ChangeVisibilityHandler(object sender, LowLevelKeyboardEventArgs eventArgs)
        {
            _dockWindowHandler.ToggleVisibility();
        }

        /// <summary>
        /// Any real mouse movement brings the normal cursor back from the transparent one.
        /// </summary>
        private void ServiceCallbackOnMouseMoved(object sender, LowLevelMouseEventArgs args)
        {
            RestoreDefaultCursor();
        }

        private void RestoreDefaultCursor()
        {
            _transparentCursor?.RestoreDefaultCursor();
        }

        /// <summary>
        /// Only the concrete DockedTaskbarWindow has an overlay. For other window types this does
        /// nothing.
        /// </summary>
        private void ShowTaskbarOverlay(bool showOverlay)
        {
            var dockWindow = _dockedTaskbarWindow as DockedTaskbarWindow;
            if (dockWindow != null)
            {
                dockWindow.ShowOverlay = showOverlay;
                // Repaints at once so the overlay change is visible even when the window is about
                // to be hidden.
                dockWindow.ForceRepaint();
            }
        }

        /// <summary>
        /// MessageBox.Show blocks until the user confirms, so Shutdown runs only after the message
        /// is dismissed.
        /// </summary>
        private void ShutdownWithErrorMessage(string message)
        {
            MessageBox.Show(
                message,
                _resourceManager.GetTranslation("Application.WindowsControl.Name"),
                MessageBoxButton.OK,
                MessageBoxImage.Error);

            Shutdown();
        }

        /// <summary>
        /// Picks the engine client and providers for the context, subscribes to its shutdown and
        /// enabled events, and tries to connect. It then takes the hooks and secure desktop
        /// wrappers from the client. Failure paths call Shutdown and leave OnStartup to stop on
        /// _shutdownInitiated.
        /// </summary>
        private void InitializeClientAndProviders(SourceContext context)
        {
            // With no engine, the Smorgasbord application shows its own notification if installed.
            // Otherwise a localized message naming the three possible engines is shown.
            if (context == SourceContext.None)
            {
                Log.Info("No engine to use as gaze data source - shutting down.");

                if (_smorgasbordApplication.IsInstalled)
                {
                    _smorgasbordApplication.ShowCoreEyeTrackingUnavailableNotification();
                    Shutdown();
                }
                else
                {
                    string errorMessage = string.Format(
                        CultureInfo.InvariantCulture,
                        _resourceManager.GetTranslation("Error.Missing.EngineOrServer"),
                        _resourceManager.GetTranslation("Application.TGIS.Name"),
                        _resourceManager.GetTranslation("Application.EyeX.Name"),
                        _resourceManager.GetTranslation("Application.EyeAssist.Name"));

                    ShutdownWithErrorMessage(errorMessage);
                }

                return;
            }

            Log.Info(string.Format(CultureInfo.InvariantCulture, "Using {0} as gaze data source.", context));

            // Only the two known contexts create a client. The code after the switch uses
            // _eyeTrackingEngineClient without a null check.
            switch (context)
            {
                case SourceContext.EyeX:
                    InitializeEyeXClientAndProviders();
                    break;

                case SourceContext.TecServices:
                    InitializeTecClientAndProviders();
                    break;
            }

            _eyeTrackingEngineClient.ClientShutdownRequested += ClientShutdownRequestedHandler;
            _eyeTrackingEngineClient.ClientIsEnabledChanged += ClientIsEnabledChangedHandler;

            // A failed connection is tolerated when mouse tracking is enabled in settings, so the
            // app can run without an engine.
            if (!_eyeTrackingEngineClient.TryInitialize() && !SettingsStore.Instance.GetValueOrDefault<bool>(GazeSelectionSettings.UseMouseTracking))
            {
                if (_smorgasbordApplication.IsInstalled)
                {
                    _smorgasbordApplication.ShowCouldNotConnectToEngineNotification();
                    Shutdown();
                }
                else
                {
                    ShutdownWithErrorMessage("Could not register with the Eye Control Server. Application will now exit.");
                }
            }

            _lowLevelHooksWrapper = _eyeTrackingEngineClient.LowLevelHooksWrapper;
            // The cursor-restoring handler is attached here and moved in and out by Sleep and
            // Wakeup.
            _lowLevelHooksWrapper.MouseMoved += ServiceCallbackOnMouseMoved;

            _secureDesktopWrapper = _eyeTrackingEngineClient.SecureDesktopWrapper;
            // Switching to or from the secure desktop also restores the default cursor.
            _secureDesktopWrapper.SecureDesktopChanged += OnSecureDesktopChanged;

            if (context.Equals(SourceContext.EyeX))
            {
                // Set before DetectIfNotCompatibleEyeTrackerConnected, which returns at once while
                // this field is null.
                _eyeAssistFunctionsProvider = FunctionsProvider.Instance;

                // Runs before InitializeTaskbar, so _model is still null here. The enabled state
                // is really applied later, by the taskbar visibility handler and by
                // connection-change events.
                DetectIfNotCompatibleEyeTrackerConnected();

                _eyeTrackingDeviceStatusProvider.EyeTrackerConnectedChanged += OnEyeTrackerConnectedChanged;
            }
        }

        /// <summary>
        /// One client object serves as engine client, screen provider, activation feedback and
        /// device status provider. The gaze provider wraps the client with an eye position filter.
        /// </summary>
        private void InitializeEyeXClientAndProviders()
        {
            var eyeAssistClient = new EyeAssistClient(SettingsStore.Instance);
            _eyeTrackingEngineClient = eyeAssistClient;
            _eyeTrackedScreenProvider = eyeAssistClient;
            _activationFeedbackProvider = eyeAssistClient;
            _eyeTrackingDeviceStatusProvider = eyeAssistClient;

            eyeAssistClient.ConsoleProcessIdChanged += (sender, args) =>
                {
                    // Sends debug logging to the console process whose id the client reports.
                    Log.LogToConsole("Windows Control", args.Value, LogLevel.Debug);
                };

            _gazeDataProvider = new EyeXGazeDataProvider(Current.Dispatcher, _eyeTrackingEngineClient, new EyePositionFilter());
        }

        /// <summary>
        /// Builds the app's own low-level mouse and keyboard hooks and wraps them as the hooks
        /// wrapper. It uses the primary screen and an empty activation feedback provider, and gives
        /// the gaze provider a coordinate starvation timeout derived from settings.
        /// </summary>
        private void InitializeTecClientAndProviders()
        {
            _lowLevelMouseHook = new LowLevelMouseHook(Current.Dispatcher);
            _lowLevelKeyboardHook = new LowLevelKeyboardHook(Current.Dispatcher);
            _mouseMovementController = new MouseMovementController(_lowLevelMouseHook);
            var lowLevelHooksWrapper = new TecSuiteHooksWrapper(_lowLevelMouseHook, _lowLevelKeyboardHook, _mouseMovementController, _keyboardTypingController);

            // Start the timeout a bit earlier than the configured value.
            const int adjustment = -100;

            // If _coordinateStarvationTriggerTimeout is too short, the timeout will not work.
            // Limit to a minimum of 100 milli sec.
            int coordinateStarvationTriggerTimeout =
                Math.Max(
                    SettingsStore.Instance.GetValueOrDefault<int>(GazeSelectionSettings.CoordinateStarvationTriggerTimeout) + adjustment,
                    100);

            // This context has no separate screen or feedback source from the client, so fixed
            // providers are used instead.
            var tecSuiteClient = new TecSuiteClient(lowLevelHooksWrapper);
            _eyeTrackingEngineClient = tecSuiteClient;
            _eyeTrackedScreenProvider = new PrimaryScreenProvider();
            _activationFeedbackProvider = new EmptyActivationFeedbackProvider();
            _eyeTrackingDeviceStatusProvider = tecSuiteClient;

            // Example of the timeout passed here: a setting of 1000 gives 900 ms; a setting of 150
            // gives 50, which is raised to the minimum of 100 ms.
            _gazeDataProvider = new GazeDataProvider(
                Current.Dispatcher,
                _eyeTrackingEngineClient,
                lowLevelHooksWrapper,
                new EyePositionFilter(),
                coordinateStarvationTriggerTimeout);
        }

        /// <summary>
        /// Chooses a display plane and creates the taskbar visibility monitor. It then builds the
        /// kernel from the providers, settings and resources, and passes the App itself as the
        /// restartable target.
        /// </summary>
        private void InitializeKernel(IEyeTrackedScreenProvider eyeTrackedScreenProvider, IGazeDataProvider gazeDataProvider, ILowLevelHooksWrapper lowLevelHooksWrapper, IActivationFeedbackProvider activationFeedbackProvider, IInteractionController interactionController)
        {
            // With mouse tracking enabled, a fixed plane replaces the calibration plane from the
            // engine client.
            IDisplayPlaneProvider displayPlaneProvider = (SettingsStore.Instance.GetValueOrDefault<bool>(GazeSelectionSettings.UseMouseTracking))
                ? new DisplayPlaneProvider(470, 300)   //variables in mm
                : _eyeTrackingEngineClient.CalibrationPlaneProvider;

            _taskbarVisibilityMonitor = new TaskbarVisibilityMonitor();
            // The kernel asks for taskbar visibility changes through this monitor; the handler
            // shows or hides the docked window.
            _taskbarVisibilityMonitor.TaskbarVisibilityChangeRequested += TaskbarVisibilityMonitorOnTaskbarVisibilityChangeRequested;

            _kernel = new Kernel(
                Current.Dispatcher,
                InputArgumentsReaderToBeDisposed,
                _resourceManager,
                SettingsStore.Instance,
                gazeDataProvider,
                new InputMethodFactory(SettingsStore.Instance),
                displayPlaneProvider,
                lowLevelHooksWrapper,
                eyeTrackedScreenProvider,
                activationFeedbackProvider,
                interactionController,
                this,
                _taskbarVisibilityMonitor,
                _eyeTrackingEngineClient);
        }

        /// <summary>
        /// Builds a presence-detection starvation trigger and a switcher that changes workflows
        /// when gaze coordinates stop arriving, except for the listed workflows. The kernel then
        /// starts in idle.
        /// </summary>
        private void InitializeWorkflows(IKernel kernel, ILowLevelHooksWrapper lowLevelHooksWrapper, ITaskbarModel taskbarModel)
        {
            // The setting is in seconds; for example, 5 becomes 5000 ms.
            int presenceDetectionTimeoutInMilliseconds =
                (int)TimeSpan.FromSeconds(
                    SettingsStore.Instance.GetValueOrDefault<int>(GazeSelectionSettings.PresenceDetectionTimeoutInSeconds))
                         .TotalMilliseconds;

            // Refreshed by a dispatcher timer every second, so starvation is detected to within
            // about a second.
            CoordinateStarvationTrigger starvationTrigger = new CoordinateStarvationTrigger(
                kernel.CoordinateProvider,
                lowLevelHooksWrapper,
                presenceDetectionTimeoutInMilliseconds,
                new DateTimeProvider(),
                new DispatcherTimerRefreshPump(TimeSpan.FromSeconds(1)));

            _coordinateStarvationWorkflowSwitcher = new CoordinateStarvationWorkflowSwitcher(taskbarModel, kernel.WorkflowChangeNotifier, starvationTrigger);
            // Settings, keyboard and shortcuts workflows keep running when gaze coordinates stop,
            // instead of being switched away.
            _coordinateStarvationWorkflowSwitcher.ExemptWorkflowFromSwitcher(
                "SettingsWorkflow",
                "GazeKeyboardWorkflow",
                "GazeKeyboardAtBottomWorkflow",
                "LeftClickThenGazeKeyboardWorkflow",
                "ShortcutsWorkflow");

            kernel.TrySetWorkflow(WorkflowNameDefinitions.IdleWorkflowName);
        }

        /// <summary>
        /// Creates the taskbar model and launches the taskbar, which supplies the dock window
        /// handler. It then wires visibility changes, shows the taskbar if the launch allows it,
        /// and registers the force-hide hotkey.
        /// </summary>
        private void InitializeTaskbar(IKernel kernel, IEyeTrackingEngineClient eyeTrackingEngineClient, IGazeDataProvider gazeDataProvider,
    IEyeTrackingDeviceStatusProvider deviceStatusProvider, IDisplayAreaProvider displayAreaProvider )
        {
            _model = new TaskbarModel(kernel, eyeTrackingEngineClient, SettingsStore.Instance);

            // Gives the taskbar the kernel's coordinate-starvation trigger, so it reacts to the
            // same starvation detection as the workflows.
            _dockWindowHandler = TaskbarLauncher.LaunchTaskbar(
                    _model,
                    kernel.CoordinateProvider,
                    gazeDataProvider,
                    deviceStatusProvider,
                    displayAreaProvider,
                    _resourceManager,
                    new TaskbarTopmostFeature(eyeTrackingEngineClient),
                    kernel.TriggerLocator.Locate(TriggerType.CoordinateStarvation),
                    SettingsStore.Instance,
                    eyeTrackingEngineClient.DisplaySetupStateProvider,
                    _activationFeedbackProvider);

            _dockedTaskbarWindow = _dockWindowHandler.Window;
            // Subscribed before ShowDockWindow, so the first show already enables the model and
            // starts task selection.
            _dockedTaskbarWindow.IsVisibleChanged += DockedTaskbarVisibilityChangedHandler;

            if (ShowTaskbarOnStartupOrWake)
            {
                _dockedTaskbarWindow.ShowDockWindow();
            }

            var forceHideKey = SettingsStore.Instance.GetValueOrDefault<Key>(GazeSelectionSettings.TaskbarForceHideHotkey);
            // Uses the _lowLevelHooksWrapper field set in InitializeClientAndProviders. The key
            // comes from settings and fires on key up.
            _lowLevelHooksWrapper.RegisterKeyEventHandler(forceHideKey, KeyMessage.KeyUp, OnForceTaskbarHideHotkeyPressed);
        }

        /// <summary>
        /// Only the InitializeEyeXClientAndProviders context gets a controller window, so the cast
        /// to EyeAssistClient below always sees that client type.
        /// </summary>
        private void InitializeController(SourceContext context, IEyeTrackingEngineClient eyeTrackingEngineClient, IDisplayAreaProvider displayAreaProvider, ILocalizedResources localizedResources)
        {
            // Where applicable show the controller window.
            if (context == SourceContext.EyeX)
            {
                _controllerWindowPositioner = new ControllerWindowPositioner(displayAreaProvider, SettingsStore.Instance);

                _controllerViewModel = new ControllerViewModel(localizedResources, eyeTrackingEngineClient, SettingsStore.Instance, displayAreaProvider);
               
                _controllerWindow = new ControllerWindow(_controllerWindowPositioner)
                {
                    DataContext = _controllerViewModel
                };

                // only close the window on an explicit user request, rather than when Shutdown() is called
                _controllerWindow.UserRequestedClose += OnUserRequestedControllerWindowClosing;

                // The client decides whether the controller starts minimized.
                _controllerViewModel.WindowState = ((EyeAssistClient)eyeTrackingEngineClient).MinimizeControllerOnStartup ? WindowState.Minimized : WindowState.Normal;

                // The window is shown but hidden first, so WPF lays it out and ActualWidth and
                // ActualHeight are real. The positioner then loads the saved position with that
                // size before the window becomes visible.
                if (ShowControllerWindowOnStartupOrWake)
                {
                    _controllerWindow.Show();
                    _controllerWindow.Visibility = Visibility.Hidden;

                    // The initial width and height may have been updated by the controller view model, so we set these 
                    // properties before loading the window position and size
                    _controllerWindowPositioner.Width = _controllerWindow.ActualWidth;
                    _controllerWindowPositioner.Height = _controllerWindow.ActualHeight;
                    _controllerWindowPositioner.Load();
                    _controllerWindow.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The kernel's display area provider is shared with the taskbar and controller. Each
        /// display change resets the kernel to idle.
        /// </summary>
        private void InitializeDisplayAreaProvider(IKernel kernel)
        {
            _displayAreaProvider = kernel.DisplayAreaProvider;
            _displayAreaProvider.DisplayAreaChanged += DisplayAreaProviderOnDisplayAreaChanged;
        }

        /// <summary>
        /// F9 starts calibration, F10 switches the dock side and F11 toggles taskbar visibility,
        /// each on key up and only when its setting is on. The settings are read once here, so
        /// later changes need a restart.
        /// </summary>
        private void InitializeKeyboardShortcuts()
        {
            var settingsStore = SettingsStore.Instance;

            if (settingsStore.GetValueOrDefault<bool>(GazeSelectionSettings.EnableCalibrationKeyboardShortcut))
            {
                _lowLevelHooksWrapper.RegisterKeyEventHandler(
                    Key.F9,
                    KeyMessage.KeyUp,
                    (sender, eventArgs) => _eyeTrackingEngineClient.Calibrate());
            }

            if (settingsStore.GetValueOrDefault<bool>(GazeSelectionSettings.EnableDockSideSwitchingShortcut))
            {
                _lowLevelHooksWrapper.RegisterKeyEventHandler(Key.F10, KeyMessage.KeyUp, SwitchDockSideHandler);
            }

            if (settingsStore.GetValueOrDefault<bool>(GazeSelectionSettings.EnableVisibilityShortcut))
            {
                _lowLevelHooksWrapper.RegisterKeyEventHandler(Key.F11, KeyMessage.KeyUp, ChangeVisibilityHandler);
            }
        }

        /// <summary>
        /// Hooks the static SessionSwitch event. On lock it hides the taskbar if it was visible or
        /// force-hidden and clears force-hide. On unlock it shows the taskbar again if it was
        /// hidden at lock. Other switch reasons are ignored.
        /// </summary>
        private void InitialzeLockedScreenMonitor()
        {
            SystemEvents.SessionSwitch += (sender, args) =>
            {
                switch (args.Reason)
                {
                    case SessionSwitchReason.SessionLock:
                        // A force-hidden taskbar counts as visible, so it comes back on unlock
                        // even though force-hide mode is cleared below.
                        _taskbarVisibleBeforeSessionLock = _dockedTaskbarWindow.IsVisible || _isInForceHideMode;
                        Log.InfoFormat("Windows session lock state entered. Windows Control taskbar visibility = {0}", _taskbarVisibleBeforeSessionLock);

                        if (_taskbarVisibleBeforeSessionLock)
                        {
                            Log.Info("Hiding Windows Control taskbar ..."); 
                            _dockedTaskbarWindow.HideDockWindow(false);
                        }

                        // Lock always ends force-hide mode, and the controller view model is
                        // updated to match.
                        _isInForceHideMode = false;
                        if (_controllerViewModel != null)
                        {
                            _controllerViewModel.IsTaskbarHiddenUsingForceHide = _isInForceHideMode;
                        }

                        break;

                    case SessionSwitchReason.SessionUnlock:
                        Log.InfoFormat("Windows session lock state exited. Windows Control taskbar visibility before lock = {0}", _taskbarVisibleBeforeSessionLock);

                        if (_taskbarVisibleBeforeSessionLock)
                        {
                            Log.Info("Showing Windows Control taskbar...");
                            _dockedTaskbarWindow.ShowDockWindow();
                        }

                        break;
                }
            };
        }

        /// <summary>
        /// Creates the statistics configuration and session and the common recorders, then follows
        /// the statistics setting so the recording level changes at runtime without a restart.
        /// </summary>
        private void InitializeStatistics()
        {
            string directory = Directory.GetCurrentDirectory().ToUpperInvariant();
            // The path is upper-cased first, so the check ignores case; for example,
            // "C:\build\stage\bin" becomes "C:\BUILD\STAGE\BIN" and marks a developer session.
            bool developerSession = directory.Contains("\\STAGE\\") || directory.Contains("/STAGE/");

            _statisticsConfiguration = new Configuration
            {
                DeveloperSessionToTempDir = developerSession,
                UploadEveryDay = true,
                RecordingLevel = SettingsStore.Instance.GetValueOrDefault<bool>(GazeSelectionSettings.GatherStatisticsEnabled)
                    ? Level.TobiiUsage
                    : Level.None
            };

            // The empty string is passed as an argument of UsageStatistics.Create.
            _usageStatistics = UsageStatistics.Create(
                ApplicationStatisticsName,
                Tobii.Statistics.Client.Common.Version.FromMyAssembly,
                "",
                _statisticsConfiguration);

            _commonRecorders = CommonRecorders.Create(_usageStatistics);

            // Registered after the configuration exists, so the handler's null check only matters
            // for events raised earlier.
            SettingsStore.Instance.RegisterSettingsChangedListener<bool>(GazeSelectionSettings.GatherStatisticsEnabled, OnGatherStatisticsEnabledChanged);
            Log.Info("Initialized statistics with recording level: " + _statisticsConfiguration.RecordingLevel);
        }

        /// <summary>
        /// Used by Sleep and HideKeyboard. Does nothing once the model has been disposed.
        /// </summary>
        private void RunCloseKeyboardWorkflow()
        {
            if (_model != null)
            {
                _model.SetCurrentTask(WorkflowNameDefinitions.CloseGazeKeyboardWorkflowName);
                _model.RunCurrentTask();
            }
        }

        /// <summary>
        /// Runs on every visibility change of the docked taskbar. It falls back to idle when hidden
        /// with task disabling, unblocks interaction when shown while another app has focus and the
        /// kernel is idle, sets the model's enabled state, starts or stops task selection, and
        /// reports the visibility to the monitor.
        /// </summary>
        private void DockedTaskbarVisibilityChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the taskbar is hidden and tasks are disabled on hide, fall back to the idle workflow.
            if (!_dockedTaskbarWindow.IsVisible
                && !_kernel.WorkflowChangeNotifier.CurrentWorkflowName.Equals(_kernel.IdleWorkflowName)
                && _dockedTaskbarWindow.DisableTasksOnHide)
            {
                _kernel.TrySetWorkflow(_kernel.IdleWorkflowName);
            }

            // Gives gaze interaction back when the taskbar appears while another application held
            // focus, but only if the kernel is idle, so a running workflow is not disturbed.
            if (_dockedTaskbarWindow.IsVisible
                && _eyeTrackingEngineClient.EyeControlInteractionMode == EyeControlInteractionMode.OtherApplicationInFocus
                && _kernel.WorkflowChangeNotifier.CurrentWorkflowName.Equals(_kernel.IdleWorkflowName))
            {
                _eyeTrackingEngineClient.UnblockInteraction();
            }

            // With the functions provider present, the taskbar is only enabled when eye tracking
            // is available; for example, visible but unavailable gives IsEnabled = false.
            if (_eyeAssistFunctionsProvider != null)
            {
                _model.IsEnabled = _dockedTaskbarWindow.IsVisible && _eyeAssistFunctionsProvider.IsEyeTrackingAvailable;
            }
            else
            {
                _model.IsEnabled = _dockedTaskbarWindow.IsVisible;
            }

            if (_dockedTaskbarWindow.IsVisible)
            {
                _model.StartTaskSelection();
            }
            else
            {
                _model.StopTaskSelection();
            }

            // Keeps the monitor's view of visibility in step, so the kernel sees the actual state.
            if (_taskbarVisibilityMonitor != null)
            {
                _taskbarVisibilityMonitor.IsVisible = _dockedTaskbarWindow.IsVisible;
            }
        }

        /// <summary>
        /// Any change to the display area drops the current workflow and returns to idle.
        /// </summary>
        private void DisplayAreaProviderOnDisplayAreaChanged(object sender, DisplayAreaChangedEventArgs displayAreaChangedEventArgs)
        {
            _kernel.TrySetWorkflow(WorkflowNameDefinitions.IdleWorkflowName);
        }

        private void UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            OnUnhandledException("Fatal unhandled exception in dispatcher", e.Exception);
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is not always an Exception, in which case null is passed on and
            // logged.
            OnUnhandledException("Fatal unhandled exception in current application domain", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Unblocks interaction and restores the cursor first, so the user keeps control of the
        /// system. It logs the error, relaunches unless asleep or already shutting down, and always
        /// ends the process with exit code 1.
        /// </summary>
        private void OnUnhandledException(string message, Exception ex)
        {
            _eyeTrackingEngineClient?.UnblockInteraction();
            RestoreDefaultCursor();

            Log.Fatal(message, ex);

            // A crash while asleep or during shutdown does not start a new instance.
            if (!_isInSleep && !_shutdownInitiated)
            {
                // On runtime errors, relaunch Control Center.
                ReLaunchHelper.ReLaunch(_resourceManager.GetTranslation("Crash_TryRecover"));
            }

            // Ends the process at once, without running Shutdown or Dispose.
            Environment.Exit(1);
        }

        private void OnSecureDesktopChanged(object sender, SecureDesktopChangedEventArgs secureDesktopChangedEventArgs)
        {
            RestoreDefaultCursor();
        }

        /// <summary>
        /// The engine may raise this off the UI thread. The handler re-queues itself on the
        /// dispatcher and returns, so Shutdown only runs on the UI thread.
        /// </summary>
        private void ClientShutdownRequestedHandler(object sender, ClientShutdownRequestedEventArgs e)
        {
            // Make sure we are on the UI thread. Just to make sure we are all on the same page :)
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<object, ClientShutdownRequestedEventArgs>(ClientShutdownRequestedHandler), sender, e);

                return;
            }

            Shutdown();
        }

        /// <summary>
        /// When the engine client becomes disabled the kernel returns to idle, except while a
        /// shortcuts workflow runs. Enabling the client changes nothing here.
        /// </summary>
        private void ClientIsEnabledChangedHandler(object sender, ClientIsEnabledChangedEventArgs eventArgs)
        {
            // We're checking whether the client is initialized with _kernel. If it is not, it means we're in a cleanup phase, and we shouldn't access _kernel
            if (_kernel != null && !eventArgs.IsEnabled)
            {
                if (_kernel.WorkflowChangeNotifier.CurrentWorkflowName != WorkflowNameDefinitions.ShortcutsWorkflowName &&
                    _kernel.WorkflowChangeNotifier.CurrentWorkflowName !=
                    WorkflowNameDefinitions.ShortcutsUponFixationWorkflowName)
                {
                    _kernel.TrySetWorkflow(WorkflowNameDefinitions.IdleWorkflowName);
                }
            }
        }

        /// <summary>
        /// Asks the user to confirm before exiting. Yes saves the controller window position and
        /// shuts down; No cancels the close. A sender that is not a Window is ignored and the close
        /// goes ahead.
        /// </summary>
        private void OnUserRequestedControllerWindowClosing(object sender, CancelEventArgs e)
        {
            var window = sender as Window;

            if (window != null)
            {
                // User still wants to shutdown at this point... do we really want to shutdown though?
                MessageBoxResult result = MessageBox.Show(window, (string)FindResource("Controller.ExitConfirmation.Text"), (string)FindResource("Controller.ExitConfirmation.Title"), MessageBoxButton.YesNo, MessageBoxImage.None);

                // Yes... okay then. I'll shutdown
                if (result == MessageBoxResult.Yes)
                {
                    _controllerWindowPositioner?.Save();
                    Shutdown();
                }

                // No... I changed my mind!! lets turn this shutdown around!
                else
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Toggles the taskbar between force-hidden and shown, but only when force-hide is enabled
        /// in settings and the key press was not injected. The toggle runs on the UI dispatcher,
        /// and the controller view model is updated to match.
        /// </summary>
        private void OnForceTaskbarHideHotkeyPressed(object sender, LowLevelKeyboardEventArgs args)
        {
            if (!SettingsStore.Instance.GetValueOrDefault<bool>(GazeSelectionSettings.ForceHideTaskbar) || args.Injected)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_dockedTaskbarWindow.Visibility == Visibility.Visible)
                {
                    _isInForceHideMode = true;
                    // Hides without disabling tasks and without reveal on hover, so only the
                    // hotkey brings the taskbar back.
                    _dockedTaskbarWindow.HideDockWindow(hideAndDisableTasks: false, showOnHoverIfAllowed: false);
                }
                else
                {
                    _isInForceHideMode = false;
                    _dockedTaskbarWindow.ShowDockWindow();
                }

                // must update in model too to get control center checkbox menu item to update.
                if (_controllerViewModel != null)
                {
                    _controllerViewModel.IsTaskbarHiddenUsingForceHide = _isInForceHideMode;
                }
            });
        }

        /// <summary>
        /// Requests from the kernel through the visibility monitor show the taskbar, or hide it
        /// with tasks disabled and no hover reveal.
        /// </summary>
        private void TaskbarVisibilityMonitorOnTaskbarVisibilityChangeRequested(object o, TaskbarVisibilityEventArgs args)
        {
            if (args.IsVisible)
            {
                _dockedTaskbarWindow.ShowDockWindow();
            }
            else
            {
                _dockedTaskbarWindow.HideDockWindow(hideAndDisableTasks: true, showOnHoverIfAllowed:false);
            }
        }

        /// <summary>
        /// Changes the recording level of the existing configuration: true records usage, false
        /// records none.
        /// </summary>
        private void OnGatherStatisticsEnabledChanged(object o, SettingsChangedEventArgs<bool> settingsChangedEventArgs)
        {
            if (_statisticsConfiguration != null)
            {
                var isEnabled = settingsChangedEventArgs.NewValue;
                _statisticsConfiguration.RecordingLevel = isEnabled ? Level.TobiiUsage : Level.None;
                Log.Info("Statistics recording level changed to: " + _statisticsConfiguration.RecordingLevel);
            }
        }

        /// <summary>
        /// Sets the taskbar model's enabled state from eye-tracking availability, but only when the
        /// functions provider exists, a tracker is connected and the model has been created. In
        /// every other case the current state is left unchanged.
        /// </summary>
        private void DetectIfNotCompatibleEyeTrackerConnected()
        {
            if (_eyeAssistFunctionsProvider == null)
            {
                // We never have this information without the Eye Assist version..
                return;
            }

            Log.DebugFormat("DetectIfNotCompatibleEyeTrackerConnected() - IsEyeTrackingAvailable=[{0}]", _eyeAssistFunctionsProvider.IsEyeTrackingAvailable);

            if (!_eyeTrackingDeviceStatusProvider.IsEyeTrackerConnected)
            {
                return;
            }

            if (_model != null)
            {
                _model.IsEnabled = _eyeAssistFunctionsProvider.IsEyeTrackingAvailable;
            }
        }

        /// <summary>
        /// Re-runs the compatibility check on every connect or disconnect. A disconnect leaves the
        /// enabled state as it was, because the check returns when no tracker is connected.
        /// </summary>
        private void OnEyeTrackerConnectedChanged(object sender, EyeTrackerConnectedChangedEventArgs e)
        {
            DetectIfNotCompatibleEyeTrackerConnected();
        }
    }
}
