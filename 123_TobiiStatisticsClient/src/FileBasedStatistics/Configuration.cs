using System;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Crypto;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Utils;

namespace Tobii.Statistics.Client.FileBasedStatistics
{
    /// <summary>
    /// The configuration is used to install the statistics backend. It does contain some standard vars
    /// the user might want to edit. However, you may edit and public variable. To change the Logger
    /// please create a new class implementing Common.ILogger and add it as a public variable.
    /// 
    /// Only one instance of the Configuration class should exist in each program. It is recommended to 
    /// create a configuration and add it to the statistics backend (FileBasedStatisticsManager) as
    /// quickly as possible. 
    /// </summary>
    /// 
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
    public class Configuration
    {
        /// <summary>
        /// Name of your application
        /// </summary>
        public readonly string ApplicationName;

        /// <summary>
        /// Your revision
        /// </summary>
        public readonly long Version;

        /// <summary>
        /// Path to an upload executable. The statistics folder path, the destination URL and the
        /// upload threshold are passed to this program as command line arguments.
        /// </summary>
        public string UploadSlaveExecutable;

        /// <summary>
        /// Sentinel for SavePath meaning the common application data folder is used instead of a
        /// literal path.
        /// </summary>
        public static readonly String DEFAULT = "DEFAULT";
        /// <remarks>
        /// Statistics will not be uploaded if they exceed this value. 
        /// </remarks>
        public int UploadThreshold = 1024 * 1024 * 12;

        /// <remarks>
        /// Old statistics will be deleted if the statistics directory holds more statistics than 
        /// this value. Treats the statistics folder as a circular buffer and only holds the most 
        /// recent statistics. 
        /// If statistics are recorded while the cache is full they will be ignored. 
        /// 
        /// See CompactCache()
        /// </remarks>
        public int MaxStatisticsSize = 1024 * 1024 * 1024;

        /// <summary>
        /// URL to HTTP(S) endpoint to upload statistics to.
        /// set to empty if no upload is wanted
        /// </summary>
        public string UploadURL = "https://stats-upload.example/u";

        /// <summary>
        /// Default is DEFAULT (%PROGRAMDATA%\Tobii\Tobii Interaction Statistics\V1 aka "keep the statistics and don't upload them"). 
        /// A valid path should be set if you plan on extracting the statistics.
        /// Please note that the path may container environment variables e.g. %LOCALAPPDATA% and that
        /// they will automatically be resolved.
        /// </summary>
        public string SavePath = DEFAULT;

        /// <summary> 
        /// If this is true the statistics will be compressed and encrypted using AES-128 with ZeroBytePadding.
        /// 
        /// If this is false statistics will be written uncompressed and unencrypted. Such statistics are not accepted
        /// by TiS analysis process and can not be submitted for analysis. Uncompressed and unencrypted statistics
        /// will not be uploaded!
        /// 
        /// Set to true unless you are looking for an uncomplicated / more manual submission processing method. 
        /// </summary>
        public bool CompressAndEncrypt = true;

        /// <remarks>
        /// If the manager is halted the backend will continue to try to write statistics until
        /// the statistics queue is empty. To minimize the risk of (the non-critical) statistics
        /// being read and processed on the backend at the same time each backend instance (configuration) 
        /// should be identified with an unique application name. Each file generated also contains 
        /// the application name inside it for debug purposes.
        /// </remarks>
        public bool BlockTerminationUntilWritingIsComplete;

        /// <remarks> 
        /// Logger used for diagnostic messages. 
        /// </remarks>     
        public ILogger Logger { get; set; }

        /// <remarks> 
        /// Block termination (e.g. by you or environment) until statistics has been submitted 
        /// successfully
        /// </remarks>
        public bool BlockTerminationUntilSubmissionComplete;

        /// <remarks> 
        /// Configures the level of information that should be recorded. 
        /// </remarks>
        public Level RecordLevel = Level.All;

        /// <param name="applicationName">Name of your application</param>
        /// <param name="version">Revision of your application</param>
        public Configuration(string applicationName, long version)
        {
            // Only ASCII letters, digits, dot and hyphen survive, since the name becomes part of
            // file names; a name of only other characters becomes empty.
            ApplicationName = applicationName ?? "UNDEFINED.APPLICATION.BUG";
            ApplicationName = Regex.Replace(ApplicationName, @"[^\u0030-\u0039\u0041-\u005a\u0061-\u007a\.\-]", String.Empty);

            // Written into every file header next to the application name.
            Version = version;
            // Replaceable after construction through the public setter.
            Logger = new Utils.ConsoleLogger();
        }
    }
}
