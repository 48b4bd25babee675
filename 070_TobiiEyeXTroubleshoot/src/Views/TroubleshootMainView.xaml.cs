namespace Tobii.EyeX.Troubleshoot.Views
{
    /// <summary>
    /// The shell window; Caliburn.Micro binds the buttons and ActiveItem to TroubleshootMainViewModel by name.
    /// </summary>
    public partial class TroubleshootMainView
    {
        public TroubleshootMainView()
        {
            InitializeComponent();
        }
    }
}
