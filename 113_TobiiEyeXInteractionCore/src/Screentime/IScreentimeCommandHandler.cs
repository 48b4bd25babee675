/*
 * Handles screentime commands and keeps per-feature callbacks: features register an Action<bool>,
 * are queried with IsReporting, and can unregister.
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
