namespace ZalreRia.SharedComponents.EyeTrackerDevices
{
    /// <summary>
    /// Identifies a kind of eye tracker by the model name it reports.
    /// </summary>
    public interface IEyeTrackerIdentifier
    {
        string Model { get; }

        /// <summary>
        /// True when a tracker reporting <paramref name="model"/> is of this kind.
        /// </summary>
        bool IsModel(string model);

        /// <summary>
        /// True when a tracker with <paramref name="serialNumber"/> is of this kind.
        /// </summary>
        bool IsSerialNumber(string serialNumber);
    }
}
