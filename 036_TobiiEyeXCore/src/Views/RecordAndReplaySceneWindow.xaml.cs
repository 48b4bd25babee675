/*
 * Shows or hides the window whenever the scene controller reports a change to IsSceneVisible. Only
 * later changes are acted on; the value at construction time is not applied here.
 */
using Tobii.EyeX.Core.Nodes.Diagnostics;

namespace Tobii.EyeX.Core.Views
{
    public partial class RecordAndReplaySceneWindow
    {
        public RecordAndReplaySceneWindow(IRecordAndReplaySceneController sceneController)
        {
            DataContext = sceneController;
            InitializeComponent();

            sceneController.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(sceneController.IsSceneVisible))
                {
                    if (sceneController.IsSceneVisible)
                    {
                        Show();
                    }
                    else
                    {
                        Hide();
                    }
                }
            };
        }
    }
}
