/*
 * Settings window code-behind; it only loads its XAML and sets its localized title.
 */
namespace Tobii.GazeViewer.BlendViews.Blend
{
    public partial class SettingsWindow
    {
        public SettingsWindow()
        {
            InitializeComponent();
            Title = WindowTitles.SettingsWindowTitle;
        }
    }
}
