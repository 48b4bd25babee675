using System;
using Tobii.EyeX.Config;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// The screen of a tracker's primary tracking space: its information and its plane.
    /// </summary>
    public interface ITrackerScreenComponent
    {
        int TrackerId { get; }

        int ScreenId { get; }

        ScreenInformation ScreenInformation { get; }

        Parallelogram3 ScreenPlane { get; }

        IObservable<Parallelogram3> ScreenPlaneUpdatedObservable { get; }

        ConfigurationStatus ResolveScreenDependencies();

        bool SetIsActive();

        bool SetIsInactive();
    }
}
