/*
 * A log4net appender that sends each event's rendered message, calling method name and exception
 * to the current HockeyApp client as an error.
 */
using Microsoft.HockeyApp;
using log4net.Appender;
using log4net.Core;

namespace Tobii.Service
{
    public class HockeyAppAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            if (HockeyClient.Current != null)
                HockeyClient.Current.LogError(loggingEvent.RenderedMessage, loggingEvent.LocationInformation.MethodName, loggingEvent.ExceptionObject);
        }
    }
}
