using System.Windows.Controls;

namespace ZalreRia.GazePoint.Bootstrapper.Presentation.Views.GuideViews
{
    public partial class InstallationView : UserControl
    {
        public InstallationView()
        {
            InitializeComponent();
        }
    }
}
