namespace Tobii.GazeViewer.Common.Application
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// The version of the running program and whether it runs where it is deployed.
    /// </summary>
    public static class ApplicationInformation
    {
        public static Version Version
        {
            get { return (Assembly.GetEntryAssembly() ?? typeof(ApplicationInformation).Assembly).GetName().Version; }
        }

        /// <summary>
        /// False when run from a build's stage folder (a working directory with \stage\ in it).
        /// </summary>
        public static bool IsDeployed()
        {
            return !Directory.GetCurrentDirectory().ToUpperInvariant().Contains(@"\STAGE\");
        }

        /// <summary>
        /// One number that grows with the version: 1.1.7 gives 1010007.
        /// </summary>
        public static int AsIncrementalNumber(this Version version)
        {
            return version.Major * 1000000 + version.Minor * 10000 + Math.Max(version.Build, 0);
        }
    }
}
