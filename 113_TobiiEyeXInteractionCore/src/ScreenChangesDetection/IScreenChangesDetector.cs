using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection
{
    /// <summary>
    /// Compares successive screenshots of the screens its clients look at and tells each client
    /// the changed rectangles in its region.
    /// </summary>
    public interface IScreenChangesDetector : IDisposable
    {
        TimeSpan TimerInterval { get; set; }

        List<IScreenChangesListener> Clients { get; }

        void Subscribe(IScreenChangesListener client);

        void Unsubscribe(IScreenChangesListener client);

        void RunDetectionOnce(bool waitForCompletion = false);
    }

    /// <summary>
    /// Detects the changed rectangles of one screen; a null result means the screen could not be
    /// grabbed.
    /// </summary>
    public interface ISingleScreenChangesDetector : IDisposable
    {
        Tobii.Tech.NETCommon.Mathematics.Rectangle ScreenRectangle { get; }

        List<Tobii.Tech.NETCommon.Mathematics.Rectangle> RunDetection();
    }

    /// <summary>
    /// Creates the per-screen detectors: for one screen rectangle, or for every screen.
    /// </summary>
    public interface IScreenChangesDetectorFactory : IDisposable
    {
        ISingleScreenChangesDetector Create(Tobii.Tech.NETCommon.Mathematics.Rectangle screenRectangle);

        IEnumerable<ISingleScreenChangesDetector> CreateAll();
    }

    /// <summary>
    /// Raised when the display settings change (screens added, removed, resized).
    /// </summary>
    public interface IDisplaySettingsChangedNotifier
    {
        event EventHandler DisplaySettingsChanged;
    }
}
