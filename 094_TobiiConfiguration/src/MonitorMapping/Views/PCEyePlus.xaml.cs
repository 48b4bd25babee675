/*
 * Code-behind for a user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class PCEyePlus : UserControl
    {
        public PCEyePlus()
        {
            InitializeComponent();
        }
    }
}
