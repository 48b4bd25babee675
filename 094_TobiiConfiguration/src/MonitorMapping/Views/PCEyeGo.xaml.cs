using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class PCEyeGo : UserControl
    {
        public PCEyeGo()
        {
            InitializeComponent();
        }
    }
}
