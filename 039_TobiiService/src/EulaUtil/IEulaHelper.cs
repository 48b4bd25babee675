using System;

namespace Tobii.Service.EulaUtil
{
    /// <summary>
    /// Both the event and the query reflect system-wide acceptance, not that of one dialog.
    /// </summary>
    internal interface IEulaHelper
    {
        /// <summary>
        /// Raised if one Eula dialog has been accepted.
        /// This event will be raised only when the timeout has been expired the first time at each reboot.
        /// </summary>
        event EventHandler EulaAccepted;

        /// <summary>
        /// Returns true if Eula has been accepted before on the system.
        /// </summary>
        bool HasEulaBeenAcceptedBefore();
    }
}
