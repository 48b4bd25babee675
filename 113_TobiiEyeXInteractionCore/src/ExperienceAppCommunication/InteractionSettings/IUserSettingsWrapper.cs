/*
 * Gives string key-value access to user settings through try methods, with an update event and
 * disposal.
 */
using System;

namespace Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.InteractionSettings
{
    public interface IUserSettingsWrapper : IDisposable
    {
        event EventHandler SettingsUpdated;
        bool TryGetValue(string key, out string value);
        bool TrySetValue(string key, string value);
    }
}
