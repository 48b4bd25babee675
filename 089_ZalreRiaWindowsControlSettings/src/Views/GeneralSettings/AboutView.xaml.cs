using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views.GeneralSettings
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
