/*
 * Decides whether the machine counts as a funded EyeMobile device by combining the tracker model
 * and serial from the licensing provider with two pass conditions, one for the computer system and
 * one for OEM deployment. GetTracker resolves the tracker identifier, and IsFundedEyeMobileDevice
 * requires the tracker check and both conditions to hold. The helper creates both pass conditions
 * itself and disposes them when it is disposed.
 */
namespace ZalreRia.WindowsControl.ConfigurationGuide
{
  using ZalreRia.SharedComponents.Computer;
  using ZalreRia.SharedComponents.EyeTrackerDevices;
  using ZalreRia.SharedComponents.Licensing;
  using ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition;
  using ZalreRia.SharedComponents.Utilities;

  public class FundedDeviceHelper : DisposableBase, IFundedDeviceHelper
  {
    private readonly ILicensingInformationProvider _licensingInformationProvider;
    private readonly ComputerSystemPassCondition _computerSystemPassCondition;
    private readonly OemDeploymentPassCondition _oemDeploymentPassCondition;

    public FundedDeviceHelper(ILicensingInformationProvider licensingInformationProvider)
    {
      _licensingInformationProvider = licensingInformationProvider;
      _computerSystemPassCondition = new ComputerSystemPassCondition(ComputerSystem.OemTobii);
      _oemDeploymentPassCondition = new OemDeploymentPassCondition();
    }

    public bool IsFundedEyeMobileDevice()
    {
      var tracker = GetTracker();
      // When there is no tracker information at all, the device is treated as EyeMobile, so only
      // the two pass conditions decide.
      var isEyeMobile = tracker == null || tracker.Equals(EyeTrackerDeviceHelper.EyeMobilePlus);

      // The non-short-circuit & reads both IsPass values on every call, even when the tracker
      // check has already failed.
      return isEyeMobile & _computerSystemPassCondition.IsPass == true & _oemDeploymentPassCondition.IsPass == true;
    }

    protected override void Dispose(bool disposeManaged)
    {
      if (disposeManaged)
      {
        _computerSystemPassCondition?.Dispose();
        _oemDeploymentPassCondition?.Dispose();
      }

      base.Dispose(disposeManaged);
    }

    private IEyeTrackerIdentifier GetTracker()
    {
      string model = _licensingInformationProvider.EyeTrackerModel;
      string serial = _licensingInformationProvider.EyeTrackerSerialNumber;

      // Null is returned only when both values are empty; if just one is present, the lookups
      // below still run.
      if (string.IsNullOrEmpty(serial) && string.IsNullOrEmpty(model))
      {
        return null;
      }

      // The serial lookup wins, and the model is tried only when the serial gives no identifier.
      // The result can still be null, which IsFundedEyeMobileDevice also treats as EyeMobile.
      return
        EyeTrackerDeviceHelper.GetEyeTrackerIdentifierBySerialNumber(serial) ??
        EyeTrackerDeviceHelper.GetEyeTrackerIdentifierByModel(model);
    }
  }
}
