namespace Tobii.Licensing
{
    using System;

    /// <summary>
    /// This enum specifies the state of the license.
    /// </summary>
    [Flags]
    public enum LicenseValidStatus
    {
        /// <summary>
        /// Valid permanent license
        /// </summary>
        KeyPermanent = 0x00000002,

        /// <summary>
        /// Valid demo license
        /// </summary>
        KeyDemo = 0x00000004,

        /// <summary>
        /// Invalid license (not specific enough)
        /// </summary>
        KeyInvalid = 0x00000008,

        /// <summary>
        /// License does not apply to this application
        /// </summary>
        KeyProductInvalid = 0x00000010,

        /// <summary>
        /// Maintenance expired, license OK
        /// </summary>
        KeyVersionInvalid = 0x00000020,

        /// <summary>
        /// License expired
        /// </summary>
        KeyExpired = 0x00000040,

        /// <summary>
        /// An existing computer key was 'revoked'
        /// </summary>
        KeyTampered = 0x00000080,

        /// <summary>
        /// Missing/Wrong computer key 
        /// </summary>
        KeyMachineInvalid = 0x00000100,

        /// <summary>
        /// License needs activation (Or QLM is in Evaluation mode)
        /// </summary>
        KeyNeedsActivation = 0x00000200,

        /// <summary>
        /// License exceeded the number of allow machines (user instance count
        /// One user per client only)
        /// </summary>
        KeyExceededAllowedInstances = 0x00000400,
    }
}
