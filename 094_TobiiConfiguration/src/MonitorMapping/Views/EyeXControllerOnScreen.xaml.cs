/*
 * Code-behind for a user control whose markup InitializeComponent loads; it has no other logic.
 */
using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class EyeXControllerOnScreen : UserControl
    {
        public EyeXControllerOnScreen()
        {
            InitializeComponent();
        }
    }
}
