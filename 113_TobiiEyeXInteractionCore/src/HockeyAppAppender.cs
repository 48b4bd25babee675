/*
 * Forwards each log4net event to the current HockeyApp client when one exists, wrapping the
 * rendered message in a new Exception if the event carries none.
 */
using System;
using log4net.Appender;
using log4net.Core;

namespace Tobii.EyeX.Interaction.Core
{
    public class HockeyAppAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            var ev = loggingEvent.ExceptionObject ?? new Exception(loggingEvent.RenderedMessage);
            var client = HockeyApp.HockeyClient.Current;

            if (client == null)
            {
                return;
            }

            HockeyAppLogging.LogException(client, ev);
        }
    }
}
