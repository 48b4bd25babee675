using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Bootstrapper.Presentation.Views.GuideViews
{
    public partial class FinalizeView : UserControl
    {
        public FinalizeView()
        {
            InitializeComponent();
        }
    }
}
