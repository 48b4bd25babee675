namespace Tobii.GazeViewer.Common
{
    using System;

    /// <summary>
    /// The serial number and model of the eye tracker the gaze comes from; empty when unknown.
    /// </summary>
    public interface IEyeTrackerIdentificationProvider
    {
        event EventHandler<EyeTrackerIdentificationChangedEventArgs> IdentificationChanged;

        string SerialNumber { get; }

        string Model { get; }
    }

    public class EyeTrackerIdentificationChangedEventArgs : EventArgs
    {
        public EyeTrackerIdentificationChangedEventArgs(string serialNumber, string model)
        {
            SerialNumber = serialNumber;
            Model = model;
        }

        public string SerialNumber { get; private set; }

        public string Model { get; private set; }
    }
}
