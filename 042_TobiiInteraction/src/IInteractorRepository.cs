/*
 * Mutable store of interactors built on the provider contract, adding add, remove by id, clear and
 * predicate search. The generic form adds typed overloads so callers can work with one interactor
 * type.
 */
using System;
using System.Collections.Generic;

namespace Tobii.Interaction
{
    public interface IInteractorRepository : IInteractorProvider
    {
        void Add(IInteractor interactor);
        void Remove(string interactorId);
        void Clear();
        IEnumerable<IInteractor> Find(Func<IInteractor, bool> predicate);
    }

    public interface IInteractorRepository<TInteractor> : IInteractorRepository, IInteractorProvider
        where TInteractor : IInteractor
    {
        void Add(TInteractor interactor);
        IEnumerable<TInteractor> Find(Func<TInteractor, bool> predicate);
    }
}
