/*
 * Contract for a gaze source: a read-only current gaze point, plus Start and Stop calls.
 */
using Briteza.Overlays.Core.Models.Types;

namespace Briteza.Overlays.Player.Models.IO
{
    public interface IOverlaysGazeProvider
    {
        Point GazePoint { get; }
        void Start();
        void Stop();
    }
}
