/*
 * Contract for anything that can display a search point given as a two-dimensional vector.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core
{
    public interface IInteractorVisualizer
    {
        void VisualizeSearchPoint(Vector2 searchPoint);
    }
}
