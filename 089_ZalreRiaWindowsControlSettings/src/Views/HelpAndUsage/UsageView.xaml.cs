using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views.HelpAndUsage
{
    /// <summary>
    /// Interaction logic for UsageView.xaml
    /// </summary>
    public partial class UsageView
    {
        /// <summary>
        /// Code-behind only loads the XAML.
        /// </summary>
        public UsageView()
        {
            InitializeComponent();
        }
    }
}
