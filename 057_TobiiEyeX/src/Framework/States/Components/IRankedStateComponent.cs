/*
 * Gives a component an integer rank; StateComponentRank lists named levels.
 */
namespace Tobii.EyeX.Framework.States.Components
{
    public interface IRankedStateComponent
    {
        int Rank { get; }
    }
}
