namespace ZalreRia.EyeAssist.ConfigurationGuide.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Common.View;
    using SharedComponents.DisplayAreaHandling;

    /// <summary>
    /// Asks whether to close the guide: Yes ends the dialog with true, No with false.
    /// </summary>
    public class ConfirmCloseWindow : MaximizedWindowBase
    {
        private readonly StackPanel _buttons = new StackPanel { Orientation = Orientation.Horizontal };

        public ConfirmCloseWindow(IEyeTrackedScreenProvider eyeTrackedScreenProvider)
        {
            EyeTrackedScreenProvider = eyeTrackedScreenProvider;
            var text = new TextBlock();
            text.SetResourceReference(TextBlock.TextProperty, "ConfigurationGuide.ConfirmClose.Text");
            _buttons.Children.Add(Answer("Yes", true));
            _buttons.Children.Add(Answer("No", false));
            var panel = new StackPanel();
            panel.Children.Add(text);
            panel.Children.Add(_buttons);
            Content = panel;
        }

        /// <summary>
        /// Whether the guide allows closing by gaze here (the page's CanCloseWithGaze).
        /// </summary>
        public bool IsGazeEnabled { get; set; }

        private Button Answer(string text, bool result)
        {
            var button = new Button { Content = text };
            button.Click += (sender, args) => DialogResult = result;
            return button;
        }
    }
}
