using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    /// <summary>
    /// Drives the touch click target: where it shows and moves, and its activation and flick.
    /// </summary>
    public interface ITouchClickVisualization
    {
        double DiameterInPixels { get; }

        void Init();

        void ShowAt(Vector2 point);

        void MoveTo(Vector2 point, double opacity = 1);

        void CancelHide();

        void ActivateVisualization(bool usePrimary);

        void StartedFlick();

        void StoppedFlick();
    }
}
