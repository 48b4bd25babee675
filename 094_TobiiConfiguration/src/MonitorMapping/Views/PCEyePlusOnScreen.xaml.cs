/*
 * Code-behind for a user control whose only behavior is loading its XAML markup when constructed.
 */
using System.Windows.Controls;

namespace Tobii.Configuration.MonitorMapping.Views
{
    public partial class PCEyePlusOnScreen : UserControl
    {
        public PCEyePlusOnScreen()
        {
            InitializeComponent();
        }
    }
}
