using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// The screen of a tracker's primary tracking space: its information and its plane.
    /// </summary>
    public interface ITrackerScreenComponent
    {
        ScreenInformation ScreenInformation { get; }

        Parallelogram3 ScreenPlane { get; }

        IObservable<Parallelogram3> ScreenPlaneUpdatedObservable { get; }
    }
}
