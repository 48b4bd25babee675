using System;
using Tobii.QuavaRia.Client.Interaction;

namespace Tobii.QuavaRia.Client.Services
{
    /// <summary>
    /// The server's events as the client's static classes subscribe to them; the first handler of an event
    /// subscribes to it at the server, the last one removed unsubscribes.
    /// </summary>
    internal interface IInteractionManager
    {
        event EventHandler<EventArgs> CalibrationStarted;
        event EventHandler<CalibrationMoveNextPointEventArgs> MoveToNextPoint;
        event EventHandler<EventArgs> CalculatingCalibration;
        event EventHandler<CalibrationFinishedEventArgs> CalibrationFinished;
        event EventHandler<CalibrationChangedEventArgs> CalibrationChanged;
        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        event EventHandler<EyeTrackerInformationChangedEventArgs> EyeTrackerInfoChanged;
        event EventHandler<CalibrationPlaneSizeChangedEventArgs> CalibrationPlaneSizeChanged;
        event EventHandler<FirmwareUpgradeStartedEventArgs> FirmwareUpgradeStarted;
        event EventHandler<FirmwareUpgradeEndedEventArgs> FirmwareUpgradeEnded;
        event EventHandler<FirmwareUpgradeProgressEventArgs> FirmwareUpgradeProgress;
        event EventHandler<VisibilityChangedEventArgs> TrackStatusVisiblityChanged;
        event EventHandler<UserProfileSwitchedEventArgs> UserProfileSwitched;
        event EventHandler<UserProfileChangedEventArgs> UserProfileChanged;
        event EventHandler<ClientInteractionSettingsChangedEventArgs> ClientInteractionSettingsChanged;
        event EventHandler<ClientPropertyStoreChangedEventArgs> ClientPropertyStoreChanged;
        event EventHandler<ClientSettingsChangedEventArgs> ClientSettingsChanged;
        event EventHandler<EventArgs> RegisteredClientsChanged;
        event EventHandler<ServerSettingsChangedEventArgs> ServerSettingsChanged;
        event EventHandler<IsEnabledChangedEventArgs> IsWindowsControlEnabledChanged;
        event EventHandler<GazeDataEventArgs> GazeData;
        event EventHandler<RawGazeDataEventArgs> RawGazeData;
        event EventHandler<TrackedEyeChangedEventArgs> TrackedEyeChanged;
    }
}
