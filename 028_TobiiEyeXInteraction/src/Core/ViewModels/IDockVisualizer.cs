using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    /// <summary>
    /// The edge or corner of the tracked screen where a window would dock.
    /// </summary>
    public enum DockRegion
    {
        None,
        Left,
        Top,
        Right,
        TopLeft,
        TopRight,
        BottomRight,
        BottomLeft
    }

    /// <summary>
    /// Shows where a window would dock on the tracked screen.
    /// </summary>
    public interface IDockVisualizer
    {
        Task ShowIn(DockRegion dockRegion);

        void UpdateX(double x);

        void UpdateY(double y);

        Task Close();
    }
}
