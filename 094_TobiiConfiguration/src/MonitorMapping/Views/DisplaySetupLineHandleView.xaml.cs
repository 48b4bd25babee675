/*
 * Code-behind for the line handle view. On mouse hover it recolours the centre line and the arrow
 * head together, taking both brushes from the control's own resources.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Input;

namespace Tobii.Configuration.MonitorMapping.Views
{

    /// <summary>
    /// Interaction logic for DisplaySetupLineHandleView.xaml
    /// </summary>
    public partial class DisplaySetupLineHandleView : UserControl
    {
        public DisplaySetupLineHandleView()
        {
            InitializeComponent();
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            CenterLine.Stroke = (SolidColorBrush)this.Resources["LineMouseOverColor"];
            // The arrow head reuses the same brush so both parts always match. If a resource of
            // another type is stored under the key, the cast throws.
            ArrowHead.Stroke = CenterLine.Stroke;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            CenterLine.Stroke = (SolidColorBrush)this.Resources["LineMouseLeaveColor"];
            ArrowHead.Stroke = CenterLine.Stroke;
        }
    }
}
