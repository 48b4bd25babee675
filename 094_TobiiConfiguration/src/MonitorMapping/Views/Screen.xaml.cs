/*
 * Defines a user control with two bindable boolean dependency properties, ShowLeftArrow and
 * ShowRightArrow, both false by default. Callers or bindings set them, and the constructor only
 * loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for Screen.xaml
    /// </summary>
    public partial class Screen : UserControl
    {
        /// <summary>
        /// These are registered as dependency properties so they can take part in binding, styling
        /// and animation. The CLR wrappers below must only call GetValue and SetValue, because WPF
        /// bindings write the property directly and skip the wrappers.
        /// </summary>
        public static readonly DependencyProperty ShowLeftArrowProperty = DependencyProperty.Register(
            "ShowLeftArrow", typeof (bool), typeof (Screen), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty ShowRightArrowProperty = DependencyProperty.Register(
            "ShowRightArrow", typeof (bool), typeof (Screen), new PropertyMetadata(default(bool)));

        public bool ShowLeftArrow
        {
            get { return (bool) GetValue(ShowLeftArrowProperty); }
            set { SetValue(ShowLeftArrowProperty, value); }
        }

        public bool ShowRightArrow
        {
            get { return (bool) GetValue(ShowRightArrowProperty); }
            set { SetValue(ShowRightArrowProperty, value); }
        }

        public Screen()
        {
            InitializeComponent();
        }
    }
}
