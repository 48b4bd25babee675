/*
 * Code-behind for the EyeXController view. It exposes an ImageColor brush that switches between
 * two resource brushes on mouse enter and leave, starting from the unhighlighted one.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Tobii.Configuration.Common.Presentation;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for EyeXController.xaml
    /// </summary>
    public partial class EyeXController : UserControl
    {
        public EyeXController()
        {
            InitializeComponent();
            // Binding to itself lets the XAML reach ImageColor without naming an element.
            this.DataContext = this;
        }

        /// <summary>
        /// A dependency property, so bound elements update whenever the hover handlers swap the
        /// brush.
        /// </summary>
        public static readonly DependencyProperty ImageColorProperty =
            DependencyProperty.Register("ImageColor", typeof(SolidColorBrush), typeof(EyeXController));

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
            this.ImageColor = (SolidColorBrush)this.Resources["Highlighted"];
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.ImageColor = (SolidColorBrush)this.Resources["Unhighlighted"];
        }

        /// <summary>
        /// Sets the starting brush when the control initializes, so the image is coloured before
        /// any mouse movement.
        /// </summary>
        private void OnInitialized(object sender, EventArgs e)
        {
            this.ImageColor = (SolidColorBrush)this.Resources["Unhighlighted"];
        }
    }
}
