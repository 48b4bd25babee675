/*
 * Contract for a region that takes part in interaction. It carries its own id, parent and window
 * ids, depth Z, bounds, an optional mask with nullable mask bounds, enabled and deleted flags, and
 * its behaviors. It fills an EyeX client snapshot interactor and handles interaction events sent
 * to it.
 */
using System.Collections.Generic;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Interactor = Tobii.EyeX.Client.Interactor;
using InteractionEvent = Tobii.EyeX.Client.InteractionEvent;

namespace Tobii.Interaction
{
    public interface IInteractor : IChecksummable
    {
        string Id { get; }
        string ParentId { get; }
        string WindowId { get; }
        double Z { get; }
        bool IsDeleted { get; }
        bool IsEnabled { get; }
        Rectangle GetBounds();

        IEnumerable<IBehavior> Behaviors { get; }
        IMask Mask { get; }
        Rectangle? MaskBounds { get; }

        /// <summary>
        /// Try pattern: the result tells whether a behavior of this type was found, and the out
        /// parameter holds it.
        /// </summary>
        bool TryGetBehavior(BehaviorType behaviorType, out IBehavior behavior);

        void PopulateSnapshotInteractor(EyeX.Client.Interactor targetInteractor);
        void HandleEvent(InteractionEvent interactionEvent);
    }
}
