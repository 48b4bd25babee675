using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views.Keyboard
{
    /// <summary>
    /// Interaction logic for KeyboardView.xaml
    /// </summary>
    public partial class KeyboardView : UserControl
    {
        public KeyboardView()
        {
            // The page is defined entirely in XAML; nothing is wired in code.
            InitializeComponent();
        }
    }
}
