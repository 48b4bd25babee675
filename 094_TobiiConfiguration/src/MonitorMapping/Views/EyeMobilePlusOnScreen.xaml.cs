/*
 * Code-behind for the EyeMobilePlusOnScreen view; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows.Controls;
using Tobii.Configuration.Common.Presentation;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for EyeMobilePlusOnScreen.xaml
    /// </summary>
    public partial class EyeMobilePlusOnScreen : UserControl
    {
        public EyeMobilePlusOnScreen()
        {
            InitializeComponent();
        }
    }
}
