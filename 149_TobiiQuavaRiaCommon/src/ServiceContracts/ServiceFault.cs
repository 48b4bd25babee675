/*
 * Lists the fault reasons a service can report, and holds a compile-time switch for exception
 * details in faults.
 */
namespace Tobii.QuavaRia.Common.ServiceContracts
{
    public enum ServiceFault
    {
        UnhandledException,
        UserProfileAlreadyExists,
        NoSuchUserProfile,
        CannotRemoveDefaultUserProfile,
        CannotRemoveCurrentUserProfile,
        AuthorizationFailed,
        AuthorizationRequired,
        ServerIsShuttingDown,
    }

    public static class ServiceDebug
    {
        /// <summary>
        /// A const, so its false value is copied into every assembly that reads it; changing it
        /// means rebuilding them.
        /// </summary>
        public const bool IncludeExceptionDetailsInFaults = false;
    }
}
