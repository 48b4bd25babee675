namespace ZalreRia.EyeAssist.ConfigurationGuide.Views
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Common.View;
    using Menus;
    using SharedComponents.DisplayAreaHandling;

    /// <summary>
    /// A guide page: its title (the translation "ConfigurationGuide.&lt;page&gt;.Title" put in the
    /// application's resources), a line of state and, below, the footer's Back and Next buttons.
    /// </summary>
    public class ConfigurationGuidePageView : UserControl
    {
        protected ConfigurationGuidePageView(string pageName, string statePath, string commandPath)
        {
            var panel = new StackPanel();
            var title = new TextBlock { FontSize = 24 };
            title.SetResourceReference(TextBlock.TextProperty, "ConfigurationGuide." + pageName + ".Title");
            panel.Children.Add(title);
            if (statePath != null)
            {
                var state = new CheckBox { IsEnabled = false };
                state.SetBinding(ToggleButtonIsChecked, new Binding(statePath) { Mode = BindingMode.OneWay });
                panel.Children.Add(state);
            }

            if (commandPath != null)
            {
                panel.Children.Add(Button(commandPath, "..."));
            }

            var footer = new StackPanel { Orientation = Orientation.Horizontal };
            footer.SetBinding(VisibilityProperty, new Binding("IsFooterVisible") { Converter = new BooleanToVisibilityConverter() });
            footer.Children.Add(Button("PreviousCommand", "<"));
            footer.Children.Add(Button("NextCommand", ">"));
            panel.Children.Add(footer);
            Content = panel;
        }

        private static DependencyProperty ToggleButtonIsChecked
        {
            get { return System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty; }
        }

        private static Button Button(string commandPath, string text)
        {
            var button = new Button { Content = text };
            button.SetBinding(System.Windows.Controls.Button.CommandProperty, new Binding(commandPath));
            return button;
        }
    }

    public class PageNotFoundView : ConfigurationGuidePageView
    {
        public PageNotFoundView()
            : base("None", null, null)
        {
        }
    }

    public class EyeTrackerView : ConfigurationGuidePageView
    {
        public EyeTrackerView()
            : base("EyeTracker", "IsEyeTrackerConnected", null)
        {
        }
    }

    public class DisplaySetupView : ConfigurationGuidePageView
    {
        public DisplaySetupView()
            : base("DisplaySetup", "CanContinue", "StartDisplaySetupCommand")
        {
        }
    }

    public class CalibrationDoneView : ConfigurationGuidePageView
    {
        public CalibrationDoneView()
            : base("CalibrationDone", null, null)
        {
        }
    }

    /// <summary>
    /// The guide's window: it shows the current page, is shown with the menu and hidden when the menu is
    /// hidden or closed; its close button asks the menu's close command.
    /// </summary>
    public class MainWindow : MaximizedWindowBase
    {
        public MainWindow(IEyeTrackedScreenProvider eyeTrackedScreenProvider)
        {
            EyeTrackedScreenProvider = eyeTrackedScreenProvider;
            var close = new Button { Content = "X", HorizontalAlignment = HorizontalAlignment.Right };
            close.SetBinding(Button.CommandProperty, new Binding("CloseCommand"));
            var content = new ContentControl();
            content.SetBinding(ContentProperty, new Binding("CurrentMenuItemContent"));
            var panel = new DockPanel();
            DockPanel.SetDock(close, Dock.Top);
            panel.Children.Add(close);
            panel.Children.Add(content);
            Content = panel;
            SetBinding(IsEnabledProperty, new Binding("IsEnabled"));
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldMenu = e.OldValue as MenuBase;
            if (oldMenu != null)
            {
                oldMenu.PropertyChanged -= OnMenuPropertyChanged;
            }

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
            }
            else
            {
                Hide();
            }
        }
    }
}
