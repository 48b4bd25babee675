/*
 * A WPF window whose Rectangle fill can be set to any color and restored to a default brush, which
 * is parsed once from a hex string when the window is created.
 */
using System.Windows;
using System.Windows.Media;

namespace  Tobii.EyeX.Interaction.Modules.Pointers.Views
{
    public partial class PreviewWindowView : Window
    {
        SolidColorBrush defaultBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#a5b1c2");
        public PreviewWindowView()
        {
            InitializeComponent();
        }

        public void UpdateColor(Color color)
        {
            Rectangle.Fill = new SolidColorBrush(color);
        }

        public void ResetColor()
        {
            Rectangle.Fill = defaultBrush;
        }
    }
}
