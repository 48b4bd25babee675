namespace Tobii.GazeViewer.Common.Licensing
{
    using System;
    using ZalreRia.SharedComponents.Licensing;

    /// <summary>
    /// The eye tracker of the gaze source, as the licence conditions ask for it.
    /// </summary>
    public class LicensingInformationProvider : ILicensingInformationProvider
    {
        private readonly IEyeTrackerIdentificationProvider _eyeTrackerIdentificationProvider;

        public LicensingInformationProvider(IEyeTrackerIdentificationProvider eyeTrackerIdentificationProvider)
        {
            _eyeTrackerIdentificationProvider = eyeTrackerIdentificationProvider;
            _eyeTrackerIdentificationProvider.IdentificationChanged += (sender, args) => EyeTrackerChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler EyeTrackerChanged;

        public string EyeTrackerModel
        {
            get { return _eyeTrackerIdentificationProvider.Model; }
        }

        public string EyeTrackerSerialNumber
        {
            get { return _eyeTrackerIdentificationProvider.SerialNumber; }
        }
    }
}
