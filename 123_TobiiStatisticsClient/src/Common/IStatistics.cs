/*
 * Declares the logging contract, the manager contract that supplies a user ID, submission and the
 * elapsed-time clock that filters compare entry times against, and the Level scale that tags each
 * recorded entry.
 */
using JetBrains.Annotations;
using Tobii.Statistics.Client.Utils;

namespace Tobii.Statistics.Client.Common
{
    public interface ILogger
    {
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
    }

    public interface IStatisticsManager
    {
        [NotNull]
        string UserID();
        void Submit();
        long Elapsed();

        Level CurrentRecordingLevel { get; }
    }
}

namespace Tobii.Statistics.Client.Common
{
    /// <summary>
    /// Values rise from None (0) through Biometric (5000) to All (65000), in steps of 1000.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames")]
    public enum Level
    {
        None = 0,
        GeneralStats = 1000,
        TobiiUsage = 2000,
        DesktopInteraction = 3000,
        UserContent = 4000,
        Biometric = 5000,
        All = 65000,
    }
}
