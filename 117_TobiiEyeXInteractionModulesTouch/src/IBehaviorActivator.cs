/*
 * A single read-only IsEnabled flag; each implementer decides what sets it.
 */
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface IBehaviorActivator
    {
        bool IsEnabled { get; }
    }
}
