using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views
{
    /// <summary>
    /// Interaction logic for StartView.xaml
    /// </summary>
    public partial class StartView : UserControl
    {
        public StartView()
        {
            // The view has no code-behind logic; the tiles are declared in XAML.
            InitializeComponent();
        }
    }
}
