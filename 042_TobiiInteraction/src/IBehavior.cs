/*
 * Contract for an interactor behavior. It reports its type and enabled state, copies itself into a
 * snapshot behavior, and handles events.
 */
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public interface IBehavior : IChecksummable
    {
        BehaviorType BehaviorType { get; }
        void PopulateSnapshotBehavior(Model.IBehavior targetBehavior);
        void HandleEvent(string interactorId, Model.IBehavior eventBehavior);
        bool IsEnabled { get; }
    }
}
