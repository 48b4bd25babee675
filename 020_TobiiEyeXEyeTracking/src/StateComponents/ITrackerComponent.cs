using System;
using System.Collections.Generic;
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    /// <summary>
    /// One tracker as composed from its state paths: what it is, whether it can be used, and the
    /// screen and profile of its primary tracking space.
    /// </summary>
    public interface ITrackerComponent : IComposedStateComponent
    {
        int Id { get; }

        Uri Uri { get; }

        AvailabilityStatus Availability { get; }

        bool IsResolved { get; }

        bool IsValid { get; }

        IEnumerable<string> ValidationErrors { get; }

        bool IsPluggedIn { get; }

        bool HasWritableDisplayArea { get; }

        bool IsSimulator { get; }

        string PlatformType { get; }

        EyeTrackerIntegrationType IntegrationType { get; }

        EyeTrackerInfo EyeTrackerInfo { get; }

        IEnumerable<StreamTypeId> SupportedStreamTypes { get; }

        bool HasGaze { get; }

        bool HasPresence { get; }

        bool HasHeadPose { get; }

        ITrackerScreenComponent PrimaryTrackerScreenComponent { get; }

        event Action PrimaryTrackingSpaceChanged;

        UserProfileMappingData UserProfileMappingData { get; }

        event Action UserProfileMappingDataChanged;

        ConfigurationStatus GazeTrackingValidationStatus { get; }

        event Action<ConfigurationStatus, ConfigurationStatus> GazeTrackingValidationStatusChanged;

        MonitorRotation GetRotation();

        string GetFirstResolveError();

        bool SetIsActive();

        bool SetIsInactive();
    }
}
