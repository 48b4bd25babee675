/*
 * Code-behind for a user control that only loads its markup.
 */
using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class G6OnScreen : UserControl
    {
        public G6OnScreen()
        {
            InitializeComponent();
        }
    }
}
