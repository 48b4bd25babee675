namespace Tobii.Licensing
{
    using System;

    /// <summary>
    /// Argument for license status events from <see cref="Logic.LicenseValidator"/>.
    /// </summary>
    public class LicenseStatusEventArgs : EventArgs
    {
        /// <summary>
        /// The activation key.
        /// </summary>
        private readonly string _activationKey;

        /// <summary>
        /// The computer key.
        /// </summary>
        private readonly string _computerKey;

        /// <summary>
        /// The status message.
        /// </summary>
        private readonly string _message;

        /// <summary>
        /// The status type.
        /// </summary>
        private readonly LicenseStatus _status;

        /// <summary>
        /// The license expire date.
        /// </summary>
        private readonly DateTime _expireDate;

        /// <summary>
        /// The number of days left on the license.
        /// </summary>
        private readonly int _daysLeft;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseStatusEventArgs" /> class.
        /// </summary>
        /// <param name="activationKey">
        /// The activation key.
        /// </param>
        /// <param name="computerKey">
        /// The computer key.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="status">
        /// The status.
        /// </param>
        /// <param name="expireDate">
        /// The expire date.
        /// </param>
        /// <param name="daysLeft">
        /// The days left.
        /// </param>
        public LicenseStatusEventArgs(string activationKey, string computerKey, string message, LicenseStatus status, DateTime expireDate, int daysLeft)
        {
            // All values are fixed at construction, so handlers cannot change what other handlers
            // see. ExpireDate and DaysLeft are non-nullable here, unlike in LicenseReturnData.
            // LicenseStatus members take values in declaration order starting at None = 0, so the
            // default is None and inserting a member shifts the numbers of those after it.
            this._activationKey = activationKey;
            this._computerKey = computerKey;
            this._message = message;
            this._status = status;
            this._expireDate = expireDate;
            this._daysLeft = daysLeft;
        }

        #region Properties

        /// <summary>
        /// Gets the activation key.
        /// </summary>
        public string ActivationKey
        {
            get
            {
                return this._activationKey;
            }
        }

        /// <summary>
        /// Gets the computer key.
        /// </summary>
        public string ComputerKey
        {
            get
            {
                return this._computerKey;
            }
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message
        {
            get
            {
                return this._message;
            }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public LicenseStatus Status
        {
            get
            {
                return this._status;
            }
        }

        /// <summary>
        /// Gets the expire date.
        /// </summary>
        public DateTime ExpireDate
        {
            get
            {
                return this._expireDate;
            }
        }

        /// <summary>
        /// Gets the days left.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                return this._daysLeft;
            }
        }

        /// <summary>
        /// Status reported by license validator.
        /// </summary>
        public enum LicenseStatus
        {
            /// <summary>
            /// No status yet or unknown
            /// </summary>
            None,

            /// <summary>
            /// The license is activated
            /// </summary>
            Activated,

            /// <summary>
            /// The license is deactivated
            /// </summary>
            Deactivated,

            /// <summary>
            /// The license has expired
            /// </summary>
            Expired,

            /// <summary>
            /// The license is not valid
            /// </summary>
            Invalid,

            /// <summary>
            /// The license is valid
            /// </summary>
            Valid,

            /// <summary>
            /// license information could be aquired from disk
            /// </summary>
            Exists,

            /// <summary>
            /// License has not yet been validated, but is apparently offline
            /// </summary>
            NotValidatedIsOffline,
            
            /// <summary>
            /// De-activation failure
            /// </summary>
            DeactivationFailed,

            /// <summary>
            /// The license is valid
            /// </summary>
            Ok,

            /// <summary>
            /// The license was valid and is still honoured while it cannot be checked online
            /// </summary>
            SustainedOkGraceOnline,

            /// <summary>
            /// A valid professional license without expiry
            /// </summary>
            ValidProfessionalPerpetual
        }

        #endregion
    }
}
