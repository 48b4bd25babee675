namespace Tobii.Interaction.Client
{
    /// <summary>
    /// A logging model that allows setting of a custom callback to receive log messages.
    /// </summary>
    public class CustomLoggingModel : LoggingModelBase
    {
        /// <summary>
        /// Stored as given; a null callback is not rejected here.
        /// </summary>
        private readonly LogWriterHandler _logWriter;

        /// <summary>
        /// Constructs a logging model that allows setting of a custom callback to receive log messages.
        /// </summary>
        /// <param name="logWriter">The custom callback.</param>
        public CustomLoggingModel(LogWriterHandler logWriter):base(LogTarget.Custom)
        {
            // Targets is always LogTarget.Custom for this model, whatever the callback does.
            _logWriter = logWriter;
        }

        /// <summary>
        /// Called by the Core Engine whenever a log message occurs and invokes 
        /// the custom log writer registered in the constructor.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="scope">The logging scope.</param>
        /// <param name="message">The log message.</param>
        public override void Write(LogLevel level, string scope, string message)
        {
            // Calls the callback synchronously on the caller's thread; if it was null or throws,
            // the exception reaches the caller.
            _logWriter(level, scope, message);
        }
    }
}
