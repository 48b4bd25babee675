using System.Windows;

namespace ZalreRia.GazePoint.Bootstrapper.Presentation.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
