using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views.HelpAndUsage
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML.
        /// </summary>
        public HelpView()
        {
            InitializeComponent();
        }
    }
}
