/*
 * Looks up a setting's availability by key, reporting any failed criteria through the try pattern,
 * and signals when availability changes.
 */
using System;
using Tobii.EyeX.Interaction.Settings.IpcContract;

namespace Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.InteractionSettings
{
    public interface IUserSettingsAvailabilityWrapper
    {
        event EventHandler AvailabilityChanged;
        bool TryGetAvailability(string key, out Availability availability, out FailedCriteria failedCriteria);
    }
}
