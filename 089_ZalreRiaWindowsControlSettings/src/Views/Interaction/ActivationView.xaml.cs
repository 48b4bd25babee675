/*
 * Code-behind for the activation view; it only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views.Interaction
{
    /// <summary>
    /// Interaction logic for ActivationView.xaml
    /// </summary>
    public partial class ActivationView : UserControl
    {
        public ActivationView()
        {
            InitializeComponent();
        }
    }
}
