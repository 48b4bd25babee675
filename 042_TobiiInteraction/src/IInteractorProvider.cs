/*
 * Lookup contract for interactors: a cancellable asynchronous search for those that intersect a
 * query, and a try-pattern lookup by id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public interface IInteractorProvider
    {
        Task<IEnumerable<IInteractor>> FindIntersectingAsync(Query query, CancellationToken cancellationToken);
        bool TryGet(string id, out IInteractor interactor);
    }
}
