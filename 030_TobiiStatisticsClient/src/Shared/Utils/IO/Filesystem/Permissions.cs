/*
 * Provides a directory security descriptor that grants the world SID full control, and a per-path
 * access hook. FileImplementation.Open calls the hook after every open attempt; the hook here
 * returns false.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace Tobii.Statistics.Client.Shared.Utils.IO.Filesystem
{
    public class Permissions
    {
        public static DirectorySecurity DefaultSecurity
        {
            get
            {
                // Each read builds a new descriptor, so a caller can change the result without
                // affecting other callers. The rule is inherited by child folders and files, and
                // NoPropagateInherit limits that inheritance to immediate children.
                var security = new DirectorySecurity();
                var worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                security.AddAccessRule(new FileSystemAccessRule(worldSid, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
                return security;
            }
        }

        public static bool GrantAccess(string fullPath)
        {
            return false;
        }
    }
}
