using System.Windows;
using System.Windows.Input;
using Tobii.GazeSelection.Common.DisplayAreaHandling;
using Tobii.GazeSelection.Common.EyeTracking;
using Tobii.GazeSelection.Common.Settings;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Utilities;
using ZalreRia.SharedComponents.ViewModel;

namespace Tobii.GazeSelection.Startup.Controller
{
    /// <summary>
    /// The controller (control center): calibrate, allow the force-hide hotkey, and show whether the
    /// taskbar is force-hidden.
    /// </summary>
    public class ControllerViewModel : PropertyChangedBase
    {
        private readonly ISettingsStore _settingsStore;
        private WindowState _windowState;
        private bool _isTaskbarHiddenUsingForceHide;

        public ControllerViewModel(ILocalizedResources localizedResources, IEyeTrackingEngineClient eyeTrackingEngineClient, ISettingsStore settingsStore, IDisplayAreaProvider displayAreaProvider)
        {
            _settingsStore = settingsStore;
            Title = localizedResources.GetTranslation("Application.WindowsControl.Name");
            CalibrateCommand = new Command(parameter => eyeTrackingEngineClient.Calibrate(), parameter => true);
        }

        public string Title { get; private set; }

        public ICommand CalibrateCommand { get; private set; }

        public WindowState WindowState
        {
            get { return _windowState; }
            set
            {
                _windowState = value;
                NotifyPropertyChanged(nameof(WindowState));
            }
        }

        public bool IsForceHideEnabled
        {
            get { return _settingsStore.GetValueOrDefault(GazeSelectionSettings.ForceHideTaskbar); }
            set { _settingsStore.StoreValue(GazeSelectionSettings.ForceHideTaskbar, value); }
        }

        public bool IsTaskbarHiddenUsingForceHide
        {
            get { return _isTaskbarHiddenUsingForceHide; }
            set
            {
                _isTaskbarHiddenUsingForceHide = value;
                NotifyPropertyChanged(nameof(IsTaskbarHiddenUsingForceHide));
            }
        }
    }
}
