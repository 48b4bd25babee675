using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Visualizers
{
    /// <summary>
    /// The window that draws the eye-touch point.
    /// </summary>
    public interface ITouchVisualizationWindow
    {
        bool IsVisible { get; }

        void Init(int size, double alpha);

        void ShowAt(Vector2 position, TouchVisualizationBrightness brightness);

        void MoveTo(Vector2 position, TouchVisualizationBrightness brightness);

        void HideSelf();
    }
}
