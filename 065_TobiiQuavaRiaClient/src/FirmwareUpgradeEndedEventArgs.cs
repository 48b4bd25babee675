using System;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Event args for when an eye tracker firmware upgrade operation has ended
    /// </summary>
    public sealed class FirmwareUpgradeEndedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// Sets the FirmwareUpgradeResult with the corresponding exit code.
        /// </summary>
        internal FirmwareUpgradeEndedEventArgs(FirmwareUpgradeResult exitCode)
        {
            // The result is stored as given and cannot change after the event is raised.
            ExitCode = exitCode;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets the firmware upgrade result.
        /// </summary>
        public FirmwareUpgradeResult ExitCode { get; private set; }
        #endregion
    }
}
