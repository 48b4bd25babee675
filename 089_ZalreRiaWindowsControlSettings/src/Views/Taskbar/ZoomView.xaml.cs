using System.Windows.Controls;

namespace ZalreRia.WindowsControl.Settings.Views.Taskbar
{
    /// <summary>
    /// Interaction logic for ZoomView.xaml
    /// </summary>
    public partial class ZoomView : UserControl
    {
        public ZoomView()
        {
            InitializeComponent();
        }
    }
}
