using System;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// Event args for when an eye tracker firmware upgrade operation has been started
    /// </summary>
    public sealed class FirmwareUpgradeStartedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        internal FirmwareUpgradeStartedEventArgs()
        {
        }
        #endregion
    }
}
