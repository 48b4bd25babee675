namespace ZalreRia.EyeAssist.Client.Calibration
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The end of a calibration: whether a calibration was made and applied.
    /// </summary>
    [DataContract]
    public class CalibrationCompletedEventArgs : EventArgs
    {
        public CalibrationCompletedEventArgs(bool isSuccessful)
        {
            IsSuccessful = isSuccessful;
        }

        [DataMember]
        public bool IsSuccessful { get; private set; }
    }
}
