namespace Tobii.GazeViewer.Common
{
    using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
    using Tobii.GazeViewer.Common.Selection;
    using Tobii.GazeViewer.Common.Time;

    /// <summary>
    /// A source of gaze data and what goes with it: its coordinates, clock, recorders, user and
    /// eye tracker.
    /// </summary>
    public interface ISourceContext
    {
        ICoordinateProvider CoordinateProvider { get; }

        TimeProvider TimeProvider { get; }

        IDataRecorder<Fixation> FixationRecorder { get; }

        IDataRecorder<CoordinateData> GazeRecorder { get; }

        IUserNameProvider UserNameProvider { get; }

        IEyeTrackerIdentificationProvider EyeTrackerIdentificationProvider { get; }
    }
}
