namespace Tobii.EyeX.Interaction.Core.Statistics
{
    using Tobii.Statistics.Client.Common;

    /// <summary>
    /// Home of functions to use when recording to EyeX-server's statistics from within EyeWin.
    /// </summary>
    public interface IStatisticRecorder
    {
        #region Properties

        /// <summary>
        /// The implementation sends records through this client, so it must be set before Record is
        /// called.
        /// </summary>
        IStatistics Statistics { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Implementations may expand structured arguments into several values before sending them.
        /// </summary>
        void Record(string key, params object[] arguments);

        #endregion
    }
}
