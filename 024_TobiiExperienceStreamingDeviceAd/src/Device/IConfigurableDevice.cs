namespace Tobii.Experience.Streaming.DeviceAdapter.Device
{
  using Domain.CommandInterfaces.CameraSelection;
  using Domain.CommandInterfaces.FaceIdEnrollment;
  using Domain.CommandInterfaces.PauseResumeDevice;
  using Domain.Streams.Device.DisplayArea;
  using Domain.Streams.Device.DisplayId;
  using Calibration;

  /// <summary>
  /// Represents a connection to a device.
  /// </summary>
  public interface IConfigurableDevice : IDevice, IDiscoveredDevice, IFaceIdStateActions, ICameraSelectionActions, IPauseResumeActions
  {
    /// <summary>
    /// Sets the display area.
    /// </summary>
    /// <param name="displayArea">The display area.</param>
    /// <returns>Set result.</returns>
    ResultCode SetDisplayArea(DisplayArea displayArea);

    /// <summary>
    /// Sets the display identifier
    /// </summary>
    /// <param name="displayId">The display identifier.</param>
    /// <returns>Set result.</returns>
    ResultCode SetDisplayId(DisplayId displayId);

    /// <summary>
    /// The calibration object for the device to perform calibraion with.
    /// </summary>
    IConfigurableCalibration Calibration { get; }
  }
}
