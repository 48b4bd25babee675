namespace Tobii.GazeSelection.Taskbar.Views
{
    using Tobii.GazeSelection.Core;

    /// <summary>
    /// The shortcuts window of the shortcuts workflow; its button closes the shortcuts.
    /// </summary>
    public partial class ShortcutsWindow
    {
        public ShortcutsWindow()
        {
            InitializeComponent();
            CloseButton.Click += (sender, args) => WorkflowPresentation.Instance.SetShortcutsOpen(false);
        }
    }
}
