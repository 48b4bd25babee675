namespace Tobii.GazeSelection.Core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Tobii.GazeSelection.Common;
    using Tobii.GazeSelection.Common.Application;
    using Tobii.GazeSelection.Common.DisplayAreaHandling;
    using Tobii.GazeSelection.Common.EyeTracking;
    using Tobii.GazeSelection.Common.Feedback;
    using Tobii.GazeSelection.Common.InputArgument;
    using Tobii.GazeSelection.Common.LowLevelHooks;
    using Tobii.GazeSelection.Common.Settings;
    using Tobii.GazeSelection.Common.Triggers;
    using Tobii.GazeSelection.Common.Win8;
    using Tobii.GazeSelection.InputMethods;
    using Tobii.GazeSelection.StateMachine;
    using ZalreRia.SharedComponents.DisplayAreaHandling;
    using ZalreRia.SharedComponents.Localization;
    using ZalreRia.SharedComponents.Utilities;

    /// <summary>
    /// Finds the triggers the kernel offers.
    /// </summary>
    public interface ITriggerLocator
    {
        /// <returns>The trigger, or null when there is none of the kind.</returns>
        ITrigger Locate(TriggerType triggerType);
    }

    /// <summary>
    /// The gaze-selection kernel: one workflow is current at a time, and running it does its job.
    /// </summary>
    public interface IKernel : IDisposable
    {
        string IdleWorkflowName { get; }

        /// <summary>
        /// The workflows the user can select as tasks.
        /// </summary>
        IEnumerable<string> AvailableWorkflows { get; }

        INotifyWorkflowChanged WorkflowChangeNotifier { get; }

        ICoordinateProvider CoordinateProvider { get; }

        IDateTimeProvider DateTimeProvider { get; }

        ITriggerLocator TriggerLocator { get; }

        IDisplayAreaProvider DisplayAreaProvider { get; }

        /// <returns>False for a workflow the kernel does not have.</returns>
        bool TrySetWorkflow(string workflowName);

        void ExecuteWorkflow();

        void SetDefaultWorkflow();
    }

    /// <summary>
    /// The kernel with the workflows Idle, GazeKeyboard, CloseGazeKeyboard and Shortcuts; workflows
    /// may be set and run from any thread. The gaze
    /// keyboard opens docked at the top or the bottom of the display area (KeyboardDockside; any
    /// side but Top docks it at the bottom), as tall as the keyboard size's share of the area.
    /// Triggers are the kernel's coordinate starvation and the ITrigger exports (MEF, keyed by Id)
    /// of the program's entry assembly; the application shutdown trigger returns it to idle. The
    /// switch key runs the current workflow when switch activation is chosen.
    /// </summary>
    public class Kernel : DisposableBase, IKernel, INotifyWorkflowChanged, ITriggerLocator
    {
        private readonly ISettingsStore _settingsStore;
        private readonly ILowLevelHooksWrapper _lowLevelHooksWrapper;
        private readonly InputMethodFactory _inputMethodFactory;
        private readonly CoordinateProvider _coordinateProvider;
        private readonly DisplayAreaProvider _displayAreaProvider;
        private readonly CoordinateStarvationTrigger _coordinateStarvationTrigger;
        private readonly Dictionary<string, Action> _workflows;
        private readonly Lazy<ITrigger> _applicationShutdownTrigger;
        private IInputMethod _inputMethod;

        /// <remarks>
        /// The input arguments reader, resources, display plane, activation feedback, interaction
        /// controller, restartable application, taskbar visibility monitor and engine client serve
        /// the mouse and zoom workflows, which this kernel does not have.
        /// </remarks>
        public Kernel(Dispatcher dispatcher, IInputArgumentsReader inputArgumentsReader, LocalizedResourceManager resourceManager, ISettingsStore settingsStore,
                      IGazeDataProvider gazeDataProvider, InputMethodFactory inputMethodFactory, IDisplayPlaneProvider displayPlaneProvider,
                      ILowLevelHooksWrapper lowLevelHooksWrapper, IEyeTrackedScreenProvider eyeTrackedScreenProvider, IActivationFeedbackProvider activationFeedbackProvider,
                      IInteractionController interactionController, IRestartable restartable, ITaskbarVisibilityMonitor taskbarVisibilityMonitor,
                      IEyeTrackingEngineClient eyeTrackingEngineClient)
        {
            _settingsStore = settingsStore;
            _lowLevelHooksWrapper = lowLevelHooksWrapper;
            _inputMethodFactory = inputMethodFactory;
            DateTimeProvider = new DateTimeProvider();
            _coordinateProvider = new CoordinateProvider(gazeDataProvider);
            _displayAreaProvider = new DisplayAreaProvider(eyeTrackedScreenProvider);
            _coordinateStarvationTrigger = new CoordinateStarvationTrigger(
                _coordinateProvider,
                lowLevelHooksWrapper,
                settingsStore.GetValueOrDefault(GazeSelectionSettings.CoordinateStarvationTriggerTimeout),
                DateTimeProvider,
                new DispatcherTimerRefreshPump(TimeSpan.FromMilliseconds(100)));
            _applicationShutdownTrigger = new Lazy<ITrigger>(() => LocateExportedTrigger("ApplicationShutdownTrigger"));

            _workflows = new Dictionary<string, Action>
            {
                { WorkflowNameDefinitions.IdleWorkflowName, () => { } },
                { WorkflowNameDefinitions.GazeKeyboardWorkflowName, OpenKeyboard },
                { WorkflowNameDefinitions.CloseGazeKeyboardWorkflowName, CloseKeyboard },
                { WorkflowNameDefinitions.ShortcutsWorkflowName, () => WorkflowPresentation.Instance.SetShortcutsOpen(true) }
            };
            CurrentWorkflowName = IdleWorkflowName;

            var applicationShutdownTrigger = _applicationShutdownTrigger.Value;
            if (applicationShutdownTrigger != null)
            {
                applicationShutdownTrigger.Triggered += OnApplicationShutdownTriggered;
            }

            CreateInputMethod();
            settingsStore.RegisterSettingsChangedListener(GazeSelectionSettings.ActivationMethod, (sender, args) => CreateInputMethod());
        }

        public event EventHandler<CurrentWorkflowChangedEventArgs> CurrentWorkflowChanged;

        public event EventHandler<WorkflowExecutedEventArgs> WorkflowExecuted;

        public string IdleWorkflowName
        {
            get { return WorkflowNameDefinitions.IdleWorkflowName; }
        }

        public string CurrentWorkflowName { get; private set; }

        public IEnumerable<string> AvailableWorkflows
        {
            get { return new[] { WorkflowNameDefinitions.GazeKeyboardWorkflowName, WorkflowNameDefinitions.ShortcutsWorkflowName }; }
        }

        public INotifyWorkflowChanged WorkflowChangeNotifier
        {
            get { return this; }
        }

        public ICoordinateProvider CoordinateProvider
        {
            get { return _coordinateProvider; }
        }

        public IDateTimeProvider DateTimeProvider { get; private set; }

        public ITriggerLocator TriggerLocator
        {
            get { return this; }
        }

        public IDisplayAreaProvider DisplayAreaProvider
        {
            get { return _displayAreaProvider; }
        }

        /// <summary>
        /// The key of the user's switch (switch activation).
        /// </summary>
        public Key KeyboardSwitchKey
        {
            get
            {
                Key key;
                return Enum.TryParse(_settingsStore.GetValueOrDefault(GazeSelectionSettings.KeyboardSwitchTriggerKey), out key) ? key : Key.Space;
            }
        }

        /// <summary>
        /// Keys kept for the switch buttons of EyeMobile Plus and I-Series devices (F13, F14).
        /// </summary>
        public Key KeyboardSwitchKeyEyeMobilePlusAndISeriesOne
        {
            get { return Key.F13; }
        }

        public Key KeyboardSwitchKeyEyeMobilePlusAndISeriesTwo
        {
            get { return Key.F14; }
        }

        public bool TrySetWorkflow(string workflowName)
        {
            bool isChanged;
            lock (_workflows)
            {
                if (workflowName == null || !_workflows.ContainsKey(workflowName))
                {
                    return false;
                }

                isChanged = workflowName != CurrentWorkflowName;
                CurrentWorkflowName = workflowName;
            }

            if (isChanged)
            {
                CurrentWorkflowChanged?.Invoke(this, new CurrentWorkflowChangedEventArgs(workflowName));
            }

            return true;
        }

        public void ExecuteWorkflow()
        {
            var workflowName = CurrentWorkflowName;
            _workflows[workflowName]();
            WorkflowExecuted?.Invoke(this, new WorkflowExecutedEventArgs(workflowName));
        }

        public void SetDefaultWorkflow()
        {
            TrySetWorkflow(IdleWorkflowName);
        }

        public ITrigger Locate(TriggerType triggerType)
        {
            switch (triggerType)
            {
                case TriggerType.CoordinateStarvation:
                    return _coordinateStarvationTrigger;
                case TriggerType.ApplicationShutdown:
                    return _applicationShutdownTrigger.Value;
                default:
                    return null;
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (_applicationShutdownTrigger.Value != null)
            {
                _applicationShutdownTrigger.Value.Triggered -= OnApplicationShutdownTriggered;
            }

            _inputMethod?.Dispose();
            _coordinateStarvationTrigger.Dispose();
            _coordinateProvider.Dispose();
            _displayAreaProvider.Dispose();
        }

        private static ITrigger LocateExportedTrigger(string id)
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                return null;
            }

            var container = new CompositionContainer(new AssemblyCatalog(entryAssembly));
            return container.GetExports<ITrigger, IDictionary<string, object>>()
                            .Where(export => export.Metadata.TryGetValue("Id", out var exportId) && Equals(exportId, id))
                            .Select(export => export.Value)
                            .FirstOrDefault();
        }

        private void CreateInputMethod()
        {
            if (_inputMethod != null)
            {
                _inputMethod.Activated -= OnInputMethodActivated;
                _inputMethod.Dispose();
            }

            _inputMethod = _inputMethodFactory.Create(_lowLevelHooksWrapper, KeyboardSwitchKey);
            _inputMethod.Activated += OnInputMethodActivated;
        }

        private void OnInputMethodActivated(object sender, EventArgs e)
        {
            ExecuteWorkflow();
        }

        private void OnApplicationShutdownTriggered(object sender, TriggeredEventArgs e)
        {
            TrySetWorkflow(IdleWorkflowName);
        }

        private void OpenKeyboard()
        {
            var area = _displayAreaProvider.PixelBounds;
            var height = area.Height * (int)_settingsStore.GetValueOrDefault(GazeSelectionSettings.KeyboardSize) / 100;
            var top = _settingsStore.GetValueOrDefault(GazeSelectionSettings.KeyboardDockside) == KeyboardDockSide.Top ? area.Top : area.Bottom - height;
            WorkflowPresentation.Instance.OpenKeyboard(
                new Rect(area.Left, top, area.Width, height),
                _settingsStore.GetValueOrDefault(GazeSelectionSettings.CloseKeyboardOnEnterClick));
        }

        /// <summary>
        /// Closing the keyboard ends in idle.
        /// </summary>
        private void CloseKeyboard()
        {
            WorkflowPresentation.Instance.CloseKeyboard();
            TrySetWorkflow(IdleWorkflowName);
        }
    }
}
