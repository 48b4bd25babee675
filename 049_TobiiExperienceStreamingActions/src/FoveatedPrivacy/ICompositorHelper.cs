/*
 * Controls a lens: start it on a foveated window with a scale, then move, resize and refresh it,
 * and finally stop it.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    interface ICompositorHelper
    {
        void MoveLens(Vector2 lensPosition);
        void SizeLens(float lensScale);
        void Start(IFoveatedWindow window, float lensScale);
        void Stop();
        void UpdateLens();
    }
}
