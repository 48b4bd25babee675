namespace Tobii.Tech.NETCommon.Interop
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A facade class wrapping the Ntdll dll
    /// </summary>
    public abstract class NtdllFacade : WinApi
    {
        /// <summary>
        /// Reads the real OS version, whatever the application manifest declares.
        /// </summary>
        /// <param name="versionInformation">Receives the version; OsVersionInfoSize must be set by the caller</param>
        /// <returns>An NTSTATUS, zero on success</returns>
        public abstract int RtlGetVersion(ref OsVersionInfoEx versionInformation);
    }

    /// <summary>
    /// A implementation for the Ntdll dll
    /// </summary>
    public sealed class Ntdll : NtdllFacade
    {
        [DllImport("ntdll.dll", EntryPoint = "RtlGetVersion")]
        private static extern int DoRtlGetVersion(ref OsVersionInfoEx versionInformation);

        /// <inheritdoc />
        public override int RtlGetVersion(ref OsVersionInfoEx versionInformation)
        {
            return DoRtlGetVersion(ref versionInformation);
        }
    }
}
