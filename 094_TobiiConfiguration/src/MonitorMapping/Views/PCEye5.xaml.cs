using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class PCEye5 : UserControl
    {
        public PCEye5()
        {
            InitializeComponent();
        }
    }
}
