/*
 * A spinning busy indicator whose animation runs only while it is shown. The constructor
 * subscribes to IsVisibleChanged, and each change starts or stops the "Spinner" storyboard from
 * the control's XAML resources. SpinnerBrush is a dependency property, black by default, so the
 * XAML can bind the spinner's colour to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Application = System.Windows.Application;
using UserControl = System.Windows.Controls.UserControl;

namespace Tobii.EyeX.Branding.Controls
{
    /// <summary>
    /// Interaction logic for Spinner.xaml
    /// </summary>
    public partial class Spinner : UserControl
    {
        public static readonly DependencyProperty SpinnerBrushProperty = DependencyProperty.Register(
            "SpinnerBrush",
            typeof(Brush),
            typeof(Spinner),
            new PropertyMetadata(Brushes.Black));

        public Spinner()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent so that the resources the handler looks up
            // already exist.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        public Brush SpinnerBrush
        {
            get
            {
                return (Brush)GetValue(SpinnerBrushProperty);
            }
            set
            {
                SetValue(SpinnerBrushProperty, value);
            }
        }

        /// <summary>
        /// The switch reads the control's own Visibility property, not the IsVisible value carried
        /// in the event arguments.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var spinnerAnimations = ((Storyboard)Resources["Spinner"]);
            switch (Visibility)
            {
                case Visibility.Visible:
                    // Begin restarts the storyboard from its start each time the spinner becomes
                    // Visible.
                    spinnerAnimations.Begin();
                    break;
                case Visibility.Hidden:
                    spinnerAnimations.Stop();
                    break;
                case Visibility.Collapsed:
                    spinnerAnimations.Stop();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
