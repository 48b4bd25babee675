/*
 * Path-dependent component that lists the paths it composes and resolves its own dependencies.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Framework.States.Components
{
    public interface IComposedStateComponent : IDependingStateComponent
    {
        IEnumerable<PropertyPath> ComponentForPaths { get; }

        bool ResolveDependencies();
    }
}
