using System;

namespace Briteza.Phoenix.Updater.Models.Helpers
{
    /// <summary>
    /// Defines methods that are required for reading software versions out of various sources.
    /// </summary>
    public interface IVersionReaderHelper
    {
        /// <summary>
        /// Reads version from assembly file.
        /// </summary>
        /// <param name="path">Path to assembly file.</param>
        /// <returns>Read version or null if not available.</returns>
        Version ReadVersionFromAssembly(string path);

        /// <summary>
        /// Reads version from internal tables of MSI file.
        /// </summary>
        /// <param name="path">Path to installer file.</param>
        /// <returns>Read version or null if not available.</returns>
        Version ReadVersionFromInstaller(string path);

        /// <summary>
        /// Reads version from registry.
        /// </summary>
        /// <param name="name">Name of registry key.</param>
        /// <returns>Read version or null if not available.</returns>
        Version ReadVersionFromRegistry(string name);

        /// <summary>
        /// Reads version from file.
        /// </summary>
        /// <param name="path">Path to version file.</param>
        /// <returns>Read version or null if not available.</returns>
        Version ReadVersionFromVersionFile(string path);
    }
}
