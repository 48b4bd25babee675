/*
 * Code-behind for a user control with an ImageColor brush dependency property. The brush flips
 * between the "Highlighted" and "Unhighlighted" brushes from the control's own Resources on mouse
 * enter and leave, and it is set to unhighlighted during initialization.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class G6LargeController : UserControl
    {
        public G6LargeController()
        {
            InitializeComponent();

            // The control serves as its own DataContext, so markup bindings that have no explicit
            // source reach ImageColor.
            DataContext = this;
        }

        /// <summary>
        /// No metadata is given, so the value stays null until OnInitialized sets a brush.
        /// </summary>
        public static readonly DependencyProperty ImageColorProperty =
            DependencyProperty.Register(
                "ImageColor", typeof(SolidColorBrush), typeof(G6LargeController));

        public SolidColorBrush ImageColor
        {
            get
            {
                return (SolidColorBrush)GetValue(ImageColorProperty);
            }
            set
            {
                SetValue(ImageColorProperty, value);
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            ImageColor = (SolidColorBrush)Resources["Highlighted"];
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            ImageColor = (SolidColorBrush)Resources["Unhighlighted"];
        }

        private void OnInitialized(object sender, System.EventArgs e)
        {
            ImageColor = (SolidColorBrush)Resources["Unhighlighted"];
        }
    }
}
