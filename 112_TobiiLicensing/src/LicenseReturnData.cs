namespace Tobii.Licensing
{
    using System;

    /// <summary>
    /// License information that is returned from license request methods in the <see cref="Wrappers.LicenseObjectWrapper"/> class
    /// </summary>
    public class LicenseReturnData
    {
        /// <summary>
        /// Gets or sets the message received.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the expire date of the license.
        /// </summary>
        public DateTime? ExpireDate { get; set; }

        /// <summary>
        /// Gets or sets the days left.
        /// </summary>
        public int? DaysLeft { get; set; }

        /// <summary>
        /// Gets or sets the activation key.
        /// </summary>
        public string ActivationKey { get; set; }

        /// <summary>
        /// Gets or sets the computer key.
        /// </summary>
        public string ComputerKey { get; set; }

        /// <summary>
        /// Gets or sets the computer id.
        /// </summary>
        public string ComputerId { get; set; }

        /// <summary>
        /// Gets or sets the computer name.
        /// </summary>
        public string ComputerName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the command was successful.
        /// </summary>
        public bool? Success { get; set; }
    }
}
