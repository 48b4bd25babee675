using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views.Taskbar
{
    /// <summary>
    /// Interaction logic for TaskbarView.xaml
    /// </summary>
    public partial class TaskbarView : UserControl
    {
        public TaskbarView()
        {
            // The page is defined entirely in XAML; nothing is wired in code.
            InitializeComponent();
        }
    }
}
