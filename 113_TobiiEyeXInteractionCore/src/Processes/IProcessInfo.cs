namespace Tobii.EyeX.Interaction.Core.Processes
{
    /// <summary>
    /// Wrapper value provided by System.Diagnostic.Process class.
    /// </summary>
    public interface IProcessInfo
    {
        /// <summary>
        /// Returns the process's ID.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Returns the name of the process.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Retains the full path to the start directory of the associated process.
        /// </summary>
        string CurrentDirectory { get; }

        /// <summary>
        /// Gets the arguments that were supplied when the process was started when available.
        /// </summary>
        string StartArguments { get; }

        /// <summary>
        /// Gets the File version of the process.
        /// </summary>
        ProcessVersionToken FileVersion { get; }

        /// <summary>
        /// Gets the Product version of the process.
        /// </summary>
        ProcessVersionToken ProductVersion { get; }

        /// <summary>
        /// Returns whether the process has version information initialized.
        /// </summary>
        bool HasVersionInfo { get; }

    }
}
