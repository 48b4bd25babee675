/*
 * Exposes the map area of one external window to the gaze-interaction framework as a single
 * interactor that can be panned and zoomed. WMI process-start and process-stop watchers record the
 * process id of MapsProcessFullName and clear the agent's state when that process exits.
 * IsThereMapsProcess links that id to a window handle among those it is given, then
 * FindMapInteractor locates the map pane through UI Automation and builds the interactor. Pan and
 * zoom callbacks from the interactor's behaviors, and the Space, PageUp and PageDown key triggers
 * read from the input history, are turned into emulated pan runs, mouse-wheel zooms or commands
 * sent to the window. Several throttled invokers postpone the follow-up work after automation
 * events and key presses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Input.Generic;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Input.Runners;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Maps
{
    /// <summary>
    /// Window agent for the map application; it holds at most one interactor, in _elementsCache,
    /// which is rebuilt whenever the map pane's bounds change.
    /// </summary>
    internal class MapsWindowAgent : WindowInteractorAgent
    {
        private readonly IGenericPanRunnerFactory _genericPanRunnerFactory;
        private readonly User32Facade _user32Facade;
        private readonly IInputEmulationProvider _inputEmulationProvider;
        /// <summary>
        /// Asks UI Automation to cache BoundingRectangle on the elements it finds, because
        /// UpdateMapInteractor reads the bounds from element.Cached.
        /// </summary>
        private readonly CacheRequest _cacheRequest;
        private readonly IZoomRunner _zoomRunner;
        private const string SettingsPaneAutomationId = "SettingsScrollViewer";
        private const string SidePanelClassName = "ListView";
        private const string MapPaneAutomationId = "MapControl";        
        private const string MapsProcessName = "Maps.Windows";
        private const string MapsProcessFullName = "Maps.Windows.exe";        
        private const string PanShortcut = "Space";
        private const string ZoomInShortcut = "PageDown";
        private const string ZoomOutShortcut = "PageUp";               
        
        private readonly KeyInputTriggerBase _zoomInTrigger;
        private readonly IInputEngine _inputEngine;
        private readonly IThrottledInvoker _checkSidePanelOpenedDelay;
        private readonly IThrottledInvoker _updateMapInteractorSizeDelay;
        private readonly IThrottledInvoker _tryFindMapsProcessDelay;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly KeyInputTriggerBase _startPanTrigger;        
        private readonly KeyInputTriggerBase _stopPanTrigger;
        private readonly IThrottledInvoker _startPanDelay;
        private readonly IUserSettings _userSettings;
        private readonly ICommandSender _commandSender;
        private readonly IThrottledInvoker _stopPanDelay;
        private readonly IGazeManager _gazeManager;
        private readonly WindowCommandSender _windowCommandSender;
        private readonly IWindowLocator _windowLocator;
        private readonly ICursorConcealManager _cursorConcealManager;
        private readonly ICursorPositionManager _cursorPositionManager;
        
        /// <summary>
        /// Handle of the window whose process id matched _mapsProcessId; IntPtr.Zero while no such
        /// window has been found.
        /// </summary>
        private nint _mapsWindowHandle;
        /// <summary>
        /// Parent of _mapsWindowHandle. This is the handle compared with the foreground window
        /// before acting on a key, and the root whose subtree gets the automation event handlers.
        /// </summary>
        private nint _mapsParentWindowHandle;
        /// <summary>
        /// Replaced as a whole under _elementsCacheLock and never changed in place, so a list
        /// already returned to a caller stays the same.
        /// </summary>
        private IEnumerable<WindowsCoreInteractor> _elementsCache;
        private AutomationElementWrapper _mapAreaElement;
        private WindowsCoreInteractor _mapInteractor;
        private PannableBehavior _scrollBehavior;
        private InteractorZoomExtensions.ZoomBehavior _zoomBehavior;
        private GenericPanRunner _scrollPanRunner;  
        /// <summary>
        /// True only between StartPan and StopPan; while it is false, OnPan ignores continuous pan
        /// velocities.
        /// </summary>
        private bool _isPanning;
        private AutomationElementWrapper _mapsRootElement;
        /// <summary>
        /// False while a side panel or the settings pane is open, or when no root element exists;
        /// while it is false, the agent returns no interactors and ignores the zoom and start-pan
        /// keys.
        /// </summary>
        private bool _isInteractionEnabled;
        /// <summary>
        /// Set for one second after a failed lookup, so that IsThereMapsProcess does not rescan
        /// windows on every call.
        /// </summary>
        private bool _waitForTryFindMapsProcess;
        private readonly object _elementsCacheLock = new object();  
        private KeyInputTriggerBase _zoomOutTrigger;
        /// <summary>
        /// Process id reported by the WMI start event; 0 while the process is not known to be
        /// running.
        /// </summary>
        private uint _mapsProcessId;
        private ManagementEventWatcher _processStartEvent;
        private ManagementEventWatcher _processStopEvent;

        public override IEnumerable<WindowsCoreInteractor> Interactors
        {
            get { return _elementsCache; }
        }

        public override nint WindowHandle
        {
            get { return _mapsWindowHandle; }
        }

        /// <summary>
        /// The agent counts as suspended whenever no map pane element has been found, for example
        /// before discovery or after the process has closed.
        /// </summary>
        public override bool IsSuspended
        {
            get { return _mapAreaElement == null; }
        }

        /// <summary>
        /// All collaborators are injected. Only the trigger, zoom runner and WMI watcher setup
        /// happens here.
        /// </summary>
        public MapsWindowAgent(User32Facade user32Facade, IInputEmulationProvider inputEmulationProvider, IInputEngine inputEngine, IGenericPanRunnerFactory genericPanRunnerFactory, IThrottledInvoker startPanDelay, IUserSettings userSettings, ICommandSender commandSender, IThrottledInvoker stopPanDelay, IGazeManager gazeManager, IThrottledInvoker checkSidePanelOpenedDelay, IThrottledInvoker updateMapInteractorSizeDelay, IThrottledInvoker tryFindMapsProcessDelay, IEyeTrackingScreenProvider eyeTrackingScreenProvider, IWindowLocator windowLocator, ICursorConcealManager cursorConcealManager, ICursorPositionManager cursorPositionManager, WindowCommandSender windowCommandSender) : base("MapsAgent")
        {
            _user32Facade = user32Facade;
            _inputEmulationProvider = inputEmulationProvider;
            _inputEngine = inputEngine;
            _genericPanRunnerFactory = genericPanRunnerFactory;
            _startPanDelay = startPanDelay;
            _userSettings = userSettings;
            _commandSender = commandSender;
            _stopPanDelay = stopPanDelay;
            _gazeManager = gazeManager;
            _checkSidePanelOpenedDelay = checkSidePanelOpenedDelay;
            _updateMapInteractorSizeDelay = updateMapInteractorSizeDelay;
            _tryFindMapsProcessDelay = tryFindMapsProcessDelay;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _windowLocator = windowLocator;
            _cursorConcealManager = cursorConcealManager;
            _cursorPositionManager = cursorPositionManager;
            _windowCommandSender = windowCommandSender;
            _mapsWindowHandle = IntPtr.Zero;
            _mapsProcessId = 0;
            _elementsCache = new List<WindowsCoreInteractor>();

            _cacheRequest = new CacheRequest();
            _cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);

            // Must come after _userSettings is assigned, because CreateMouseWheelRunner reads the
            // zoom deltas from the settings.
            _zoomRunner = CreateMouseWheelRunner();
            CreateBehaviors();
            
            // Space both starts and ends a pan: one trigger fires when the key is pressed and the
            // other when it is released.
            _startPanTrigger = new ShortcutData(PanShortcut).CreateTrigger(ButtonState.Pressed);
            _stopPanTrigger = new ShortcutData(PanShortcut).CreateTrigger(ButtonState.Released);
            // Zoom fires when PageDown or PageUp is released, not when it is pressed.
            _zoomInTrigger = new ShortcutData(ZoomInShortcut).CreateTrigger(ButtonState.Released);
            _zoomOutTrigger = new ShortcutData(ZoomOutShortcut).CreateTrigger(ButtonState.Released);

            _isPanning = false;
            _waitForTryFindMapsProcess = false;

            // The start query filters on the process name. The stop query has no filter, so
            // WaitForMapsProcessEnded has to compare process ids itself.
            const string processStart = @"SELECT * FROM Win32_ProcessStartTrace WHERE ProcessName = '" + MapsProcessFullName + @"'";
            const string processStop = @"SELECT * FROM Win32_ProcessStopTrace";
            _processStartEvent = new ManagementEventWatcher(processStart);
            _processStopEvent = new ManagementEventWatcher(processStop);
        }

        /// <summary>
        /// Returns the whole cache whatever searchRectangle is. An empty list comes back when the
        /// target window is not among windowHandles, when interaction is disabled, or when the
        /// cache is empty.
        /// </summary>
        public override IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle)
        {
            // IsThereMapsProcess is evaluated first and may, as a side effect, find the window and
            // build the interactor.
            if (!IsThereMapsProcess(windowHandles) || !_isInteractionEnabled)
            {
                return new List<WindowsCoreInteractor>();
            }
            lock (_elementsCacheLock)
            {
                if (_elementsCache.Any())
                {
                    return _elementsCache;
                }
            }
            return new List<WindowsCoreInteractor>();
        }

        /// <summary>
        /// Searches the current cache under the lock; it returns null when no interactor has the
        /// given id, which includes every call made while the process is not running.
        /// </summary>
        public override WindowsCoreInteractor GetInteractorById(string id)
        {
            lock (_elementsCacheLock)
            {
                return _elementsCache.FirstOrDefault(t => t.Id == id);
            }
        }

        public override void OnProcessAgentRegistered(int processId)
        {
        }

        public override void OnProcessAgentUnregistered(int processId)
        {
        }

        /// <summary>
        /// Blocks a thread-pool thread until the next WMI start event. On a match it records the
        /// process id and starts waiting for that process to stop. A ManagementException is logged,
        /// and no further wait is started after it.
        /// </summary>
        private Task WaitForMapsProcessStarted()
        {
            return Task.Run(() =>
            {
                try
                {
                    var e = _processStartEvent.WaitForNextEvent();
                    // The query already filters by name; this comparison checks the name again
                    // before the id is stored.
                    if (string.Equals(e.Properties["ProcessName"].Value.ToString(), MapsProcessFullName))
                    {
                        _mapsProcessId = Convert.ToUInt32(e.Properties["ProcessID"].Value);
                        WaitForMapsProcessEnded();
                        this.LogDebug("Maps Feature: Maps Process Started");
                    }
                }
                catch (ManagementException exc)
                {
                    this.LogError("WaitForMapsProcessStarted: " + exc.Message, exc);
                }
            });
        }

        /// <summary>
        /// Blocks until any process stops. If the stopped process is the tracked one, it clears the
        /// agent's state and goes back to waiting for a start; otherwise it waits again. Each round
        /// runs as a new task that nobody awaits.
        /// </summary>
        private Task WaitForMapsProcessEnded()
        {
            return Task.Run(() =>
            {
                var e = _processStopEvent.WaitForNextEvent();
                var closedProcessId = Convert.ToUInt32(e.Properties["ProcessID"].Value);
                if (closedProcessId == _mapsProcessId)
                {
                    _mapsProcessId = 0;
                    this.LogDebug("Maps Feature: Maps Process Closed");
                    OnMapsProcessClosed();
                    // Together with the call in WaitForMapsProcessStarted, this forms an endless
                    // start/stop cycle that keeps watching for the process across restarts.
                    WaitForMapsProcessStarted();
                }
                else
                {
                    WaitForMapsProcessEnded();
                }
            });
        }

        /// <summary>
        /// Continuous gaze panning calls OnPan, and discrete steps call OnStep. Zoom gestures go to
        /// OnZoomIn and OnZoomOut.
        /// </summary>
        private void CreateBehaviors()
        {
            _scrollBehavior = new PannableBehavior
            {
                AvailableDirections = PanDirection.All,
                Profile = PanningProfile.Radial
            }.WhenPan(OnPan)
                .WhenStep(OnStep);
            
            _zoomBehavior = new InteractorZoomExtensions.ZoomBehavior();
            _zoomBehavior.WhenZoomIn(OnZoomIn);
            _zoomBehavior.WhenZoomOut(OnZoomOut);
        }

        /// <summary>
        /// Acts only while a pan started by StartPan is in progress and continuous panning is
        /// enabled in the settings.
        /// </summary>
        private void OnPan(string interactorid, double velocityx, double velocityy)
        {
            if(!_isPanning || _scrollPanRunner == null || !_userSettings.WindowsCore.Maps.ContiniousPanEnabled)
            {
                return;
            }
            var velocity = new Vector2(velocityx, velocityy);
            // The velocity is negated before it is passed on. For example, (3, -2) becomes (-3,
            // 2).
            _scrollPanRunner.Pan(-velocity, _mapInteractor.Bounds, _mapsWindowHandle);
        }

        /// <summary>
        /// PanningEnd is sent before the guard below, so it goes out even when there is no runner
        /// or no map element.
        /// </summary>
        private void OnStep(string interactorid, double stepx, double stepy, double duration)
        {
            _commandSender.SendActionCommandAsync(ActionType.PanningEnd);

            if (_scrollPanRunner == null || _mapAreaElement == null)
            {
                return;
            }
            var step = new Vector2(stepx, stepy);
            try
            {
                // Gives the map pane focus before the emulated jump, which runs over the map
                // interactor's bounds for the given duration.
                _mapAreaElement.SetFocus();
                _scrollPanRunner.Jump(-step, _mapInteractor.Bounds, _mapsWindowHandle, duration);
            }
            catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (ElementNotAvailableException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
        }
        
        /// <summary>
        /// Does nothing until IsThereMapsProcess has set _mapsWindowHandle.
        /// </summary>
        private void FindMapInteractor()
        {
            if (_mapsWindowHandle == IntPtr.Zero)
            {
                return;
            }
            
            try
            {
                _mapsRootElement = AutomationElementWrapper.FromHandleWithoutCache(_mapsWindowHandle);
                var mapsParentRootElement = AutomationElementWrapper.FromHandleWithoutCache(_mapsParentWindowHandle);

                // Only direct children of the window's root element are searched, using the cache
                // request so the bounds come back cached.
                _mapAreaElement = _mapsRootElement.FindFirst(
                    TreeScope.Children,
                    new PropertyCondition(AutomationElementWrapper.AutomationIdProperty, MapPaneAutomationId),
                    _cacheRequest);

                // If either element is missing, no handlers are registered and no interactor is
                // built, so the agent stays suspended.
                if (_mapAreaElement == null || mapsParentRootElement == null)
                    return;

                // Handlers watch the parent's whole subtree, so changes to panels and to layout
                // anywhere in the window can trigger a new check of the panels or a recalculation
                // of the bounds.
                Automation.Automation.AddStructureChangedEventHandler(mapsParentRootElement, TreeScope.Subtree, OnStructureChangedEvent);
                Automation.Automation.AddAutomationPropertyChangedEventHandler(mapsParentRootElement, 
                    TreeScope.Subtree,
                    OnBoundingRectanglePropertyChanged,
                    AutomationElementWrapper.BoundingRectangleProperty);

                // Must run before the pan runner is created, because the runner is given
                // _mapInteractor.Bounds and its center.
                UpdateMapInteractor(_mapAreaElement);
                _isPanning = false;
                _scrollPanRunner = _genericPanRunnerFactory.Create(_mapInteractor.Bounds.Center, _mapInteractor.Bounds, _mapsWindowHandle, true, false);
                // Sets _isInteractionEnabled for the first time right after discovery, without
                // waiting for a structure event.
                CheckSidePanelsOpened();

            }
            catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (ElementNotAvailableException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
        }

        /// <summary>
        /// Every bounds change restarts the throttled invoker with a 100 ms delay, and
        /// OnBoundingRectangleChanged runs through it instead of directly on the automation event
        /// thread.
        /// </summary>
        private void OnBoundingRectanglePropertyChanged(object sender, AutomationPropertyChangedEventArgs e)
        {
            _updateMapInteractorSizeDelay.Reset();
            _updateMapInteractorSizeDelay.Trigger(OnBoundingRectangleChanged, 100, TriggerMethod.ResetAndTrigger);
        }

        /// <summary>
        /// Structure changes are handled the same way: CheckSidePanelsOpened is scheduled through
        /// its own throttled invoker with a 100 ms delay.
        /// </summary>
        private void OnStructureChangedEvent(object sender, AutomationEventArgs e)
        {
            _checkSidePanelOpenedDelay.Reset();
            _checkSidePanelOpenedDelay.Trigger(CheckSidePanelsOpened, 100, TriggerMethod.ResetAndTrigger);
        }

        /// <summary>
        /// Interaction is enabled only when the root has no direct child whose class name is
        /// ListView and none with the settings pane automation id. If an exception occurs, the
        /// previous value of the flag is kept.
        /// </summary>
        private void CheckSidePanelsOpened()
        {
            try
            {
                if (_mapsRootElement == null)
                {
                    _isInteractionEnabled = false;
                    return;
                }

                var sidePanelElement = _mapsRootElement.FindFirst(
                    TreeScope.Children,
                    new PropertyCondition(AutomationElementWrapper.ClassNameProperty, SidePanelClassName),
                        _cacheRequest);

                var settingsPaneElement = _mapsRootElement.FindFirst(
                    TreeScope.Children,
                    new PropertyCondition(AutomationElementWrapper.AutomationIdProperty, SettingsPaneAutomationId),
                        _cacheRequest);

                _isInteractionEnabled = sidePanelElement == null && settingsPaneElement == null;
            }
            catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (ElementNotAvailableException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
        }

        /// <summary>
        /// Refreshes the cached bounds of the known map element and rebuilds the interactor from
        /// them.
        /// </summary>
        private void OnBoundingRectangleChanged()
        {
            try
            {
                if (_mapAreaElement == null)
                {
                    return;
                }
                var element = _mapAreaElement.GetUpdatedCache(_cacheRequest);
                UpdateMapInteractor(element);
            }
            catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (ElementNotAvailableException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
        }

        /// <summary>
        /// Each call creates a new interactor with both behaviors attached and swaps in a fresh
        /// one-element list.
        /// </summary>
        private void UpdateMapInteractor(IAutomationElementWrapper mapAreaElement)
        {
            try
            {
                if (mapAreaElement == null)
                {
                    return;
                }
                _mapInteractor = CreateInteractor((Rectangle)mapAreaElement.Cached.BoundingRectangle, _mapsWindowHandle, null, null);
                _mapInteractor.AddBehavior(_scrollBehavior);
                _mapInteractor.AddBehavior(_zoomBehavior);
                lock (_elementsCacheLock)
                {
                    _elementsCache = new List<WindowsCoreInteractor> { _mapInteractor };
                }
            }
            catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (ElementNotAvailableException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
        }

        /// <summary>
        /// The zoom region is taken from the settings-driven parameters. Example: bounds (100, 200,
        /// 1000, 800) with config (0.05, 0.05, 0.85, 0.95) give (150, 240, 850, 760).
        /// </summary>
        private void OnZoomIn(string arg1, Vector2 eyePosition)
        {
            try
            {
                if (_mapAreaElement == null)
                {
                    return;
                }
                var region = GetPreferedRegion(_mapInteractor.Bounds, new Rectangle(0.05, 0.05, 0.85, 0.95));
                _mapAreaElement.SetFocus();
                _zoomRunner.Zoom(region, eyePosition, ZoomDirection.ZoomIn, _userSettings.WindowsCore.Maps.AnimationSteps, _userSettings.WindowsCore.Maps.MoveToCenterAmount);
            }
            catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (ElementNotAvailableException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
        }

        /// <summary>
        /// Unlike zooming in, this uses fixed values of 20 animation steps and a center-move amount
        /// of 1, and a region width fraction of 0.9 instead of 0.85.
        /// </summary>
        private void OnZoomOut(string arg1, Vector2 eyePosition)
        {
            try
            {
                if (_mapAreaElement == null)
                {
                    return;
                }

	            const int animationSteps = 20;
	            const double moveToCenterAmount = 1;
				var region = GetPreferedRegion(_mapInteractor.Bounds, new Rectangle(0.05, 0.05, 0.9, 0.95));
                _mapAreaElement.SetFocus();
				_zoomRunner.Zoom(region, eyePosition, ZoomDirection.ZoomOut, animationSteps, moveToCenterAmount);
            }
            catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (ElementNotAvailableException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
        }

        /// <summary>
        /// Returns true when the known window is among windowIds. It returns false while the
        /// one-second backoff is active, and also when a window is known but absent, or no process
        /// id has been recorded; those two cases start a new backoff.
        /// </summary>
        private bool IsThereMapsProcess(IEnumerable<IntPtr> windowIds)
        {
            try
            {
                if (windowIds.Contains(_mapsWindowHandle))
                {
                    return true;
                }

                if (_waitForTryFindMapsProcess)
                {
                    return false;
                }

                // From here on, _mapsWindowHandle is zero and a process id is known, so the loop
                // below looks for a window that belongs to that process.
                if (_mapsWindowHandle != IntPtr.Zero || _mapsProcessId == 0)
                {
                    _waitForTryFindMapsProcess = true;
                    _tryFindMapsProcessDelay.Trigger(
                        () =>
                        {
                            _waitForTryFindMapsProcess = false;
                        }, 1000, TriggerMethod.ResetAndTrigger);
                    return false;
                }

                foreach (var handle in windowIds)
                {
                    uint processId;
                    // A thread id of 0 means the lookup failed for that handle, so that handle is
                    // skipped.
                    var threadId = _user32Facade.GetWindowThreadProcessId(handle, out processId);
                    if (threadId != 0 && processId == _mapsProcessId)
                    {
                        _mapsWindowHandle = handle;
                        _mapsParentWindowHandle = _user32Facade.GetParent(_mapsWindowHandle);
                        FindMapInteractor();
                        // The key handler is subscribed only after a window has been bound, and
                        // OnMapsProcessClosed unsubscribes it.
                        _inputEngine.InputHistoryUpdated += OnInputHistoryUpdated;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Works through each input-history update. The stop-pan trigger is checked before the
        /// interaction-enabled guard, so releasing Space still ends a pan even when a panel has
        /// opened.
        /// </summary>
        private void OnInputHistoryUpdated(object sender, InputHistoryEventArgs e)
        {
            if (_mapInteractor == null)
                return;
            
            if (_stopPanTrigger.Update(e.History))
            {
                // Cancels any StartPan that is still pending, so a short press of Space never sets
                // _isPanning.
                _startPanDelay.Reset();
                if (_isPanning)
                {
                    _commandSender.SendActionCommandAsync(ActionType.PanningEnd);
                    // StopPan runs only after the configured stop delay, which lets a final
                    // continuous movement finish.
                    _stopPanDelay.Trigger(StopPan, _userSettings.WindowsCore.Maps.MapsStopPanDelayMs,
                        TriggerMethod.ResetAndTrigger);
                }
                else if (_isInteractionEnabled)
                {
                    var foregroundWindow = _user32Facade.GetForegroundWindow();
                    if (foregroundWindow != _mapsParentWindowHandle)
                    {
                        _commandSender.SendActionCommandAsync(ActionType.PanningEnd);
                        return;
                    }
                    // A release that was not part of a continuous pan becomes a single step pan,
                    // and only when the window's parent is in the foreground.
                    _windowCommandSender.StepPan(_mapsWindowHandle);                    
                }
            }

	        if (!_isInteractionEnabled)
	        {
		        return;
	        }
			
            if (_zoomInTrigger.Update(e.History))
            {
				var foregroundWindow = _user32Facade.GetForegroundWindow();
				// Returning here also skips the zoom-out and start-pan triggers for this history
				// update; the same applies to the later foreground checks.
				if (foregroundWindow != _mapsParentWindowHandle)
				{
					return;
				}

				_windowCommandSender.ZoomIn(_mapsWindowHandle);                
            }

            if (_zoomOutTrigger.Update(e.History))
			{
				var foregroundWindow = _user32Facade.GetForegroundWindow();
				if (foregroundWindow != _mapsParentWindowHandle)
				{
					return;
				}
				_windowCommandSender.ZoomOut(_mapsWindowHandle);
            }
            
            if (_startPanTrigger.Update(e.History))
            {
				var foregroundWindow = _user32Facade.GetForegroundWindow();
				if (foregroundWindow != _mapsParentWindowHandle)
				{
					return;
				}

				// StartPan is scheduled after the configured delay only when continuous panning is
				// enabled. BeginPan is sent either way.
				if (_userSettings.WindowsCore.Maps.ContiniousPanEnabled)
                {
                    _startPanDelay.Trigger(StartPan, _userSettings.WindowsCore.Maps.MapsStartPanDelayMs, TriggerMethod.ResetAndTrigger);
                }
                _windowCommandSender.BeginPan(_mapsWindowHandle);
            }
        }

        /// <summary>
        /// Clears the panning flag so OnPan stops forwarding velocities, then stops any running pan
        /// runner.
        /// </summary>
        private void StopPan()
        {
            _isPanning = false;
            _scrollPanRunner?.Stop();
        }

        /// <summary>
        /// Focuses the map pane before the flag is set, so an exception from SetFocus leaves
        /// _isPanning false.
        /// </summary>
        private void StartPan()
        {
            try
            {
                if (_mapAreaElement == null)
                {
                    return;
                }
                _mapAreaElement.SetFocus();
                _isPanning = true;
            } catch (UnauthorizedAccessException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (ElementNotAvailableException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                this.LogWarning("Maps Feature: Handled Exception - " + e.Message);
            }
        }

        /// <summary>
        /// Runs on a WMI watcher thread. It clears the elements and the handle so that IsSuspended
        /// becomes true and IsThereMapsProcess can bind a new window, cancels every pending delayed
        /// action, and detaches the key handler.
        /// </summary>
        private void OnMapsProcessClosed()
        {
            _mapAreaElement = null;
            _mapsRootElement = null;
            _mapsWindowHandle = IntPtr.Zero;
            _mapInteractor = null;
            _startPanDelay.Reset();
            _scrollPanRunner?.Stop();
            _checkSidePanelOpenedDelay.Reset();
            _updateMapInteractorSizeDelay.Reset();
            _stopPanDelay.Reset();
            _inputEngine.InputHistoryUpdated -= OnInputHistoryUpdated;
        }

        /// <summary>
        /// The wheel deltas are read from the settings once, at construction, so later changes to
        /// the settings do not affect this runner.
        /// </summary>
        private IZoomRunner CreateMouseWheelRunner()
        {
            var mouseZoomConfig = new MouseWheelZoom
            {
                ZoomInDelta = _userSettings.WindowsCore.Maps.MouseZoomInDelta,
                ZoomOutDelta = _userSettings.WindowsCore.Maps.MouseZoomOutDelta
            };
            return new MouseWheelZoomRunner(mouseZoomConfig, _inputEmulationProvider.Mouse, _cursorConcealManager, _cursorPositionManager);
        }

        /// <summary>
        /// Builds a touch-pinch zoom runner whose zoom-in and zoom-out gestures use different start
        /// radii and settings-driven pinch modifiers.
        /// </summary>
        private IZoomRunner CreateTouchZoomRunner()
        {
            var touchZoomInConfig = new PinchGestureConfig
            {
                PinchModifier = _userSettings.WindowsCore.Maps.TouchZoomInDelta,
                StartRadiusPx = 48
            };
            var touchZoomOutConfig = new PinchGestureConfig
            {
                PinchModifier = _userSettings.WindowsCore.Maps.TouchZoomOutDelta,
                StartRadiusPx = 128
            };
            var zoomConfig = new PanAndPinchZoom
            {
                ZoomInConfig = touchZoomInConfig,
                ZoomOutConfig = touchZoomOutConfig
            };
            return new TouchInjectionZoomRunner(zoomConfig, _inputEmulationProvider, _eyeTrackingScreenProvider);
        }

        /// <summary>
        /// Scales and offsets the bounds by fractions of their own size; an empty config returns
        /// the bounds unchanged.
        /// </summary>
        private Rectangle GetPreferedRegion(Rectangle originalBounds, Rectangle config)
        {
            if (config == Rectangle.Empty)
            {
                return originalBounds;
            }
            var regionBounds = originalBounds;
            regionBounds.X += regionBounds.Width * config.X;
            regionBounds.Y += regionBounds.Height * config.Y;
            regionBounds.Width *= config.Width;
            regionBounds.Height *= config.Height;
            return regionBounds;
        }
    }
}
