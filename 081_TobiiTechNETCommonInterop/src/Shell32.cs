namespace Tobii.Tech.NETCommon.Interop
{
    using System;

    /// <summary>
    /// A implementation for the Shell32 dll
    /// </summary>
    public sealed class Shell32 : Shell32Facade
    {
        /// <summary>
        /// Retrieves the full path of a known folder identified by the folder's KNOWNFOLDERID.
        /// 
        /// The necessary Flag is contained within the enums of this class.
        /// I.e. SHGetKnownFolderPath(Shell32Facade.FOLDERID_LocalAppData, (uint)Shell32Facade.KnownFolderFlag.KF_FLAG_CREATE, IntPtr.Zero, out IntPtr localAppDataPath);
        /// </summary>
        /// <param name="rfid">A reference to the KNOWNFOLDERID that identifies the folder.</param>
        /// <param name="dwFlags">Flags that specify special retrieval options. This value can be 0; otherwise, one or more of the following values. But it's likely set to 0</param>
        /// <param name="hToken">An access token that represents a particular user. If this parameter is NULL, which is the most common usage, 
        /// the function requests the known folder for the current user. Assigning a value of -1 indicates the Default User</param>
        /// <param name="ppszPath">When this method returns, contains the address of,a pointer to a null-terminated Unicode string that specifies the path of the known folder. 
        /// The calling process is responsible for freeing this resource once it is no longer needed by calling CoTaskMemFree</param>
        /// <returns>A HRESULT value or an EFAULT</returns>
        [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath")]
        private static extern int DoSHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// Sends an appbar message to the system.
        /// </summary>
        /// <param name="msg">Appbar message value to send. If the uMsg parameter specifies unknown value, the return value is zero</param>
        /// <param name="data">Pointer to an AppBarData structure to retrieve information</param>
        /// <returns>I have no documentation for this function. 0 on failure.</returns>
        [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "SHAppBarMessage")]
        private static extern IntPtr DoSHAppBarMessage(int msg, ref AppBarData data);

        /// <inheritdoc />
        public override int SHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath)
        {
            // The HRESULT is passed through unchanged; a negative value means failure, and on
            // success the caller owns ppszPath and must free it with CoTaskMemFree.
            return DoSHGetKnownFolderPath(ref rfid, dwFlags, hToken, out ppszPath);
        }

        /// <inheritdoc />
        public override IntPtr SHAppBarMessage(int msg, ref AppBarData data)
        {
            // data is passed by reference so the shell can write its results, such as the taskbar
            // rectangle and edge, back into the caller's struct.
            return DoSHAppBarMessage(msg, ref data);
        }
    }
}
