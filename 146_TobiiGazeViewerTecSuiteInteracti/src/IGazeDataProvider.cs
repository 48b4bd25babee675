/*
 * Disposable source that raises an event when its gaze data changes.
 */
using System;

namespace Tobii.GazeViewer.TecSuiteInteraction
{
    public interface IGazeDataProvider : IDisposable
    {
        event EventHandler<GazeDataChangedEventArgs> GazeDataChanged;
    }
}
