using System;
using System.Windows;
using System.Windows.Threading;
using Tobii.QuavaRia.Common.Data;
using Tobii.QuavaRia.Common.Settings;

namespace Tobii.QuavaRia.Common
{
    /// <summary>
    /// Interface services wishing to provide subscriptions for events such as GazeData. This
    /// interface is typically used by <see cref="Client"/>s to get access to data or to shared
    /// values such as calibration status, etc.
    /// 
    /// This interface also provides access to shared functionality such as the common dispatcher
    /// (on which most Tobii objects are created) and the feedback window services (the widget
    /// that is displayed on screen to help users with eye tracking interactions).
    /// 
    /// Plugins can also use parts of this interface in case they need to interrogate the overall
    /// state of the system or need access to some of the shared functionality. 
    /// 
    /// Please note that changing (i.e. setting/calling methods that modify) this state may have
    /// adverse affects on the user experience, and it is strongly recommended that plugins
    /// never set any values - especially not any of the read/write properties here. It is ok to
    /// for example listen to the set of custom regions, and it is also ok to listen to that custom
    /// regions have been selected, activated, etc. But only the main Gaze Selection user interface
    /// knows what defines a correct set of regions, a correct interaction mode, etc.
    /// 
    /// So in short, it is recommended for Plugins to never change anything in the Server. This is
    /// not technically prevented however. 
    /// </summary>
    public interface IServerFacade
    {
        /// <summary>
        /// Accessor to the UI dispatcher that all common objects should be create on.
        /// </summary>
        Dispatcher MainDispatcher { get; }

        /// <summary>
        /// Accessor to the server error reporting facade. Add loggers to this object to save
        /// debug and error trace to log files.
        /// </summary>
        IErrorReportingService ErrorReportingService { get; }

        /// <summary>
        /// Feedback widget <see cref="IFeedbackWindow"/>.
        /// </summary>
        IFeedbackWindow FeedbackWindow { get; }

        /// <summary>
        /// The name of the current user profile for which settings will be based.
        /// </summary>
        string CurrentUserProfileName { get; }

        /// <summary>
        /// Most members are read-only, but the interaction mode, the control mode and the region
        /// selection block can also be set.
        /// </summary>
        bool IsWindowsControlEnabled { get; }
        WindowsControlMode CurrentWindowsControlMode { get; set; }
        bool IsRegionSelectionBlocked { get; set; }
        bool IsWindowsControlInteractionBlocked { get; }
        bool IsCurrentlySelectingRegion { get; }
        InteractionMode CurrentInteractionMode { get; set; }
        InteractionMethod CurrentInteractionMethod { get;  }
        InteractionSettings GetEffectiveInteractionSettings();
        WindowsControlSettings GetEffectiveWindowsControlSettings();
        WindowsControlSettings GetUserWindowsControlSettings(string userName);
        void UpdateCurrentUserWindowsControlSettings(WindowsControlSettings update);
        void UpdateUserWindowsControlSettings(string userName, WindowsControlSettings update);
        
        /// <summary>
        /// Takes an untyped object, so the caller decides what stands for a region.
        /// </summary>
        TimeSpan GetDwellTimeForRegion(object obj);

        event EventHandler IsWindowsControlEnabledChanged;
        event EventHandler CurrentWindowsControlModeChanged;
        event EventHandler IsWindowsControlInteractionBlockedChanged;
        event EventHandler IsCurrentlySelectingRegionChanged;
        event EventHandler<InteractionSettingsEventArgs> EffectiveInteractionSettingsChanged;
        event EventHandler<UserProfileChangedEventArgs> UserProfileChanged;
        event EventHandler<UserProfileSwitchedEventArgs> UserProfileSwitched;
        event EventHandler CurrentInteractionModeChanged;
        event EventHandler CurrentInteractionMethodChanged;
        /// <summary>
        /// Fixation start and control coordinates share CoordinateEventArgs, while fixation end
        /// uses its own args, which may carry no point.
        /// </summary>
        event EventHandler<ClickButtonEventArgs> Click;
        event EventHandler<CoordinateEventArgs> FixationStart;
        event EventHandler<FixationEndEventArgs> FixationEnd;
        event EventHandler<CoordinateEventArgs> WindowsControlCoordinate;

        /// <summary>
        /// Raised when the 'Stable' or 'Tracking' state changes so that the gaze points can be trusted or not.
        /// </summary>
        event EventHandler<StableEyeTrackingChangedEventArgs> StableEyeTrackingChanged;

        event EventHandler<GazeOnScreenChangedEventArgs> GazeOnScreenChanged;

        event EventHandler<ShowKeyboardRequestedArgs> ShowKeyboard;
        event EventHandler HideKeyboard;
    }
}
