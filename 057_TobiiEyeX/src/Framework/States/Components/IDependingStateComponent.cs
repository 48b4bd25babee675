/*
 * Exposes the state paths a component needs, as an enumerable.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Framework.States.Components
{
    public interface IDependingStateComponent
    {
        IEnumerable<PropertyPath> NeedsPaths { get; }
    }
}
