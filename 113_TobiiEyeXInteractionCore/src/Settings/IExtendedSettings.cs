/*
 * A user settings root extended with emulation and event recorder sub-settings, plus an emulation
 * toggle whose Setting attribute carries the string "False".
 */
using Tobii.EyeX.Interaction.Foundation.Settings.Emulation;
using Tobii.EyeX.Interaction.Foundation.Settings.EventRecorder;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Settings
{
    public interface IExtendedSettings : IUserSettings, ISettingsRoot
    {
        EmulationSettings Emulation { get; }
        EventRecorderSettings EventRecorder { get; }

        [Setting("False")]
        bool EmulationEnabled { get; set; }
    }
}
