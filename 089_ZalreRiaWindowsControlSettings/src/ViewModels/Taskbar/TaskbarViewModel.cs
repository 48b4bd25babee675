/*
 * Backs the taskbar settings page: taskbar size, gaze and switch auto-hide, maximizing expandable
 * tasks, the track-status display, the global activation method and per-task visibility. Most
 * properties read and write the SettingsProvider directly, and provider change events are
 * marshalled onto the UI dispatcher so the page follows changes made elsewhere. Task visibility is
 * parsed once from an Id:Boolean list into TaskViewModel items. A visibility change on any item
 * rewrites the whole list in order and keeps IsLeftClickTaskVisible in step. The tasks panel is
 * created on first open with this object as its data context, and closing only hides it.
 */
using ZalreRia.WindowsControl.Settings.ViewModels.Taskbar.Tasks;
using ZalreRia.WindowsControl.Settings.Views.Taskbar;
using ZalreRia.EyeAssist.Client;
using ZalreRia.EyeAssist.Client.Interaction;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Client.Taskbar;
using ZalreRia.EyeAssist.Common;
using ZalreRia.EyeAssist.Foundation.Utilities;
using ZalreRia.EyeAssist.Menus;
using ZalreRia.EyeAssist.Menus.MenuItems;
using ZalreRia.SharedComponents.DisplayAreaHandling;
using ZalreRia.SharedComponents.Extensions;
using ZalreRia.SharedComponents.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace ZalreRia.WindowsControl.Settings.ViewModels.Taskbar
{
    public sealed class TaskbarViewModel : MenuItem
    {
        #region Private Fields 
        /// <summary>
        /// Id of the task whose visibility also drives IsLeftClickTaskVisible and, through it, the
        /// CanExecute of ToggleMaximizeLeftClickCommand.
        /// </summary>
        private const String LeftClickTaskId = "LeftClick";

        private readonly IEyeTrackedScreenProvider _eyeTrackedScreenProvider;
        /// <summary>
        /// Null until the panel is first opened; after that it is kept and reused by every later
        /// open and close.
        /// </summary>
        private TasksView _tasksView;
        private ActivationMethod _globalActivationMethod;
        private TaskbarSize _taskbarSize;
        private Boolean _isLeftClickTaskVisible;

        private ClientLog _log;
        #endregion

        #region Constructors

        public TaskbarViewModel(string name,
                                IMenuController menuController,
                                Dictionary<string, string> tabs,
                                SettingsProvider settingsProvider,
                                SharedComponents.Localization.ILocalizedResources localizedResources,
                                IEyeTrackedScreenProvider eyeTrackedScreenProvider,
                                ClientLog clientLog)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            _eyeTrackedScreenProvider = eyeTrackedScreenProvider;
            _log = clientLog;

            Tabs = tabs;

            // The private setter writes the normalized method back, so a stored None becomes
            // DwellControl in the provider at construction.
            SetActivationMethod(this.SettingsProvider.GlobalActivationMethod);

            // TaskbarSize compares with its field, which still holds its default value here, so
            // the provider is rewritten only when its stored size differs from that default.
            TaskbarSize = this.SettingsProvider.WindowsControlTaskbarSize;
            // These two setters have no equality check, so construction writes the same values
            // back to the provider and raises notifications.
            IsGazeAutoHideEnabled = this.SettingsProvider.WindowsControlGazeAutoHideTaskbar;
            IsSwitchAutoHideEnabled = this.SettingsProvider.WindowsControlSwitchAutoHideTaskbar;

            SettingsProvider.GlobalActivationMethodChanged += OnGlobalActivationMethodChanged;
            SettingsProvider.WindowsControlTaskbarSizeChanged += WindowsControlTaskbarSizeChanged;
            SettingsProvider.WindowsControlGazeAutoHideTaskbarChanged += WindowsControlGazeAutoHideTaskbarChanged;
            SettingsProvider.WindowsControlSwitchAutoHideTaskbarChanged += WindowsControlSwitchAutoHideTaskbarChanged;
            SettingsProvider.WindowsControlShowTrackStatusInTaskbarChanged += WindowsControlShowTrackStatusInTaskbarChanged;

            MaximizeExpandableTasks = this.SettingsProvider.WindowsControlMaximizeExpandableTasks;

            Tasks = ParseTaskVisibilities(this.SettingsProvider.WindowsControlTaskVisibility);
            // False when no LeftClick entry exists; otherwise it takes the visibility of that
            // entry.
            IsLeftClickTaskVisible = Tasks.Any(t => t.Id == LeftClickTaskId) && Tasks.First(t => t.Id == LeftClickTaskId).IsVisible;

            OpenTasksPanelCommand = new Command(OpenTasksPanelAction, o => true);
            CloseTasksPanelCommand = new Command(CloseTasksPanelAction, o => true);
            // Can run only while the LeftClick task is visible; both toggle commands hand
            // execution to ElementActivationUtilities.ToggleControl.
            ToggleMaximizeLeftClickCommand = new Command(ElementActivationUtilities.ToggleControl, o => IsLeftClickTaskVisible);
            ToggleShowTrackStatusInTaskbarCommand = new Command(ElementActivationUtilities.ToggleControl, o => true);
        }
        #endregion

        #region Properties

        public static bool IsColorChangeSupported
        {
            get
            {
                return Environment.OSVersion.HasWindows8Capabilities();
            }
        }
        public ICommand OpenTasksPanelCommand { get; private set; }

        public ICommand CloseTasksPanelCommand { get; private set; }

        public ICommand ToggleMaximizeLeftClickCommand { get; private set; }

        public ICommand ToggleShowTrackStatusInTaskbarCommand { get; private set; }

        public ActivationMethod GlobalActivationMethod
        {
            get
            {
                return _globalActivationMethod;
            }
            private set
            {
                _globalActivationMethod = value;
                SettingsProvider.GlobalActivationMethod = _globalActivationMethod;
                NotifyPropertyChanged("GlobalActivationMethod");
            }
        }

        /// <summary>
        /// The equality check means that a size-changed event carrying the value already held
        /// neither writes the provider nor notifies.
        /// </summary>
        public TaskbarSize TaskbarSize
        {
            get
            {
                return _taskbarSize;
            }
            set
            {
                if (_taskbarSize != value)
                {
                    _taskbarSize = value;
                    SettingsProvider.WindowsControlTaskbarSize = _taskbarSize;
                    NotifyPropertyChanged("TaskbarSize");
                }
            }
        }

        /// <summary>
        /// There is no field and no equality check, so every set writes the provider, including
        /// sets made by the change handler with the value it has just received.
        /// </summary>
        public Boolean IsGazeAutoHideEnabled
        {
            get
            {
                return SettingsProvider.WindowsControlGazeAutoHideTaskbar;
            }
            set
            {
                SettingsProvider.WindowsControlGazeAutoHideTaskbar = value;
                NotifyPropertyChanged("IsGazeAutoHideEnabled");
            }

        }

        public Boolean IsSwitchAutoHideEnabled
        {
            get
            {
                return SettingsProvider.WindowsControlSwitchAutoHideTaskbar;
            }
            set
            {
                SettingsProvider.WindowsControlSwitchAutoHideTaskbar = value;
                NotifyPropertyChanged("IsSwitchAutoHideEnabled");
            }
        }

        public ObservableCollection<TaskViewModel> Tasks
        {
            get;
            private set;
        }

        public Boolean MaximizeExpandableTasks
        {
            get
            {
                return SettingsProvider.WindowsControlMaximizeExpandableTasks;
            }
            set
            {
                if (SettingsProvider.WindowsControlMaximizeExpandableTasks != value)
                {
                    SettingsProvider.WindowsControlMaximizeExpandableTasks = value;
                    NotifyPropertyChanged(() => MaximizeExpandableTasks);
                }
            }
        }

        public Boolean IsLeftClickTaskVisible
        {
            get
            {
                return _isLeftClickTaskVisible;
            }
            set
            {
                if (_isLeftClickTaskVisible != value)
                {
                    _isLeftClickTaskVisible = value;
                    NotifyPropertyChanged(() => IsLeftClickTaskVisible);
                }
            }
        }

        public Boolean ShowTrackStatusInTaskbar
        {
            get
            {
                return SettingsProvider.WindowsControlShowTrackStatusInTaskbar;
            }
            set
            {
                if (SettingsProvider.WindowsControlShowTrackStatusInTaskbar != value)
                {
                    SettingsProvider.WindowsControlShowTrackStatusInTaskbar = value;
                    NotifyPropertyChanged(() => ShowTrackStatusInTaskbar);
                }
            }
        }

        #endregion

        #region Event Handlers
        private void WindowsControlTaskbarSizeChanged(object sender, SettingsChangedEventArgs<TaskbarSize> e)
        {
            Application.Current.Dispatcher.Invoke(() => TaskbarSize = e.NewValue);
        }

        private void WindowsControlGazeAutoHideTaskbarChanged(object sender, SettingsChangedEventArgs<Boolean> e)
        {
            Application.Current.Dispatcher.Invoke(() => IsGazeAutoHideEnabled = e.NewValue);
        }

        private void WindowsControlSwitchAutoHideTaskbarChanged(object sender, SettingsChangedEventArgs<Boolean> e)
        {
            Application.Current.Dispatcher.Invoke(() => IsSwitchAutoHideEnabled = e.NewValue);
        }

        /// <summary>
        /// Only notifies: the getter reads the provider, which already holds the new value, so
        /// assigning the value would be skipped by the setter's equality check.
        /// </summary>
        private void WindowsControlShowTrackStatusInTaskbarChanged(object sender, SettingsChangedEventArgs<Boolean> e)
        {
            Application.Current.Dispatcher.Invoke(() => NotifyPropertyChanged(() => ShowTrackStatusInTaskbar));
        }

        private void OnGlobalActivationMethodChanged(object sender, SettingsChangedEventArgs<ActivationMethod> e)
        {
            Application.Current.Dispatcher.Invoke(() => SetActivationMethod(e.NewValue));
        }
        #endregion

        #region Private Methods
        private void SetActivationMethod(ActivationMethod activationMethod)
        {
            if (activationMethod == ActivationMethod.None)
            {
                activationMethod = ActivationMethod.DwellControl;    // Set to standard if None
            }

            GlobalActivationMethod = activationMethod;
        }

        /// <summary>
        /// Entries are separated by ';' and each id is separated from its Boolean by ':', the
        /// format that UpdateVisibilitySetting writes. Each parsed key becomes one TaskViewModel
        /// with that visibility.
        /// </summary>
        private ObservableCollection<TaskViewModel> ParseTaskVisibilities(String visibilities)
        {
            var taskViewModels = new ObservableCollection<TaskViewModel>();

            var visibilitiesDictionary = new KeyValuePairParser(';', ':', _log).ParseKeyValuePairsWithBooleanValues(visibilities);

            foreach (var visibilityId in visibilitiesDictionary.Keys)
            {
                // IsVisible is set in the initializer before the handler is attached, so building
                // the list does not rewrite the setting.
                var taskViewModel = new TaskViewModel(visibilityId) { IsVisible = visibilitiesDictionary[visibilityId] };

                taskViewModel.IsVisibleChanged += OnTaskVisibleChanged;

                taskViewModels.Add(taskViewModel);
            }

            return taskViewModels;
        }

        /// <summary>
        /// Any task toggle updates the LeftClick flag when needed and then always rewrites the full
        /// visibility string.
        /// </summary>
        private void OnTaskVisibleChanged(object sender, EventArgs e)
        {
            var changedModel = sender as TaskViewModel;

            if (changedModel != null && changedModel.Id == LeftClickTaskId)
            {
                IsLeftClickTaskVisible = changedModel.IsVisible;
            }

            this.UpdateVisibilitySetting();
        }

        private void UpdateVisibilitySetting()
        {
            var visibilities = string.Empty;

            // Keep current order.
            foreach (var task in Tasks)
            {
                // A separator is added only after something has been written, so the first entry
                // has none. Example: LeftClick visible followed by a hidden task X gives
                // "LeftClick:True;X:False", and an empty list stores an empty string.
                if (!string.IsNullOrWhiteSpace(visibilities))
                {
                    visibilities += ";";
                }
                visibilities += task.Id + ":" + task.IsVisible;
            }

            this.SettingsProvider.WindowsControlTaskVisibility = visibilities;
        }

        private void OpenTasksPanelAction(object parameter)
        {

            // Created once, owned by the main window and bound to this view model, so the panel
            // works on the same Tasks collection.
            if (_tasksView == null)
            {
                _tasksView = new TasksView(_eyeTrackedScreenProvider)
                   {
                       Owner = Application.Current.MainWindow,
                       DataContext = this
                   };
            }

            _tasksView.Show();
        }

        private void CloseTasksPanelAction(object parameter)
        {
           // Hides instead of closing and leaves _tasksView set, so the next open shows the same
           // instance; a close before any open does nothing.
           if (_tasksView != null)
           {
               _tasksView.Hide();
           }
        }

        #endregion
    }
}
