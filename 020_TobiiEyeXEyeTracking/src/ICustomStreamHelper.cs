/*
 * Contract for starting and stopping custom binary streams by CustomStreamId on the tracker given
 * to SetEyeTracker.
 */
namespace Tobii.EyeX.EyeTracking
{
    using Tobii.StreamEngine;
    using Tobii.StreamEngine.Net;

    internal interface ICustomStreamHelper
    {
        void SetEyeTracker(IEyeTracker eyeTracker);

        void StartStream(tobii_custom_binary_callback_t callback, CustomStreamId streamId);

        void StopStream(CustomStreamId streamId);
    }
}
