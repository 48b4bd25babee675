namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Whether a software's recommended version is installed. UpToDate and OutOfDate (also
    /// OtherVersionInstalled) are other names of the installed results.
    /// </summary>
    public enum InstallationStateResult
    {
        NotInstalled,
        InstalledExpectedVersion,
        InstalledOtherVersion,
        UpToDate = InstalledExpectedVersion,
        OutOfDate = InstalledOtherVersion,
        OtherVersionInstalled = InstalledOtherVersion
    }
}
