namespace ZalreRia.EyeAssist.Tutorial.Views.WindowsControl
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Common.View;
    using SharedComponents.DisplayAreaHandling;

    /// <summary>
    /// A tutorial page: its title, its text and, where the page has them, its commands as buttons.
    /// </summary>
    public class TutorialStepView : UserControl
    {
        public TutorialStepView()
            : this(null)
        {
        }

        protected TutorialStepView(string commandName)
        {
            var panel = new StackPanel();
            panel.Children.Add(Bound(new TextBlock { FontSize = 24 }, TextBlock.TextProperty, "Title"));
            panel.Children.Add(Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "Text"));
            if (commandName != null)
            {
                panel.Children.Add(Bound(new Button { Content = "OK" }, Button.CommandProperty, commandName));
            }

            Content = panel;
        }

        private static FrameworkElement Bound(FrameworkElement element, DependencyProperty property, string path)
        {
            element.SetBinding(property, new Binding(path));
            return element;
        }
    }

    public class WindowsControlIntroductionStepView : TutorialStepView
    {
        public WindowsControlIntroductionStepView()
            : base("SkipTutorialCommand")
        {
        }
    }

    public class WindowsControlFinishStepView : TutorialStepView
    {
        public WindowsControlFinishStepView()
            : base("FinishCommand")
        {
        }
    }

    /// <summary>
    /// The tutorial window: the current page, with buttons to step back and forth and to close.
    /// </summary>
    public class WindowsControlTutorialWindow : MaximizedWindowBase
    {
        public WindowsControlTutorialWindow(IEyeTrackedScreenProvider eyeTrackedScreenProvider)
        {
            EyeTrackedScreenProvider = eyeTrackedScreenProvider;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(CommandButton("<", "PreviousCommand"));
            buttons.Children.Add(CommandButton(">", "NextCommand"));
            buttons.Children.Add(CommandButton("X", "CloseCommand"));
            var content = new ContentControl();
            content.SetBinding(ContentProperty, new Binding("CurrentMenuItemContent"));
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(content);
            Content = panel;
        }

        private static Button CommandButton(string text, string command)
        {
            var button = new Button { Content = text };
            button.SetBinding(Button.CommandProperty, new Binding(command));
            return button;
        }
    }
}
