using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class PCEye5OnScreen : UserControl
    {
        public PCEye5OnScreen()
        {
            InitializeComponent();
        }
    }
}
