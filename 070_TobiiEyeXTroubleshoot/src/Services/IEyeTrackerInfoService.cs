/*
 * Callback-based queries for tracker generation with a timeout, optional failure and always
 * handlers, and for integration type.
 */
using System;

namespace Tobii.EyeX.Troubleshoot.Services
{
    public interface IEyeTrackerInfoService
    {
        void GetEyeTrackingGeneration(int timeout, Action<string> success, Action failure = null, Action always = null);

        void GetEyeTrackingInfoIntegrationType(Action<string> resultProcessing);
    }
}
