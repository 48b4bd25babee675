using System;

namespace Tobii.GazeViewer.InputMethods.MouseTracking
{
    using Common;

    /// <summary>
    /// Class MouseEyeTrackerIdentificationProvider.
    /// </summary>
    public class MouseEyeTrackerIdentificationProvider : IEyeTrackerIdentificationProvider
    {
        /// <summary>
        /// Occurs when [identification changed].
        /// </summary>
        public event EventHandler<EyeTrackerIdentificationChangedEventArgs> IdentificationChanged;

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        public string Model
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Triggers the serial number change.
        /// </summary>
        public void TriggerSerialNumberChange(string serialNumber, string model)
        {
            EventHandler<EyeTrackerIdentificationChangedEventArgs> handler = IdentificationChanged;
            if (handler != null)
            {
                var changedArgs = new EyeTrackerIdentificationChangedEventArgs(serialNumber,model);
                handler(this, changedArgs);
            }
        }
    }
}
