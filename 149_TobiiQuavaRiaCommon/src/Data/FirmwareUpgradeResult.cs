namespace Tobii.QuavaRia.Common.Data
{
    /// <summary>
    /// The result of a firmware update task
    /// </summary>
    public enum FirmwareUpgradeResult
    {
        /// <summary>
        /// Indicates when the upgrade has finished.
        /// </summary>
        UpgradeComplete,

        /// <summary>
        /// An error occurred while updating. See log file to see the specific error,
        /// it's probably an internal SDK error.
        /// </summary>
        Error,

        /// <summary>
        /// There is a problem with the upgrade file, e.g. invalid version, invalid firmware image, insufficient disk space etc.
        /// </summary>
        FileError
    }
}
