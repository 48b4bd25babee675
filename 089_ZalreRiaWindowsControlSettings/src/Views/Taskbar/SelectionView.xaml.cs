using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views.Taskbar
{
    /// <summary>
    /// Interaction logic for SelectionView.xaml
    /// </summary>
    public partial class SelectionView : UserControl
    {
        public SelectionView()
        {
            // The page is defined entirely in XAML; nothing is wired in code.
            InitializeComponent();
        }
    }
}
