/*
 * Empty marker classes that exist only to carry tracking-device capability constraint attributes.
 * Each one pairs a DeviceCapability, either Gaze or Presence, with an optional ExactMatch setting
 * and optional true and false levels.
 */
namespace Tobii.EyeX.Interaction.Core.Constraints
{
  using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
  using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

  /// <summary>
  /// Only this class sets ExactMatch and both levels; the other classes rely on the attribute's
  /// defaults for the values they leave out.
  /// </summary>
  [TrackingDeviceCapabilityAvailabilityConstraint(DeviceCapability = DeviceCapability.Presence, ExactMatch = true, TrueValue = ConstraintLevel.Satisfied, FalseValue = ConstraintLevel.Unsatisfied)]
  public class IsEyeXLiteConnected
  {
  }

  [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Gaze, TrueValue = ConstraintLevel.Satisfied)]
  public class CurrentDeviceGazeCapability
  {
  }

  [TrackingDeviceCapabilityEnablabilityConstraint(DeviceCapability = DeviceCapability.Presence)]
  public class CurrentDevicePresenceCapability
  {
  }

  [TrackingDeviceCapabilityAvailabilityConstraint(DeviceCapability = DeviceCapability.Gaze, TrueValue = ConstraintLevel.Satisfied)]
  public class AvailableDeviceGazeCapability
  {
  }

  [HighestEverConnectedTrackingDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Gaze)]
  public class HighestEverDeviceGazeCapability
  {
  }

  [HighestEverConnectedTrackingDeviceCapabilityConstraint(DeviceCapability = DeviceCapability.Presence)]
  public class HighestEverDevicePresenceCapability
  {
  }
}
