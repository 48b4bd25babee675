/*
 * Source that raises an event for each gaze data sample it receives.
 */
using System;
using Tobii.QuavaRia.Common.Data;

namespace Tobii.QuavaRia.Common
{
    public interface IGazeDataProvider
    {
        event EventHandler<GazeDataEventArgs> GazeDataReceived;
    }
}
