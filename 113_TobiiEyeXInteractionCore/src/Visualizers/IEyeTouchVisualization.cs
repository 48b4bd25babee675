using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Visualizers
{
    /// <summary>
    /// The eye-touch point together with the gaze trace that follows it.
    /// </summary>
    public interface IEyeTouchVisualization
    {
        Vector2 LastVisualizationPoint { get; }

        bool IsRunning { get; }

        void Initialize();

        void ShowAt(Vector2 position, ScreenInformation screenInformation, TouchVisualizationBrightness brightness);

        void Hide();

        void MoveTo(Vector2 position, ScreenInformation screenInformation);

        void StartGazeVisualization();

        void StopGazeVisualization();

        void ContinueGazeVisualization();
    }
}
