using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// The companion store app's local settings, and a notification when they change.
    /// </summary>
    public interface IExperienceAppData
    {
        event ExperienceAppDataChanged DataChanged;

        /// <summary>
        /// Null when the app's settings cannot be read.
        /// </summary>
        IDictionary<string, object> LocalSettingsValues { get; }
    }
}
