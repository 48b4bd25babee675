/*
 * Exposes the current set of interactors as an enumerable.
 */
using System.Collections.Generic;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Core.Interactors
{
    public interface IImmediateInteractorAgent
    {
        IEnumerable<IInteractor> Interactors { get; }
    }
}
