namespace ZalreRia.EyeAssist.Common.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A button drawn as its text only (no background or border until it has focus or gaze).
    /// </summary>
    public class TextGhostControl : Button
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextGhostControl), new PropertyMetadata(null, (d, e) => ((TextGhostControl)d).Content = e.NewValue));

        public TextGhostControl()
        {
            Background = null;
            BorderBrush = null;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
