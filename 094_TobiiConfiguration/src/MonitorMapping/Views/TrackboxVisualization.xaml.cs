/*
 * Code-behind for a user control; the constructor only loads the XAML layout and adds no behavior
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Tobii.Configuration.MonitorMapping.ViewModels;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for TrackboxVisualization.xaml
    /// </summary>
    public partial class TrackboxVisualization : UserControl
    {
        public TrackboxVisualization()
        {
            InitializeComponent();
        }
    }
}
