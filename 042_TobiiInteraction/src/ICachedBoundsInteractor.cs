/*
 * Extends the interactor contract with stored bounds, events raised when those bounds or any data
 * change, and a setter for the deleted state.
 */
using System;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public interface ICachedBoundsInteractor : IInteractor
    {
        event EventHandler CachedBoundsChanged;
        event EventHandler AnyDataChanged;
        Rectangle CachedBounds { get; }

        void SetIsDeleted(bool isDeleted);
    }
}
