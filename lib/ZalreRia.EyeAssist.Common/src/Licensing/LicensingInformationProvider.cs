namespace ZalreRia.EyeAssist.Common.Licensing
{
    using System;
    using Client.Contracts;
    using Client.Server;
    using Client.Settings;
    using SharedComponents.Extensions;
    using SharedComponents.Licensing;

    /// <summary>
    /// The eye tracker connected to the EyeAssist server, as the licence conditions ask for it: read when
    /// the connection is made and whenever the server reports another tracker.
    /// </summary>
    public class LicensingInformationProvider : ILicensingInformationProvider
    {
        private readonly IServerManager _serverManager;
        private EyeTrackerIdentity _identity = new EyeTrackerIdentity();

        public LicensingInformationProvider(IServerManager serverManager)
        {
            _serverManager = serverManager;
            _serverManager.CommunicationStateChanged += OnCommunicationStateChanged;
            _serverManager.EyeTrackerChanged += OnEyeTrackerChanged;
            if (_serverManager.IsConnected)
            {
                _identity = _serverManager.GetEyeTrackerIdentity() ?? _identity;
            }
        }

        public event EventHandler EyeTrackerChanged;

        public string EyeTrackerModel
        {
            get { return _identity.Model; }
        }

        public string EyeTrackerSerialNumber
        {
            get { return _identity.SerialNumber; }
        }

        private void OnCommunicationStateChanged(object sender, CommunicationStateChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                Update(_serverManager.GetEyeTrackerIdentity());
            }
        }

        private void OnEyeTrackerChanged(object sender, EyeTrackerIdentityEventArgs e)
        {
            Update(e.Identity);
        }

        private void Update(EyeTrackerIdentity identity)
        {
            if (identity == null)
            {
                return;
            }

            _identity = identity;
            EyeTrackerChanged.Raise(this);
        }
    }
}
