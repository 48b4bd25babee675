/*
 * Combines state providing, getting, setting and observing with resolving composed components.
 * Resolve returns a bool plus per-path detailed results, while the register methods add provider,
 * observer and resource components and lookups find composed components by path.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Framework.States.Components
{
    public interface IStateComponentManager : IStateProvider, IStateGetter, IStateSetter, IStateObserver
    {
        bool Resolve(IComposedStateComponent composedComponent, out IEnumerable<IStateComponentResolveResult> detailedResult);

        void UnResolve(IComposedStateComponent component);

        void RegisterProviderComponent(ICompetingStateProvider provider);

        void RegisterObserverComponent(ICompetingStateObserver setter);

        void RegisterResourceComponent(IRankedResourceComponent resource);

        IComposedStateComponent GetComposedComponent(PropertyPath composedComponentPath);

        IEnumerable<IComposedStateComponent> GetComposedComponents(PropertyPath composedComponentPath);
    }
}
