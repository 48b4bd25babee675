using System.Windows.Controls;

namespace ZalreRia.GazePoint.Bootstrapper.Presentation.Views.GuideViews
{
    public partial class LicenseView : UserControl
    {
        public LicenseView()
        {
            InitializeComponent();
        }
    }
}
