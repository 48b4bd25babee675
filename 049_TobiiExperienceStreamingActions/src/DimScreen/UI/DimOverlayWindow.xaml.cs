/*
 * Code-behind for the dim overlay window; its only work is loading the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tobii.Experience.Streaming.Actions.DimScreen.UI
{
    /// <summary>
    /// Interaction logic for DimOverlayWindow.xaml
    /// </summary>
    public partial class DimOverlayWindow : Window
    {
        public DimOverlayWindow()
        {
            InitializeComponent();
        }
    }
}
