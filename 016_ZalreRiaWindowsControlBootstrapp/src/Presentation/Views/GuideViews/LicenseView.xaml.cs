using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Bootstrapper.Presentation.Views.GuideViews
{
    public partial class LicenseView : UserControl
    {
        public LicenseView()
        {
            InitializeComponent();
        }
    }
}
