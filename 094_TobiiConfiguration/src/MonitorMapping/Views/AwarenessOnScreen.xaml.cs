/*
 * Code-behind for the AwarenessOnScreen view; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows.Controls;
using Tobii.Configuration.Common.Presentation;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for AwarenessOnScreen.xaml
    /// </summary>
    public partial class AwarenessOnScreen : UserControl
    {
        public AwarenessOnScreen()
        {
            InitializeComponent();
        }
    }
}
