namespace ZalreRia.SharedComponents.Licensing.LicensingStrategy.PassCondition
{
    using System.Linq;
    using EyeTrackerDevices;

    /// <summary>
    /// Holds while the connected eye tracker is one of the given ones (by serial number or
    /// model); unknown while no tracker is known.
    /// </summary>
    public class EyeTrackerDevicePassCondition : PassConditionBase
    {
        private readonly ILicensingInformationProvider _licensingInformationProvider;
        private readonly IEyeTrackerIdentifier[] _eyeTrackers;

        public EyeTrackerDevicePassCondition(ILicensingInformationProvider licensingInformationProvider, params IEyeTrackerIdentifier[] eyeTrackers)
        {
            _licensingInformationProvider = licensingInformationProvider;
            _eyeTrackers = eyeTrackers;
            _licensingInformationProvider.EyeTrackerChanged += OnEyeTrackerChanged;
            Update();
        }

        protected override void Dispose(bool disposeManaged)
        {
            _licensingInformationProvider.EyeTrackerChanged -= OnEyeTrackerChanged;
        }

        private void OnEyeTrackerChanged(object sender, System.EventArgs e)
        {
            Update();
        }

        private void Update()
        {
            var serialNumber = _licensingInformationProvider.EyeTrackerSerialNumber;
            var model = _licensingInformationProvider.EyeTrackerModel;
            if (string.IsNullOrEmpty(serialNumber) && string.IsNullOrEmpty(model))
            {
                SetIsPass(null);
                return;
            }

            SetIsPass(_eyeTrackers.Any(eyeTracker => eyeTracker.IsSerialNumber(serialNumber) || eyeTracker.IsModel(model)));
        }
    }
}
