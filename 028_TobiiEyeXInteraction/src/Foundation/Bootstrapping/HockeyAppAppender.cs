/*
 * Forwards each log4net event to the current HockeyApp client as a logged error, passing the
 * rendered message, the calling method's name and any attached exception.
 */
namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    using log4net.Appender;
    using log4net.Core;

    using Microsoft.HockeyApp;
    using HockeyClientWPFExtensions = Microsoft.HockeyApp.HockeyClientWPFExtensions;

    public class HockeyAppAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            var hockeyClient = HockeyClient.Current;
            // With no current HockeyApp client, the event is dropped without error.
            if (hockeyClient == null)
            {
                return;
            }

            HockeyClientWPFExtensions.LogError(
                    hockeyClient,
                    loggingEvent.RenderedMessage,
                    loggingEvent.LocationInformation.MethodName,
                    loggingEvent.ExceptionObject);
        }
    }
}
