/*
 * Exposes the engine state published under "signal.screentime.command" as
 * InteractionScreentimeCommand values, and takes all observing behaviour from EngineStateObserver.
 */
using Tobii.EyeX.Interaction.Settings.IpcContract;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Core.Screentime
{
    public class ScreentimeCommandStateObserver : EngineStateObserver<InteractionScreentimeCommand>,
                                                  IScreentimeCommandStateObserver
    {
        public ScreentimeCommandStateObserver(IContext context)
            : base(context, "signal.screentime.command")
        {
        }
    }
}
