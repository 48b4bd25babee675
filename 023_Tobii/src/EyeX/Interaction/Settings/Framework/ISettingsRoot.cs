using Microsoft.VisualStudio.Threading;
using Tobii.EyeX.Interaction.Settings.Structure;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    /// <summary>
    /// The top of a settings tree; setting keys are built from it ("GX.…").
    /// </summary>
    public interface ISettingsRoot
    {
        /// <summary>
        /// Raised after any provider reported changed values.
        /// </summary>
        event AsyncEventHandler<SettingsUpdatedEventArgs> SettingsUpdated;

        SettingsStructure Structure { get; }
    }
}
