/*
 * Code-behind for the Awareness view; it only loads the layout defined in XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;
using Tobii.Configuration.Common.Presentation;

namespace Tobii.Configuration.MonitorMapping.Views
{
    /// <summary>
    /// Interaction logic for Awareness.xaml
    /// </summary>
    public partial class Awareness : UserControl
    {
        public Awareness()
        {
            InitializeComponent();
        }
    }
}
