namespace Tobii.Cx.Popup.Common
{
    /// <summary>
    /// The serial number the update service knows the device by.
    /// </summary>
    public interface ISerialNumberProvider
    {
        string SerialNumber { get; }

        /// <summary>
        /// The eye tracker's own serial number, used when the device cannot be told otherwise.
        /// </summary>
        string EyeTrackerSerialNumberFallback { set; }
    }
}
