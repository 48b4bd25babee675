namespace Tobii.GazeSelection.Taskbar.ViewModels
{
    using Tobii.GazeSelection.Common.Settings;
    using ZalreRia.SharedComponents.ViewModel;

    /// <summary>
    /// The splash bar stands where the taskbar will: on its side, as wide.
    /// </summary>
    public class SplashBarViewModel : PropertyChangedBase
    {
        private int _width;
        private TaskbarDockSide _dockSide;

        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                NotifyPropertyChanged(nameof(Width));
            }
        }

        public TaskbarDockSide DockSide
        {
            get { return _dockSide; }
            set
            {
                _dockSide = value;
                NotifyPropertyChanged(nameof(DockSide));
            }
        }
    }
}
