namespace Tobii.Configuration.MonitorMapping
{
    /// <summary>
    /// The steps of the monitor mapping view model.
    /// </summary>
    public enum MonitorMappingState
    {
        Idle,
        Loading,
        Mapping,
        SavingConfiguration,
        TrackboxVisualization,
        Error
    }
}
