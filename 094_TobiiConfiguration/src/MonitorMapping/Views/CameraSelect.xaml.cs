/*
 * Code-behind for the CameraSelect view. It loads its XAML layout and gives UI automation a
 * CalibrationViewAutomationPeer in place of the default peer.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Tobii.Configuration.Common.Presentation;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for CameraSelect.xaml
    /// </summary>
    public partial class CameraSelect : UserControl
    {
        public CameraSelect()
        {
            InitializeComponent();
        }
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CalibrationViewAutomationPeer(this);
        }

    }
}
