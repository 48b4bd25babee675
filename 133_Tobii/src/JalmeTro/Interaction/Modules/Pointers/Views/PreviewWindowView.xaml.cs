/*
 * Code-behind for a preview window whose rectangle can be tinted with any color and later restored
 * to a default brush parsed once from a hex string.
 */
using System.Windows;
using System.Windows.Media;

namespace Tobii.JalmeTro.Interaction.Modules.Pointers.Views
{
    /// <summary>
    /// Interaction logic for PreviewWindowView.xaml
    /// </summary>
    public partial class PreviewWindowView : Window
    {

        private SolidColorBrush defaultBrush = (SolidColorBrush) new BrushConverter().ConvertFrom("#a5b1c2");
             
        public PreviewWindowView()
        {
            InitializeComponent();    
        }

        public void UpdateColor(Color color)
        {
            // Each call creates a new brush instead of changing the shared default one.
            Rectangle.Fill = new SolidColorBrush(color);
        }

        public void ResetColor()
        {
            Rectangle.Fill = defaultBrush;
        }

    }
}
