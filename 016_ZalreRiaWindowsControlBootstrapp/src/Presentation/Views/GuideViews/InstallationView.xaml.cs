using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Bootstrapper.Presentation.Views.GuideViews
{
    public partial class InstallationView : UserControl
    {
        public InstallationView()
        {
            InitializeComponent();
        }
    }
}
