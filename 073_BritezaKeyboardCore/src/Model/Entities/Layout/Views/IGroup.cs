/*
 * A named, ordered group of ordered key references with nested subgroups. The covariant T lets a
 * group of a narrower type be read as a wider one.
 */
using System.Collections.Generic;

namespace Briteza.Keyboard.Core.Model.Entities.Layout.Views
{
    public interface IGroup<out T>
    {
        string Name { get; }

        int Order { get; }

        IEnumerable<IGroupKeyRef<T>> Keys { get; }

        IEnumerable<IGroup<T>> Subgroups { get; }
    }
}
