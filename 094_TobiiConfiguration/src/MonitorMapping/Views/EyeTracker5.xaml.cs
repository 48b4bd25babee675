using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for EyeTracker5.xaml
    /// </summary>
    public partial class EyeTracker5 : UserControl
    {
        /// <summary>
        /// Device picture for the setup screens; it has no code logic.
        /// </summary>
        public EyeTracker5()
        {
            InitializeComponent();
        }
    }
}
