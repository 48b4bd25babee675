/*
 * Code-behind for the EyeMobilePlus view; its constructor only loads the layout defined in XAML.
 */
using System.Windows.Controls;
using Tobii.Configuration.Common.Presentation;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for EyeMobilePlus.xaml
    /// </summary>
    public partial class EyeMobilePlus : UserControl
    {
        public EyeMobilePlus()
        {
            InitializeComponent();
        }
    }
}
