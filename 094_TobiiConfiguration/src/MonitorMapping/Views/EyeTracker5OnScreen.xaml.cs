/*
 * Code-behind for the EyeTracker5OnScreen view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for EyeTracker5OnScreen.xaml
    /// </summary>
    public partial class EyeTracker5OnScreen : UserControl
    {
        public EyeTracker5OnScreen()
        {
            InitializeComponent();
        }
    }
}
