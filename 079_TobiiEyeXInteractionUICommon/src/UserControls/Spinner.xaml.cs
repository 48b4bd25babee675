/*
 * Code-behind for a spinner user control. It loads its XAML and exposes a SpinnerBrush dependency
 * property whose default is black.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tobii.EyeX.Interaction.UI.Common.UserControls
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class Spinner : UserControl
    {
        public static readonly DependencyProperty SpinnerBrushProperty =
            DependencyProperty.Register("SpinnerBrush", typeof (Brush), typeof (Spinner),
                                        new PropertyMetadata(Brushes.Black));

        public Spinner()
        {
            // Loads the XAML markup, which must happen before any named parts of the control are
            // used.
            InitializeComponent();
        }

        public Brush SpinnerBrush
        {
            get { return (Brush) GetValue(SpinnerBrushProperty); }
            set { SetValue(SpinnerBrushProperty, value); }
        }
    }
}
