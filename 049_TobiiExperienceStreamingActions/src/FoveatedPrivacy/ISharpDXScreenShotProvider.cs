/*
 * Supplies composition surfaces built from a screen capture: plain, displaced and circular lens
 * surfaces. The circle can be updated with a new position and size, and capture is controlled by
 * Start and Stop.
 */
using System.Numerics;
using Windows.UI.Composition;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    interface ISharpDXScreenShotProvider
    {
        ICompositionSurface CreateCircleSurface(Compositor compositor, Vector2 position, Vector2 lensSize, Vector2 screenSize);
        ICompositionSurface CreateDisplacedSurface(Compositor compositor);
        ICompositionSurface CreateSurface(Compositor compositor);
        void Start();
        void Stop();
        void UpdateCircleSurface(Vector2 position, Vector2 lensSize);
    }
}
