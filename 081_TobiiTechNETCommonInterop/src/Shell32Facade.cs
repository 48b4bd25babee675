namespace Tobii.Tech.NETCommon.Interop
{
    using System;

    /// <summary>
    /// A facade class wrapping the  Shell32 dll
    /// </summary>
    public abstract class Shell32Facade
    {
        #region public fields
        /// <summary> GUID to find Local App Data folder. </summary>
        public static Guid FOLDERID_LocalAppData = Guid.Parse("{F1B32785-6FBA-4FCF-9D55-7B8E7F157091}");
        #endregion

        #region public constants
        /// <summary>
        /// Retrieves status information about the system taskbar
        /// </summary>
        public const int ABM_GETTASKBARPOS = 5;
        #endregion

        #region public structs

        /// <summary>
        /// A facade class representing the AppBarData struct
        /// </summary>
        public struct AppBarData
        {
            /// <summary>
            /// Callers must set cbSize to the marshalled size of this struct before sending a
            /// message, or the shell may reject the call.
            /// </summary>
            public int cbSize; // DWORD size of this structure
            public IntPtr hWnd; // HWND handle to the appbar window
            public int uCallbackMessage; // UINT appbar-defined callback message identifier 
            /// <summary>
            /// Declared as the Dock enum in place of the native UINT; the enum's values must keep
            /// matching the native edge values.
            /// </summary>
            public Dock Dock; // UINT edge of the screen to which the appbar is to be anchored
            /// <summary>
            /// For ABM_GETTASKBARPOS the shell fills in the taskbar's bounding rectangle in screen
            /// coordinates.
            /// </summary>
            public Win32Rect rc; // RECT rectangle that the system uses to hold the appbar's 
            public IntPtr lParam; // LPARAM message-dependent data                
        }
        #endregion

        #region public enums

        /// <summary>
        /// A facade class representing the Dock enum
        /// </summary>
        public enum Dock
        {
            /// <summary>
            /// Values 0 to 3 match the native ABE_LEFT, ABE_TOP, ABE_RIGHT and ABE_BOTTOM edge
            /// values that the shell writes into Dock.
            /// </summary>
            Left = 0,
            Top,
            Right,
            Bottom,
        }

        /// <summary>
        /// Known Folder Flags
        /// Some of these number on the name are bit shifting counts.
        /// I.e. KF_FLAG_FORCE_APP_DATA_REDIRECTION = 1 << 19;
        /// </summary>
        public enum KnownFolderFlag : uint
        {
            /// <summary>
            /// Flags are bits and may be OR-ed together, then passed as a uint to
            /// SHGetKnownFolderPath.
            /// </summary>
            KF_FLAG_DEFAULT = 0x00000000,
            KF_FLAG_FORCE_APP_DATA_REDIRECTION = 0x00080000,
            KF_FLAG_RETURN_FILTER_REDIRECTION_TARGET = 0x00040000,
            /// <summary>
            /// The package and appcontainer flags share values, so 0x00020000 and 0x00010000 each
            /// carry two names and read back as whichever name the runtime picks.
            /// </summary>
            KF_FLAG_FORCE_PACKAGE_REDIRECTION = 0x00020000,
            KF_FLAG_NO_PACKAGE_REDIRECTION = 0x00010000,
            KF_FLAG_FORCE_APPCONTAINER_REDIRECTION = 0x00020000,
            KF_FLAG_NO_APPCONTAINER_REDIRECTION = 0x00010000,
            KF_FLAG_CREATE = 0x00008000,
            KF_FLAG_DONT_VERIFY = 0x00004000,
            KF_FLAG_DONT_UNEXPAND = 0x00002000,
            KF_FLAG_NO_ALIAS = 0x00001000,
            KF_FLAG_INIT = 0x00000800,
            KF_FLAG_DEFAULT_PATH = 0x00000400,
            KF_FLAG_NOT_PARENT_RELATIVE = 0x00000200,
            KF_FLAG_SIMPLE_IDLIST = 0x00000100,
            /// <summary>
            /// The high bit needs the uint underlying type; with int this value would not fit as a
            /// positive constant.
            /// </summary>
            KF_FLAG_ALIAS_ONLY = 0x80000000
        }
        #endregion

        #region public abstract methods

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
        public abstract int SHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        /// <summary>
        /// Sends an appbar message to the system.
        /// </summary>
        /// <param name="msg">Appbar message value to send. If the uMsg parameter specifies unknown value, the return value is zero</param>
        /// <param name="data">Pointer to an AppBarData structure to retrieve information</param>
        /// <returns>I have no documentation for this function. 0 on failure.</returns>
        public abstract IntPtr SHAppBarMessage(int msg, ref AppBarData data);
        #endregion
    }
}
