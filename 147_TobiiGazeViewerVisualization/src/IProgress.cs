/*
 * Receives progress values through Report; the in modifier makes T contravariant.
 */
namespace Tobii.GazeViewer.Visualization
{
    public interface IProgress<in T>
    {
        void Report(T value);
    }
}
