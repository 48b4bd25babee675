using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views.EyeTracking
{
    /// <summary>
    /// Interaction logic for AdvancedView.xaml
    /// </summary>
    public partial class AdvancedView
    {
        /// <summary>
        /// Code-behind only loads the XAML.
        /// </summary>
        public AdvancedView()
        {
            InitializeComponent();
        }
    }
}
