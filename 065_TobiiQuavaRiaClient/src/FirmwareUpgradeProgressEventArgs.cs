using System;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Event args for when an eye tracker firmware upgrade operation is progressing
    /// </summary>
    public sealed class FirmwareUpgradeProgressEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// Sets default information about the ongoing firmware upgrade.
        /// </summary>
        public FirmwareUpgradeProgressEventArgs()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Constructor.
        /// Sets the message about the outcome of the firmware upgrade.
        /// </summary>
        /// <param name="message">Corresponding message about the outcome of the firmware upgrade.</param>
        public FirmwareUpgradeProgressEventArgs(string message)
            : this(message, 0, 0, 0)
        {
            // This runs after the chained constructor has set it to false, so a message-only
            // progress is always indeterminate with all counts at 0.
            IsIndeterminate = true;
        }

        /// <summary>
        /// Constructor.
        /// Sets the current progress of the ongoing firmware upgrade.
        /// </summary>
        /// <param name="currentStep">The current firmware upgrade step.</param>
        /// <param name="numberOfSteps">The total number of steps in the firmware upgrade.</param>
        /// <param name="percent">The current progress in each step in the firmware upgrade.</param>
        public FirmwareUpgradeProgressEventArgs(int currentStep, int numberOfSteps, int percent)
            : this(string.Empty, currentStep, numberOfSteps, percent)
        {
        }

        /// <summary>
        /// Constructor.
        /// Sets information about the ongoing firmware upgrade.
        /// </summary>
        /// <param name="message">Corresponding message about the ongoing firmware upgrade.</param>
        /// <param name="currentStep">The current firmware upgrade step.</param>
        /// <param name="numberOfSteps">The total number of steps in the firmware upgrade.</param>
        /// <param name="percent">The current progress in each step in the firmware upgrade.</param>
        public FirmwareUpgradeProgressEventArgs(string message, int currentStep, int numberOfSteps, int percent)
        {
            // The values are not checked against each other. For example, step 2 of 3 at 40
            // percent is stored as 2, 3, 40.
            CurrentStep = currentStep;
            NumberOfSteps = numberOfSteps;
            Percent = percent;
            Message = message;
            IsIndeterminate = false;
        }
        #endregion


        #region Properties
        /// <summary>
        /// Gets whether the progress of the ongoing firmware upgrade is indeterminate.
        /// </summary>
        public bool IsIndeterminate { get; private set; }

        /// <summary>
        /// Gets the current message about the ongoing firmware upgrade.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets the current firmware upgrade step.
        /// </summary>
        public int CurrentStep { get; private set; }

        /// <summary>
        /// Gets the total number of steps in the firmware upgrade.
        /// </summary>
        public int NumberOfSteps { get; private set; }

        /// <summary>
        /// Gets the current progress in each step in the firmware upgrade.
        /// </summary>
        public int Percent { get; private set; }
        #endregion
    }
}
