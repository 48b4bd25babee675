using ZalreRia.EyeAssist.Common.View;
using ZalreRia.SharedComponents.DisplayAreaHandling;

namespace ZalreRia.WindowsControl.Settings.Views.Taskbar
{
    /// <summary>
    /// Interaction logic for TasksView.xaml: the panel choosing which tasks the taskbar shows.
    /// </summary>
    public partial class TasksView : MaximizedWindowBase
    {
        public TasksView(IEyeTrackedScreenProvider eyeTrackedScreenProvider)
        {
            EyeTrackedScreenProvider = eyeTrackedScreenProvider;
            InitializeComponent();
        }
    }
}
