namespace ZalreRia.EyeAssist.Settings.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Common.View;
    using Menus;
    using SharedComponents.DisplayAreaHandling;
    using ViewModels.Controls;

    /// <summary>
    /// A start-page tile: activating it opens the page <see cref="MenuItemName"/> (through the page's
    /// TransitionCommand); its text is the page group's title.
    /// </summary>
    public class Tile : Button
    {
        public static readonly DependencyProperty MenuItemNameProperty =
            DependencyProperty.Register("MenuItemName", typeof(string), typeof(Tile), new PropertyMetadata(null));

        public string MenuItemName
        {
            get { return (string)GetValue(MenuItemNameProperty); }
            set { SetValue(MenuItemNameProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            var menuItem = DataContext as Menus.MenuItems.MenuItem;
            if (menuItem != null && MenuItemName != null)
            {
                menuItem.TransitionCommand.Execute(MenuItemName);
            }
        }
    }

    /// <summary>
    /// The settings window: the group tile and the current page; shown and hidden with the menu, and
    /// closing it hides the menu.
    /// </summary>
    public class SettingsWindow : MaximizedWindowBase
    {
        public SettingsWindow(IEyeTrackedScreenProvider eyeTrackedScreenProvider, MenuItemLogoViewModel logo)
        {
            EyeTrackedScreenProvider = eyeTrackedScreenProvider;
            var tile = new TextBlock { DataContext = logo };
            tile.SetBinding(TextBlock.TextProperty, new Binding("TileText"));
            tile.SetBinding(VisibilityProperty, new Binding("TileVisibility"));
            var content = new ContentControl();
            content.SetBinding(ContentProperty, new Binding("CurrentMenuItemContent"));
            var panel = new DockPanel();
            DockPanel.SetDock(tile, Dock.Top);
            panel.Children.Add(tile);
            panel.Children.Add(content);
            Content = panel;
            DataContextChanged += OnDataContextChanged;
            Closing += (sender, args) =>
            {
                var menu = DataContext as MenuBase;
                if (menu != null && menu.IsVisible)
                {
                    args.Cancel = true;
                    menu.HideMenu();
                }
            };
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var menu = e.NewValue as MenuBase;
            if (menu != null)
            {
                menu.PropertyChanged += OnMenuPropertyChanged;
            }
        }

        private void OnMenuPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsVisible")
            {
                return;
            }

            if (((MenuBase)sender).IsVisible)
            {
                Show();
                Activate();
            }
            else
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// A settings page made of a list of its values and its commands.
    /// </summary>
    public class SettingsPageView : UserControl
    {
        protected SettingsPageView(string listPath, string selectedPath, params string[] commandPaths)
        {
            var panel = new StackPanel();
            var list = new ListBox();
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(listPath));
            list.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(selectedPath));
            panel.Children.Add(list);
            foreach (var commandPath in commandPaths)
            {
                var button = new Button { Content = commandPath.Replace("Command", string.Empty) };
                button.SetBinding(Button.CommandProperty, new Binding(commandPath));
                panel.Children.Add(button);
            }

            Content = panel;
        }
    }

    public class CalibrationView : SettingsPageView
    {
        public CalibrationView()
            : base("Profiles", "ActiveProfile", "RecalibrateCommand", "CreateProfileCommand")
        {
        }
    }

    public class FeedbackView : SettingsPageView
    {
        public FeedbackView()
            : base("DwellFeedbackTypes", "DwellFeedbackType")
        {
        }
    }
}
