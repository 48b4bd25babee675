using System.Windows;

namespace ZalreRia.WindowsControl.Bootstrapper.Presentation.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
