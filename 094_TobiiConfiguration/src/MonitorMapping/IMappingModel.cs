using System;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Configuration.Common.Utils;

namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// Maps an eye tracker to one physical monitor and reports the outcome through Completed.
    /// </summary>
    public interface IMappingModel : IDisposable
    {
        event EventHandler<GenericEventArgs<MappingResult>> Completed;

        string SelectedPhysicalMonitorInstanceId { get; }

        void StartMapping(EyeTrackerUrl eyeTrackerUrl, string persistedMonitorInstanceId);

        void Close();
    }
}
