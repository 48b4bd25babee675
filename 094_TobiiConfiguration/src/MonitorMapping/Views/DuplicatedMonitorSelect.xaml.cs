/*
 * Code-behind for choosing among duplicated monitors. It loads its XAML layout, uses a
 * CalibrationViewAutomationPeer, and forwards each combo box selection to a shared command.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Tobii.Configuration.Common.Presentation;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for DuplicatedMonitorSelect.xaml
    /// </summary>
    public partial class DuplicatedMonitorSelect : UserControl
    {
        public DuplicatedMonitorSelect()
        {
            InitializeComponent();
        }
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CalibrationViewAutomationPeer(this);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Expects each item to be a KeyValuePair of string and IScreen. It passes the screen's
            // MonitorInstanceId, or null when the pair has no screen, as the command parameter.
            Commands.DuplicatedMonitorSelected.Execute(((System.Collections.Generic.KeyValuePair<string, Common.DisplayUtils.IScreen>)(((ComboBox)sender).SelectedItem)).Value?.MonitorInstanceId, null);
        }
    }
}
