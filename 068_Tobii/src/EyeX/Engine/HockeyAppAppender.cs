/*
 * log4net appender that forwards each logging event to HockeyApp as an error, with its message,
 * method name and exception.
 */
using log4net.Appender;
using log4net.Core;
using Microsoft.HockeyApp;

namespace Tobii.EyeX.Engine
{
    public class HockeyAppAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            // Events are dropped while no current client exists.
            if (HockeyClient.Current != null)
            {
                HockeyClient.Current.LogError(loggingEvent.RenderedMessage, loggingEvent.LocationInformation.MethodName, loggingEvent.ExceptionObject);
            }
        }
    }
}
