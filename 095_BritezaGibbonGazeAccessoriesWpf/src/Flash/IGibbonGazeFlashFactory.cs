/*
 * Produces the single flash that GibbonGaze obtains in its constructor.
 */
namespace Briteza.GibbonGazeAccessories.Wpf.Flash
{
    public interface IGibbonGazeFlashFactory
    {
        IGibbonGazeFlash Create();
    }
}
