namespace ZalreRia.SharedComponents.Licensing
{
    using System;

    /// <summary>
    /// The connected eye tracker, as far as licensing needs to know it.
    /// </summary>
    public interface ILicensingInformationProvider
    {
        /// <summary>
        /// Raised when another eye tracker is connected or its identity becomes known.
        /// </summary>
        event EventHandler EyeTrackerChanged;

        string EyeTrackerModel { get; }

        string EyeTrackerSerialNumber { get; }
    }
}
