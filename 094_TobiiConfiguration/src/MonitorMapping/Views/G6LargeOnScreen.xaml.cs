/*
 * Code-behind for a user control whose only work is loading its markup.
 */
using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class G6LargeOnScreen : UserControl
    {
        public G6LargeOnScreen()
        {
            InitializeComponent();
        }
    }
}
