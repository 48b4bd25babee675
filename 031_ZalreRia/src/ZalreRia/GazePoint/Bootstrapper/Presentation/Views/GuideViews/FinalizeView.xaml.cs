using System.Windows.Controls;

namespace ZalreRia.GazePoint.Bootstrapper.Presentation.Views.GuideViews
{
    public partial class FinalizeView : UserControl
    {
        public FinalizeView()
        {
            InitializeComponent();
        }
    }
}
