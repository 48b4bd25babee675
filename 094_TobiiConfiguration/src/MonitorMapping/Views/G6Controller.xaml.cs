/*
 * Code-behind for a user control that exposes an ImageColor brush as a dependency property. It
 * swaps that brush between the "Unhighlighted" and "Highlighted" entries of its own Resources as
 * the pointer enters and leaves, and it starts out unhighlighted once initialized.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class G6Controller : UserControl
    {
        public G6Controller()
        {
            InitializeComponent();

            // With the control as its own DataContext, bindings in its markup that name no source
            // resolve against properties such as ImageColor.
            DataContext = this;
        }

        /// <summary>
        /// It is registered without metadata, so its default is null until OnInitialized assigns
        /// the unhighlighted brush.
        /// </summary>
        public static readonly DependencyProperty ImageColorProperty =
            DependencyProperty.Register(
                "ImageColor", typeof(SolidColorBrush), typeof(G6Controller));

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
