using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Visualizers
{
    /// <summary>
    /// The touch marker shown where a touch gesture acts on the screen.
    /// </summary>
    public interface ITouchVisualization
    {
        void Initialize();

        void ShowAt(Vector2 position, TouchVisualizationType type);

        void Hide();

        void MoveBy(Vector2 delta);
    }
}
