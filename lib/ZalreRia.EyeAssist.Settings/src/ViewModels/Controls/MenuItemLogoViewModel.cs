namespace ZalreRia.EyeAssist.Settings.ViewModels.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using SharedComponents.Localization;
    using SharedComponents.ViewModel;

    /// <summary>
    /// The tile in the settings window's corner naming the group of the page shown: the text of the
    /// group ("Settings.&lt;group&gt;"); hidden on the start page.
    /// </summary>
    public class MenuItemLogoViewModel : PropertyChangedBase
    {
        private readonly ILocalizedResources _localizedResources;
        private string _currentActiveMenuItemName;
        private Visibility _tileVisibility = Visibility.Hidden;
        private string _tileText;
        private Brush _tileBrush;
        private Brush _tileIcon;

        public MenuItemLogoViewModel(ILocalizedResources localizedResources)
        {
            _localizedResources = localizedResources;
            _localizedResources.CultureChanged += (sender, args) => UpdateCurrentTileProperties(CurrentActiveMenuItemName);
        }

        public string CurrentActiveMenuItemName
        {
            get { return _currentActiveMenuItemName; }
            set
            {
                _currentActiveMenuItemName = value;
                NotifyPropertyChanged("CurrentActiveMenuItemName");
            }
        }

        public Visibility TileVisibility
        {
            get { return _tileVisibility; }
            set
            {
                _tileVisibility = value;
                NotifyPropertyChanged("TileVisibility");
            }
        }

        public string TileText
        {
            get { return _tileText; }
            set
            {
                _tileText = value;
                NotifyPropertyChanged("TileText");
            }
        }

        public Brush TileBrush
        {
            get { return _tileBrush; }
            set
            {
                _tileBrush = value;
                NotifyPropertyChanged("TileBrush");
            }
        }

        public Brush TileIcon
        {
            get { return _tileIcon; }
            set
            {
                _tileIcon = value;
                NotifyPropertyChanged("TileIcon");
            }
        }

        public virtual void UpdateCurrentTileProperties(string activeMenuItemName)
        {
            if (string.IsNullOrEmpty(activeMenuItemName))
            {
                return;
            }

            CurrentActiveMenuItemName = activeMenuItemName;
            var separator = activeMenuItemName.IndexOf('.');
            if (separator < 0)
            {
                TileVisibility = Visibility.Hidden;
                return;
            }

            TileVisibility = Visibility.Visible;
            TileText = _localizedResources.GetTranslation("Settings." + activeMenuItemName.Substring(0, separator));
        }
    }
}
