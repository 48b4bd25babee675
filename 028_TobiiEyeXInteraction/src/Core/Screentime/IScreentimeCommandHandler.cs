/*
 * Screentime command contract: handles incoming screentime commands, tells whether a feature is
 * reporting, and binds each feature to an Action<bool> callback through register and unregister.
 */
using System;
using Tobii.EyeX.Interaction.Settings.IpcContract;

namespace Tobii.EyeX.Interaction.Core.Screentime
{
    public interface IScreentimeCommandHandler
    {
        void Handle(InteractionScreentimeCommand screentimeCommand);

        bool IsReporting(InteractionScreentimeFeature feature);

        void RegisterFeature(InteractionScreentimeFeature feature, Action<bool> action);

        void UnregisterFeature(InteractionScreentimeFeature feature);
    }
}
