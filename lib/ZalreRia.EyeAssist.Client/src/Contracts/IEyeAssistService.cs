namespace ZalreRia.EyeAssist.Client.Contracts
{
    using System.ServiceModel;
    using Calibration;

    /// <summary>
    /// The EyeAssist server's service, one session per connected client. The server keeps the settings of
    /// all EyeAssist programs, decides which client handles interaction, runs calibrations and knows the
    /// connected eye tracker; what changes is told to every client through
    /// <see cref="IEyeAssistServiceCallback"/>.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IEyeAssistServiceCallback), SessionMode = SessionMode.Required)]
    public interface IEyeAssistService
    {
        /// <summary>
        /// Starts the session of the client called <paramref name="clientName"/>.
        /// </summary>
        [OperationContract]
        void Register(string clientName);

        /// <summary>
        /// The stored value of a setting, or null when it was never set.
        /// </summary>
        [OperationContract]
        string GetSetting(string name);

        /// <summary>
        /// Stores a setting; every client is told of a changed value.
        /// </summary>
        [OperationContract]
        void SetSetting(string name, string value);

        [OperationContract]
        void ClaimActiveClientStatus();

        [OperationContract]
        void DisclaimActiveClientStatus();

        [OperationContract]
        bool GetIsKeyboardOpen();

        [OperationContract]
        void HideKeyboard();

        /// <summary>
        /// Starts a calibration of the connected eye tracker; its start and result are told to every
        /// client.
        /// </summary>
        [OperationContract]
        void StartCalibration(CalibrationType calibrationType);

        /// <summary>
        /// The model and serial number of the connected eye tracker (empty when none is connected).
        /// </summary>
        [OperationContract]
        EyeTrackerIdentity GetEyeTrackerIdentity();
    }
}
