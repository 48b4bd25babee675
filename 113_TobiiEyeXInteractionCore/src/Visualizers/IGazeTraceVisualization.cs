using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Visualizers
{
    /// <summary>
    /// The gaze trace drawn behind the eye-touch point.
    /// </summary>
    public interface IGazeTraceVisualization
    {
        void Initialize();

        void ShowAt(Vector2 position, ScreenInformation screenInformation);

        void MoveTo(Vector2 position, ScreenInformation screenInformation);

        void Update();

        void Hide();
    }
}
