namespace Tobii.Interaction.Client
{
    /// <summary>
    /// Base class for logging models
    /// </summary>
    public abstract class LoggingModelBase : ILoggingModel
    {
        /// <summary>
        /// Constructs a logging model.
        /// </summary>
        /// <param name="targets">The targets of the logging model.</param>
        protected LoggingModelBase(LogTarget targets)
        {
            // Set only here; Targets never changes after construction.
            Targets = targets;
        }

        /// <summary>
        /// Gets the targets of the logging model. 
        /// Can be a combination of eg. 
        /// <c>LogTarget.Console | LogTarget.File</c>
        /// </summary>
        public LogTarget Targets { get; private set; }

        /// <summary>
        /// Writes a log message to this logging model.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="scope">The logging scope.</param>
        /// <param name="message">The log message.</param>
        public virtual void Write(LogLevel level, string scope, string message)
        {
        }
    }
}
