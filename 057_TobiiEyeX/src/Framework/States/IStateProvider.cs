/*
 * State getter that also lists the paths it provides.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Framework.States
{
    public interface IStateProvider : IStateGetter
    {
        IEnumerable<PropertyPath> ProvidesPaths { get; }
    }
}
