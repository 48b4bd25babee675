using System.Linq;

namespace Tobii.Tech.NETCommon.Logging
{
    /// <summary>
    /// Supplies a version string of the client application
    /// </summary>
    public interface IVersionProvider
    {
        /// <summary>
        /// Returns a version string formatted as M.m.b.r
        ///  - M  major version
        ///  - m  minor version
        ///  - b  delivery number
        ///  - r  package number
        /// </summary>
        /// <returns>Returns a version string formatted as M.m.b.r.</returns>
        string GetAppPackageVersion();


        /// <summary>
        /// Transform a version string to a version string suitable for publishing in statistics:
        ///  - the version is expected to be a string container from 2 to 4 groups of digits, separated by dots.
        ///  - where more than 4 groups  are found, the string is truncated to the first 4;
        ///  - where version number contains Letters (e.g. “0a”, “2b”) the letters are removed from the string, included their own dot separator.
        /// </summary>
        /// <returns>a version string containing no separators if not captured in the Regexes, or a four-group version string, or no string, if an error occurred.</returns>
        string GetAppPackageForStatistics();
    }
}
