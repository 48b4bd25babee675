using System;

namespace Tobii.Interaction.Client
{
    /// <summary>
    /// A logging model that creates a log for one or more targets.
    /// </summary>
    /// <example>
    /// var consoleLoggingModel = new BasicLoggingModel();
    /// var loggingModel        = new BasicLoggingModel(LogTarget.Console | LogTarget.File);
    /// </example>
    public class BasicLoggingModel : LoggingModelBase
    {
        /// <summary>
        /// Create a logging model for one or more logging targets.
        /// </summary>
        /// <param name="targets">Indicates the targets of the logging. Can be a combination of eg. 
        /// <c>LogTarget.Console | LogTarget.File</c></param>
        public BasicLoggingModel(LogTarget targets) : base(targets)
        {
        }

        /// <summary>
        /// Create a logging model for the console.
        /// </summary>
        public BasicLoggingModel() : this(LogTarget.Console)
        {
        }
    }
}
