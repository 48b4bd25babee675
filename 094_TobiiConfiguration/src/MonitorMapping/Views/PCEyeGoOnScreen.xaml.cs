using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class PCEyeGoOnScreen : UserControl
    {
        public PCEyeGoOnScreen()
        {
            InitializeComponent();
        }
    }
}
