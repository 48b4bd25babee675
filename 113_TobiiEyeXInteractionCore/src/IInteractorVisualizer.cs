/*
 * Accepts a search point, given as a Vector2, for interactor visualization.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core
{
    public interface IInteractorVisualizer
    {
        void VisualizeSearchPoint(Vector2 searchPoint);
    }
}
